/*
 * Registers itself with the agent, logs how long its construction took and keeps a queue of
 * sequences handed to it for monitoring; Start and Stop only log.
 */
using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.Sequences;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Services;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Services
{
	public class SequenceService : ISequenceService
	{
		/// <summary>
		/// Holds weak references, so queuing a sequence does not keep it from being garbage
		/// collected.
		/// </summary>
		Queue<WeakReference> sequenceCollector = new Queue<WeakReference>();
		readonly IAgent dotNetAgent;

		public SequenceService(IAgent agent)
		{
            DateTime start = DateTime.Now;
            this.dotNetAgent = agent;
			this.dotNetAgent.AddService(this);
            DateTime end = DateTime.Now;
            // Measures only the registration with the agent, in milliseconds.
            AgentLogger.Instance.Log.DebugFormat("Time taken in SequenceService ctor {0}", (end - start).TotalMilliseconds);
		}


        public int Count { get; set; }

        public bool IsAlive { get; set; }

        #region IService Members
        public void Start(object agent)
		{
			AgentLogger.Instance.Log.DebugFormat("SequenceService started");
		}

		public void Stop(object agent)
		{
			AgentLogger.Instance.Log.DebugFormat("SequenceService stopped");
		}
        #endregion

		public void AddSequenceToMonitor(ISequence sequence)
		{
			sequenceCollector.Enqueue(new WeakReference(sequence));
		}
	}
}
