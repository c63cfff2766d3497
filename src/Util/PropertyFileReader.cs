using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace DotNetAgent.Util
{
    /// <summary>
    /// Reads key=value property files. A line is split at its first '=', blank lines and lines
    /// beginning with # are skipped. Typed getters give the default for a missing or unparsable
    /// value.
    /// </summary>
    public class PropertyFileReader
    {
        private readonly StringDictionary properties;

        public PropertyFileReader(StringDictionary properties)
        {
            this.properties = properties;
        }

        public StringDictionary Properties { get { return this.properties; } }

        /// <summary>
        /// Returns null when the file is missing or cannot be read.
        /// </summary>
        public static PropertyFileReader ReadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                StringDictionary properties = new StringDictionary();
                foreach (string line in File.ReadAllLines(filePath))
                {
                    string key, value;
                    if (TryParseLine(line, out key, out value))
                    {
                        properties[key] = value;
                    }
                }
                return new PropertyFileReader(properties);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits a line at its first '='; a blank line, a # comment or a line without a key gives
        /// false.
        /// </summary>
        internal static bool TryParseLine(string line, out string key, out string value)
        {
            string sLine = line.Trim();
            int separator = sLine.IndexOf('=');
            bool isProperty = !sLine.StartsWith("#") && separator > 0;
            key = isProperty ? sLine.Substring(0, separator).Trim() : null;
            value = isProperty ? sLine.Substring(separator + 1).Trim() : null;
            return isProperty;
        }

        public bool IsKeyAvailable(string key)
        {
            return properties.ContainsKey(key);
        }

        public string GetStringProperty(string key, string defaultValue = null)
        {
            return properties.ContainsKey(key) ? properties[key] : defaultValue;
        }

        public bool GetBooleanProperty(string key, bool defaultValue = false)
        {
            bool value;
            return bool.TryParse(GetStringProperty(key), out value) ? value : defaultValue;
        }

        public int GetIntProperty(string key, int defaultValue = 0)
        {
            int value;
            return int.TryParse(GetStringProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public long GetLongProperty(string key, long defaultValue = 0)
        {
            long value;
            return long.TryParse(GetStringProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public float GetFloatProperty(string key, float defaultValue = 0)
        {
            float value;
            return float.TryParse(GetStringProperty(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
