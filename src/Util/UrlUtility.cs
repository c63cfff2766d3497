using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Util
{
    /// <summary>
    /// Applies the transaction merge and drop patterns. A pattern is a regular expression that
    /// matches a url when it is found in it, case insensitive (^ and $ anchor it); an invalid
    /// pattern is logged and skipped.
    /// </summary>
    public static class UrlUtility
    {
        /// <summary>
        /// Returns the name of the first merge pattern that matches the uri, or the uri itself.
        /// </summary>
        public static string UrlRewrite(string uri, IDictionary<string, string> urlRewriteMap)
        {
            foreach (KeyValuePair<string, string> rule in urlRewriteMap)
            {
                if (IsMatch(uri, rule.Key))
                {
                    return rule.Value;
                }
            }
            return uri;
        }

        public static bool IsSequenceDrop(string url, IList<string> sequenceDropList)
        {
            if (string.IsNullOrEmpty(url) || sequenceDropList == null)
            {
                return false;
            }
            foreach (string pattern in sequenceDropList)
            {
                if (IsMatch(url, pattern))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsMatch(string url, string pattern)
        {
            try
            {
                return Regex.IsMatch(url, pattern, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Invalid url pattern {0} : {1}", pattern, ex.Message);
                return false;
            }
        }
    }
}
