using System;
using System.Collections.Generic;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Sequences
{
    /// <summary>
    /// Used to skip urls. The class contains static members and methods.
    /// </summary>
    public sealed class UrlFilter
    {
        #region "Public static members"

        /// <summary>
        /// Adds each extension from a comma- or space-separated list, so "*.JS, *.css" gives "js"
        /// and "css". Entries are only added, so calling it again keeps the old extensions and may
        /// repeat them.
        /// </summary>
        public static bool Initialize(string filters)
        {
            AgentLogger.Instance.Log.DebugFormat("filters : " + filters);
            // No filters available. Return
            if (string.IsNullOrEmpty(filters))
            {
                return false;
            }

            filters = filters.ToLower();

            // Split the extns if more than one extn is present.
            string[] _psExtnsMain = filters.Replace("*.", "").Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Shift and add extsn in the main array
            if (_psExtnsMain.Length != 0)
            {
                foreach (string _sExtn in _psExtnsMain)
                {
                    extns.Add(_sExtn);
                }
            }            

            return true;
        }

        public static bool ReInitialize(string filters)
        {
            extns.Clear();
            return Initialize(filters);
        }

        /// <summary>
        /// Used to determine whether the url needs to be skipped.
        /// </summary>
        /// <param name="url">The url that needs to be checked</param>
        /// <returns>true if the request is to be skipped from instrumentation else false</returns>
        public static bool SkipUrl(string url)
        {
            // Only the text after the last dot is compared, so "/a.b/page" yields "b/page", which
            // matches no listed extension; a null url throws here.
            url = url.ToLower();

            int i = url.LastIndexOf('.');

            if (i == -1)
            {
                return false;
            }

            try
            {
                return extns.Contains(url.Substring(i + 1));
            }
            catch (Exception)
            {
                return false;
            }            
        }

        #endregion

        #region "private static members"

        private static readonly List<string> extns = new List<string>();

        #endregion
    }
}
