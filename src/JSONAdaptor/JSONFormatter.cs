/*
 * Exposes one shared IJSONFormatter, created as a JSONAdaptor on the first access to Instance and
 * returned unchanged on every later access.
 */
using System.Data.SqlClient;
using System.Timers;
using JSONAdaptor.JSONParser;
using JSONAdaptor.Interface;

namespace JSONAdaptor
{
    public class JSONFormatter
    {
        private static IJSONFormatter JSONFormatterObj = null;

        public static IJSONFormatter Instance
        {
            get 
            {
                if (JSONFormatterObj == null)
                {
                    JSONFormatterObj = new JSONAdaptor();
                }
                return JSONFormatterObj;
            }
        }
    }
}
