/*
 * Wraps another tracker and forwards nearly every ITracker member to it, so a subclass only
 * supplies the four abstract tracking hooks and overrides the virtual members it wants to change.
 * Reads and writes go straight through to the wrapped tracker, so state such as thread, CPU time,
 * counts, custom params and app params lives in one place and the decorator keeps no copy. A few
 * members do not forward. DataContext is stored on the decorator itself, GetTraceType answers
 * None, GenerateStackTrace does nothing, and the HasMetricToReport setter discards its value.
 */
using System;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Trackers.Components;
using System.Collections.Generic;

namespace DotNetAgent.Trackers.Decorators
{
	public abstract class TrackerDecorator : ITracker
	{
		/// <summary>
		/// The wrapped tracker that every forwarding member dereferences. The constructor does not
		/// check it, so a null here surfaces as a NullReferenceException on first use. Inside the
		/// four abstract methods, the parameter named rootTracker hides this field, so reach the
		/// wrapped tracker there through this.rootTracker.
		/// </summary>
		protected ITracker rootTracker;

		//Track the metrics here.
		public abstract void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config);

		//Track the components here.
		public abstract void TrackComponent(IRootTracker rootTracker, IAPMApplicationConfig config);

		//Generates the component info.
		public abstract void ConstructComponent(IAPMApplicationConfig agentConfig);

		public abstract void TrackError(IRootTracker rootTracker, IAPMApplicationConfig config);

		public TrackerDecorator(ITracker rootTracker)
		{
			this.rootTracker = rootTracker;
		}

		public string ThisObjectForTracker
		{
			get { return rootTracker.ThisObjectForTracker; }
		}

		public string FormattedName
		{
			get
			{
				return rootTracker.FormattedName;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return rootTracker.StartTime;
			}
		}

		public DateTime EndTime
		{
			get
			{
				return rootTracker.EndTime;
			}
		}

		public TimeSpan Duration
		{
			get
			{
				return rootTracker.Duration;
			}
		}

		public TimeSpan ChildDuration
		{
			get
			{
				return rootTracker.ChildDuration;
			}
		}

		public IException Exception
		{
			get { return rootTracker.Exception; }
			// Setting the exception writes it onto the wrapped tracker, so the same value is seen
			// through either object.
			set { rootTracker.Exception = value; }
		}

		public ITracker ParentTracker
		{
			get { return rootTracker.ParentTracker; }
		}

		/// <summary>
		/// Virtual so a subclass can give its own answer; by default it mirrors the wrapped
		/// tracker.
		/// </summary>
		public virtual bool HasMetricToReport
		{
			get
			{
				return rootTracker.HasMetricToReport;
			}
			// Assignments are discarded and the getter keeps reading the wrapped tracker, so
			// setting this through the decorator has no effect.
			set
			{

			}
		}

		public bool IsRootTracker
		{
			get { return rootTracker.IsRootTracker; }
			set { rootTracker.IsRootTracker = value; }
		}

		public IJointPointSignature Signature
		{
			get { return rootTracker.Signature; }
		}

		public IList<ITracker> Children
		{
			get { return rootTracker.Children; }
		}

		/// <summary>
		/// Unlike the other properties, this is kept on the decorator itself and starts null; only
		/// subclasses can set it.
		/// </summary>
		public object DataContext { get; protected set; }

		public void ChildTrackerFinished(ITracker tracer, IAPMApplicationConfig agentConfig)
		{
			rootTracker.ChildTrackerFinished(tracer, agentConfig);
		}

		/// <summary>
		/// Both Exit overloads are virtual so a subclass can act around the exit, but by default
		/// the wrapped tracker does all the work.
		/// </summary>
		public virtual void Exit(IException e, ITraceThresholdData traceThresholdData)
		{
			rootTracker.Exit(e, traceThresholdData);
		}

		public virtual void Exit(ITraceThresholdData traceThresholdData)
		{
			rootTracker.Exit(traceThresholdData);
		}

		public virtual object CallerInfo()
		{
			return rootTracker.CallerInfo();
		}

		public virtual string GetFormattedMethodName()
		{
			return rootTracker.GetFormattedMethodName();
		}

		public void Release()
		{
			rootTracker.Release();
		}
		public void Clear()
		{
			rootTracker.Clear();
		}

		/// <summary>
		/// Does nothing and, unlike its neighbours, does not forward to the wrapped tracker.
		/// </summary>
		public void GenerateStackTrace()
		{
		}

		public object GetTrace(string key)
		{
			return rootTracker.GetTrace(key);
		}

		public virtual IComponentInfo ComponentInfo
		{
			get
			{
				return rootTracker.ComponentInfo;
			}
		}

		public IConnectionInfo ConnectionInfo
		{
			get { return rootTracker.ConnectionInfo; }
		}

		public virtual TimeSpan CPUTime
		{
			get
			{
				return rootTracker.CPUTime;
			}	
			set
			{
				rootTracker.CPUTime = value;
			}
		}

		/// <summary>
		/// Answers None whatever the configuration and never asks the wrapped tracker; a subclass
		/// must override it to request a trace.
		/// </summary>
		public virtual StackTraceTypes GetTraceType(IConfigurationManager configManager)
		{
			return StackTraceTypes.None;
		}

		public virtual long ThreadID
		{
			get
			{
				return rootTracker.ThreadID;
			}
			set
			{
				rootTracker.ThreadID = value;
			}
		}

		public virtual string ThreadName
		{
			get
			{
				return rootTracker.ThreadName;
			}
			set
			{
				rootTracker.ThreadName = value;
			}
		}

		public virtual void GetTraceJsonMap(IDictionary<string, object> traceDataMap)
		{
			rootTracker.GetTraceJsonMap(traceDataMap);
		}

		public bool CanDropTracker
		{
			get
			{
				return rootTracker.CanDropTracker;
			}
			set
			{
				rootTracker.CanDropTracker = value;
			}
		}

		public int RecursiveCount
		{
			get
			{
				return rootTracker.RecursiveCount;
			}
			set
			{
				rootTracker.RecursiveCount = value;
			}
		}

		public int LoopCount
		{
			get
			{
				return rootTracker.LoopCount;
			}
			set
			{
				rootTracker.LoopCount = value;
			}
		}

		public ITracker FirstChild { get => rootTracker.FirstChild;}

		public void AddDuration(ITracker tracker)
		{
			rootTracker.AddDuration(tracker);
		}

		public IDictionary<string, string> CustomParams
		{
			get
			{
				return rootTracker.CustomParams;
			}
		}

		public void AddCustomParam(string parameterKey, string parameterValue)
		{
			rootTracker.AddCustomParam(parameterKey,parameterValue);
		}

		public bool CompareTo(ITracker tracker)
		{
			return rootTracker.CompareTo(tracker);
		}


		public IConnectionInfoBuilder ConnectionInfoBuilder
		{
			get
			{
				return rootTracker.ConnectionInfoBuilder;
			}
		}
		
		public void SetConnectionInfoBuilder(IConnectionInfoBuilder connectionInfoBuilder)
		{
			rootTracker.SetConnectionInfoBuilder(connectionInfoBuilder);
		}

		public IDictionary<string, IAppParamData> AppParams
		{
			get
			{
				return rootTracker.AppParams;
			}
		}
		public IList<IAdditionalData> AdditionalDataList
		{
			get
			{
				return rootTracker.AdditionalDataList;
			}
		}

		public void AddAppParam(string paramType, string key, object value)
		{
			rootTracker.AddAppParam(paramType,key,value);
		}

		public TimeSpan GetExclusiveDuration()
		{
			return rootTracker.GetExclusiveDuration();
		}

		/// <summary>
		/// Virtual so a subclass can bump extra counters alongside the count the wrapped tracker
		/// records.
		/// </summary>
		public virtual void IncrementTrackerCount(ITrackerCountData trackerCountData)
		{
			rootTracker.IncrementTrackerCount(trackerCountData);
		}

		public void AddAdditionalData(IAdditionalData additionalData)
		{
			rootTracker.AddAdditionalData(additionalData);
		}
	}
}
