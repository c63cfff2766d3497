/*
 * Holds one node of a trace tree, made of six values plus child nodes, and serializes it in two
 * ways. Write emits this node's JSON array and then each descendant's array in pre-order, one
 * after another with no nesting. AddJSONObject instead nests the children as a seventh element of
 * each array. Clear empties the tree from the leaves up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DotNetAgent.BasicTypes.JSON;
using System.IO;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.Sequences
{
    public class SequenceTrackItem : IJSONWriter, IProtocolWriter
    {
        long startTime;
        string itemName;
        string component;
        long duration;
        long exclusive;
        object details;
        /// <summary>
        /// Assigned in the constructor and readonly, so it is never null after construction.
        /// </summary>
        readonly List<SequenceTrackItem> children = null;
        public SequenceTrackItem(long startTime, string itemName, string component, long duration, long exclusive, object details)
        {
            this.startTime = startTime;
            this.itemName = itemName;
            this.component = component;
            this.duration = duration;
            this.exclusive = exclusive;
            this.details = details;
            children = new List<SequenceTrackItem>();
        }
        public void AddChild(SequenceTrackItem item)
        {
            children.Add(item);
        }
        /// <summary>
        /// The child arrays follow their parent directly, so the written stream keeps the order of
        /// the tree but not its nesting.
        /// </summary>
        public void Write(TextWriter writer)
        {
            writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(new object[] { startTime, itemName, component, duration, exclusive, details }));
            foreach (SequenceTrackItem item in children)
            {
                item.Write(writer);
            }
        }
        public List<SequenceTrackItem> Children
        {
            get { return children; }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            sb.Append(startTime);
            sb.Append(",").Append(itemName);
            sb.Append(",").Append(component);
            sb.Append(",").Append(duration);
            sb.Append(",").Append(exclusive);
            sb.Append(",").Append(details);
            sb.Append(",").Append(children);
            sb.Append("]");
            return sb.ToString();
        }

        #region IJSONWriter Implementation
        /// <summary>
        /// A leaf yields [startTime, itemName, component, duration, exclusive, details, []]. A
        /// parent's last element holds its children's arrays in the order they were added.
        /// </summary>
        public void AddJSONObject(IList<object> jsonList)
        {
            List<object> jsonArray = new List<object>();
            jsonArray.Add(startTime);
            jsonArray.Add(itemName);
            jsonArray.Add(component);
            jsonArray.Add(duration);
            jsonArray.Add(exclusive);
            jsonArray.Add(details);
            List<object> jsonChildren = new List<object>();
            foreach (SequenceTrackItem child in children)
            {
                child.AddJSONObject(jsonChildren);
            }
            jsonArray.Add(jsonChildren);
            jsonList.Add(jsonArray);
        }
        #endregion
        /// <summary>
        /// Each child's subtree is cleared before this node's list is emptied.
        /// </summary>
        public void Clear()
        {
            foreach (SequenceTrackItem item in children)
            {
                item.Clear();
            }
            children.Clear();
        }
    }
}
