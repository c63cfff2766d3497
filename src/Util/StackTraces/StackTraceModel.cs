using System;
using System.Diagnostics;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.StackTraces;
using WelreRel.DotNetAgent.Logging;
#if !NET20 && !NET35
using System.Runtime.CompilerServices;
#endif

namespace DotNetAgent.Util.StackTraces
{
    public class StackTraceModel : IStackTrace
    {
        /// <summary>
        /// Gets the exception stack trace identifier
        /// </summary>
        public IStackTraceIdentifier StackTraceID { get; private set; }

        /// <summary>
        /// Gets the stack frames contained in this stack trace
        /// </summary>
        public IList<IStackFrame> Frames { get; private set; }

        public int RetrivelCount { get; private set; }

        public StackTraceModel(int frameCount)
        {
            Initialize(frameCount);
        }

        public StackTraceModel(int frameCount, System.Exception e)
        {
            Initialize(frameCount, e);
        }

        public StackTraceModel(int frameCount, StackTrace st)
        {
            Initialize(frameCount, st);
        }

        public void IncrementRetrievelCount()
        {
            RetrivelCount++;
        }

        public IEnumerable<object> GetJsonMap()
        {
            List<object> stackFrames = new List<object>();
            if (Frames != null)
            {
                for (int i = 0; i < Frames.Count; i++)
                {
                    stackFrames.Add(Frames[i].GetJsonMap());
                }
            }
            return stackFrames;
        }

        public  void FillTrace(StackTrace trace, int frameCount)
        {
            try
            {
                if (Frames.Count == 0)
                {
                    StackFrame[] frames = null;
                    if (trace != null) frames = trace.GetFrames();
                    if (frames == null) return;

                    int addedFrames = 0;
                    for (int i = 0; i < frames.Length; i++)
                    {
                        StackFrameModel frameModel = new StackFrameModel(frames[i]);
                        if (frameModel.IsDotNetProfilerFrame || IsIgnoreFrame(frameModel))
                        {
                            continue;
                        }

                        if (frameModel.MethodName.ToLower() == "system.environment.get_stacktrace()")
                        {
                            continue;
                        }

                        Frames.Add(frameModel);
                        addedFrames++;

                        if (!(frameCount > addedFrames))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.DebugFormat("ex: {0}", ex);
            }
        }

        protected virtual bool IsIgnoreFrame(IStackFrame frame)
        {
            return false;
        }

        private void Initialize(int frameCount, Exception e = null)
        {
            if (Frames != null)
            {
                Frames.Clear();
            }
            else
            {
                Frames = new List<IStackFrame>(frameCount);
            }

            try
            {
                StackTrace trace = null;
                if (e != null)
                {
                    trace = new StackTrace(e, true);
                }
                else
                {
                    trace = new StackTrace(true);
                }
                FillTrace(trace, frameCount);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.DebugFormat("ex: {0}", ex);
            }
        }

        private void Initialize(int frameCount, StackTrace trace)
        {
            if (Frames != null)
            {
                Frames.Clear();
            }
            else
            {
                Frames = new List<IStackFrame>(frameCount);
            }
            
            try
            {
                if (trace == null)
                {
                    trace = new StackTrace(true);
                }
                FillTrace(trace, frameCount);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.DebugFormat("ex: {0}", ex);
            }
        }
    }
}
