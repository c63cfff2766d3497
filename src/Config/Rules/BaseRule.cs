/*
 * Base for rules run through ExecuteRule. Each rule gets its own empty Context table for its
 * inputs, and derived rules use isSingleton with IsExecuted to run only once.
 */
using DotNetAgent.BasicTypes;

using System.Collections;

namespace DotNetAgent.Config.Rules
{
    public abstract class BaseRule : IRule
    {
        public bool IsExecuted { get; protected set; }
        protected bool isSingleton = false;
        public BaseRule(bool isSingleton)
        {
            this.isSingleton = isSingleton;
            Context = new Hashtable();
        }
        public Hashtable Context { get; private set; }

        public abstract void ExecuteRule();
    }
    
}
