/*
 * Loads a line-based list file. Blank lines and lines starting with "#" after leading whitespace
 * are skipped, reading stops at a line starting with "!END", and every other line is kept in
 * trimmed form.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DotNetAgent.Util
{
    public class ListFileReader
    {
        private readonly List<string> valueCollection;

        public ListFileReader(List<string> valueList)
        {
            this.valueCollection = valueList;
        }

        public List<string> ValueCollection { get { return this.valueCollection; } }

        /// <summary>
        /// Returns null when the file is missing, cannot be opened or fails while being read, so
        /// callers must check for null rather than expect an empty list.
        /// </summary>
        public static ListFileReader ReadFromFile(string filePath)
        {
            ListFileReader list = null;
            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        list = ListFileReader.ReadFromStream(fs);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    list = null;
                }
                catch (Exception)
                {
                    list = null;
                }
            }
            return list;
        }

        private static ListFileReader ReadFromStream(FileStream fileStream)
        {
            List<string> list = new List<string>();
            try
            {
                using (StreamReader sr = new StreamReader(fileStream))
                {
                    string sLine;
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        // For example, "  foo  " is kept as "foo", "  # note" is skipped, and
                        // "!END marker" ends the list without being added.
                        sLine = sLine.TrimStart();
                        if (!sLine.StartsWith("#") && !string.IsNullOrEmpty(sLine))
                        {
                            if (sLine.StartsWith("!END"))
                            {
                                break;
                            }
                            list.Add(sLine.Trim());
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return new ListFileReader(list);
        }
    }
}
