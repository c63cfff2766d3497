/*
 * Whether HTTP parameters are recorded, and the keys to ignore, held as one string.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface IHttpConfig
    {
        bool RecordHttpParams { get; }
        string IgnoreKeys { get; } 
    }
}
