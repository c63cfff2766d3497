/*
 * Event payload wrapping a custom-configuration Hashtable. The reference is stored as given, so
 * later changes to the table are visible through it.
 */
namespace DotNetAgent.BasicTypes.Config
{
    using System;
    using System.Collections;

    public class ConfigUpdateEventArgs : EventArgs
    {
        public ConfigUpdateEventArgs(Hashtable customConfig)
        {
            CustomConfigTable = customConfig;
        }

        public Hashtable CustomConfigTable { get; private set; }
    }
}
