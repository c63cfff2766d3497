/*
 * Detects an environment by whether a GET to its URL returns a success status within 500
 * milliseconds. An empty URL falls back to the base result, which is false, and any exception also
 * counts as not detected.
 */
using System;
using System.Net.Http;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Util.Cloud
{
    public class UrlDetectionStrategy : CloudDetectionStrategyBase
    {
        public string Url { get; private set; }
        public UrlDetectionStrategy(string url)
        {
            Url = url;
        }

        public override bool IsValid()
        {
            if (string.IsNullOrEmpty(Url))
                return base.IsValid();
            try
            {
                var client = new HttpClient();
                // A slower or absent service times out, throws, and is caught, so it counts as no
                // environment.
                client.Timeout = TimeSpan.FromMilliseconds(500);
                HttpResponseMessage response = client.GetAsync(Url).GetAwaiter().GetResult();
                // Only 2xx statuses count; a reachable service that answers 404 is still not
                // detected.
                if (response != null && response.IsSuccessStatusCode)
                    return true;
            }
            catch(Exception)
            {
            }
            return false;
        }
    }
}
