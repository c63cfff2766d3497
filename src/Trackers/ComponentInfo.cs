/*
 * Holds a component's name and whether it is external, both fixed at construction. The failed flag
 * can still be changed afterwards.
 */
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;

namespace DotNetAgent.Trackers
{
    public class ComponentInfo : IComponentInfo
    {     
        public ComponentInfo(string componentName, bool isExternal, bool isFailed)
        {
            IsExternal = isExternal;
            IsFailed = isFailed;
            ComponentName = componentName;
        }

        public string ComponentName { get; private set; }

        public bool IsExternal { get; private set; }

        /// <summary>
        /// Settable so a component's failed state can be updated after the component is built.
        /// </summary>
        public bool IsFailed
        {
            get;
            set;
        }
    }
}
