using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace DotNetAgent.Util
{
    /// <summary>
    /// Writes key=value property files, either whole or by replacing the keys of an existing file.
    /// </summary>
    public class PropertyFileWriter
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        private readonly string filePath;

        public PropertyFileWriter(Dictionary<string, object> properties, string filePath)
        {
            foreach (KeyValuePair<string, object> property in properties)
            {
                this.properties[property.Key] = Convert.ToString(property.Value, CultureInfo.InvariantCulture);
            }
            this.filePath = filePath;
        }

        public PropertyFileWriter(StringDictionary properties, string filePath)
        {
            foreach (DictionaryEntry property in properties)
            {
                this.properties[(string)property.Key] = (string)property.Value;
            }
            this.filePath = filePath;
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> property in properties)
            {
                lines.Add(property.Key + "=" + property.Value);
            }
            File.WriteAllLines(filePath, lines);
        }

        /// <summary>
        /// Rewrites the file in place: a line whose key is held here gets the new value, the keys
        /// the file lacks are added at its end, and every other line is kept as it is.
        /// </summary>
        public void ReplaceProperties(string path)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            HashSet<string> written = new HashSet<string>();
            for (int i = 0; i < lines.Count; i++)
            {
                string key, value;
                if (PropertyFileReader.TryParseLine(lines[i], out key, out value) && properties.ContainsKey(key))
                {
                    lines[i] = key + "=" + properties[key];
                    written.Add(key);
                }
            }
            foreach (KeyValuePair<string, string> property in properties)
            {
                if (!written.Contains(property.Key))
                {
                    lines.Add(property.Key + "=" + property.Value);
                }
            }
            File.WriteAllLines(path, lines);
        }
    }
}
