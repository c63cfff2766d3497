/*
 * Reduces a request URI to a sequence name. The path is kept without its query or fragment, and a
 * file with a static-resource extension collapses into one wildcard name per directory. When tidy
 * URL patterns are enabled, the path is then either rewritten through the configured rewrite map
 * or has every run of digits replaced with an asterisk.
 */
using DotNetAgent.Util;
using System.IO;
using System.Text.RegularExpressions;
using DotNetAgent.BasicTypes.Config;
using System.Text;

namespace DotNetAgent.Trackers
{
    public class SequenceNameNormalizer
    {
        private static RegexOptions options = RegexOptions.Compiled | RegexOptions.IgnoreCase;
        private static Regex uriPattern = new Regex(@"([\/\w\-\.]+[^#?\s]+)(\?([^#]*))?(#(.*))?", options);
        private static Regex staticResourcePattern = new Regex(@"(.*/)?(.*).(css|js|tiff|gif|png|ico|bmp|jpg|jpeg|webp|svg|svgz)$", options);
        private static string[] staticExtensions = new string[] { ".css", ".js", ".tiff", ".gif", ".png", ".ico", ".bmp", ".jpg", ".jpeg", ".webp", ".svg", ".svgz" };
        private static Regex endResourcePattern = new Regex(@"(/)[^/]*$", options);
        private static Regex tidyUriMatcherPattern = new Regex(@"\d+", options);
      
        public static string Normalize(string uri, IConfigurationManager configManager)
        {
            // The root path is returned unchanged, and all other steps are skipped.
            if ("/".Equals(uri))
            {
                return uri;
            }
            else
            {
                // For example, /orders/15?id=2#top keeps only /orders/15. Input that the pattern
                // cannot match is returned as given.
                uri = GetURIPath(uri);

                if (Path.HasExtension(uri))
                {
                    foreach (string ext in staticExtensions)
                    {
                        // The extension comparison is case-sensitive, so .png matches but .PNG
                        // does not. On a match, the name becomes the directory from
                        // Path.GetDirectoryName followed by \*.png.
                        if (Path.GetExtension(uri).Equals(ext))
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(Path.GetDirectoryName(uri)).Append("\\*").Append(ext);
                            uri = sb.ToString();
                        }
                    }
                }

                bool tidyUrlPattern = false;
                // A null config manager or a missing application config leaves tidying off.
                if(configManager != null)
                {
                    if(configManager.GetCurrentConfig<IAPMApplicationConfig>() != null)
                        tidyUrlPattern = configManager.GetCurrentConfig<IAPMApplicationConfig>().TidyUrlPattern;
                }
            
                if (tidyUrlPattern)
                {
                    if(configManager.GetCurrentConfig<ITransactionRewriterConfig>().UrlRewriteMap.Count > 0)
                    {
                        uri = global::DotNetAgent.Util.UrlUtility.UrlRewrite(uri, configManager.GetCurrentConfig<ITransactionRewriterConfig>().UrlRewriteMap);
                    }
                    else
                        uri = tidyUriMatcherPattern.Replace(uri, "*");
                }

                return uri;
            }
        }

        public static string GetURIPath(string uri)
        {
            Match match = uriPattern.Match(uri);
            return match.Success ? match.Groups[1].Value : uri;
        }
    }
}
