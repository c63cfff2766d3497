/*
 * Builds a URL string once, at construction, from protocol, "://", host with optional port, and a
 * query string appended as given; Url is then read-only.
 */
using System.Linq;
using System.Text;

namespace DotNetAgent.Communication
{
    public class AgentUrlBuilder
    {
        #region constructors
        public AgentUrlBuilder(string protocol, string host, int port, string queryString)
        {
            StringBuilder urlSchema = new StringBuilder();

            urlSchema
                .Append(protocol).Append("://")
                .Append(host).Append(":").Append(port.ToString())
                .Append(queryString);

            Url = urlSchema.ToString();

        }

        public AgentUrlBuilder(string protocol, string domain, string queryString)
        {
            StringBuilder urlSchema = new StringBuilder();

            urlSchema
                .Append(protocol).Append("://")
                .Append(domain)
                .Append(queryString);

            Url = urlSchema.ToString();
        }
        #endregion

        #region properties
        public string Url { get; private set; }
        #endregion
    }
}
