/*
 * Log entry as a struct of public fields, so assigning it copies every field.
 */
namespace WelreRel.DotNetAgent.Logging.Log
{
    public struct LoggerMessage
    {
        public int level;
        public string level_desc;
        public string tag;
        public string message;
        public long time;
        public int threadId;
    }
}
