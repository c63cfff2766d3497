/*
 * Base detection strategy. IsValid reports no environment unless a subclass overrides it, and
 * GetHttpResponse does a blocking GET and returns the body, or null for an empty URL or any
 * failure.
 */
using System.Net.Http;

namespace DotNetAgent.Util.Cloud
{
    public class CloudDetectionStrategyBase
    {
        public CloudDetectionStrategyBase()
        {
        }

        public virtual bool IsValid()
        {
            return false;
        }

        public virtual string GetHttpResponse(string instanceIdUrl)
        {
            try
            {
                if(string.IsNullOrEmpty(instanceIdUrl))
                {
                    return null;
                }
                var client = new HttpClient();
                // Blocks the caller; no timeout is set, so HttpClient's default of 100 seconds
                // applies, and a non-success status throws and becomes null.
                return client.GetStringAsync(instanceIdUrl).GetAwaiter().GetResult();
            }
            catch
            {
                return null;
            }
        }
    }
}
