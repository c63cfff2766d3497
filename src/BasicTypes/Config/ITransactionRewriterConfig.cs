/*
 * Supplies a string-to-string map used to rewrite URLs.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Config
{
    public interface ITransactionRewriterConfig : IConfig
    {
        IDictionary<string, string> UrlRewriteMap { get; }
    }
}
