/*
 * A rule with a Hashtable context, an executed flag and ExecuteRule.
 */
using System.Collections;

namespace DotNetAgent.BasicTypes
{
    public interface IRule
    {
        Hashtable Context { get; }

        bool IsExecuted { get; }

        void ExecuteRule();
    }
}
