/*
 * Holds the level numbers and tag texts the logger shares, plus the file rotation limits.
 */
namespace WelreRel.DotNetAgent.Logging
{
    public sealed class LogConstants
    {
        //Log levels
        public const string CRITICAL_ERROR = "CRITICAL";
        public const string ERROR = "ERROR";
        public const string WARN = "WARNING";
        public const string INFO = "INFO";
        public const string DEBUG = "DEBUG";
        public const string FINE = "FINE";
        public const string OFF = "OFF";

        /// <summary>
        /// Lower numbers are more severe. A logger with maximum level N accepts every level from 0
        /// to N, and OFF_LEVEL disables it.
        /// </summary>
        public const int CRITICAL_ERROR_LEVEL = 0;
        public const int ERROR_LEVEL = 1;
        public const int WARN_LEVEL = 2;
        public const int INFO_LEVEL = 3;
        public const int DEBUG_LEVEL = 4;
        public const int FINE_LEVEL = 5;
        public const int OFF_LEVEL = -1;

        public const long MAX_FILE_SIZE = 10485760L;   // 10 MB
        public const int MAX_FILE_COUNT = 5;         // no. of files

    }

}
