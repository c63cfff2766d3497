/*
 * Wraps a custom-method root tracker so that its sequence name comes from the traced method's name
 * and its trace type can gain a threshold flag. SetSequenceName fills the namespace and name
 * fields inherited from RootTrackerDecorator. GetTraceType extends the base result with
 * RTThreshold when the tracker's duration passes a configured limit.
 */
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Config;
using System;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;

namespace DotNetAgent.Trackers.Decorators
{
    public class CustomRootTrackerDecorator : RootTrackerDecorator, ICustomMethodTracker
    {
        public CustomRootTrackerDecorator(ICustomMethodTracker rootTracker, bool isBackgroundTransaction)
            : base(rootTracker, isBackgroundTransaction)
        {
            if (AgentLogger.Instance.Log.IsInfoEnabled)
                AgentLogger.Instance.Log.Info("CustomRootTrackerDecorator created");
        }

        public override void SetSequenceName(IConfigurationManager configManager)
        {
            string seqNS = "/http/";
            // The namespace is always "transaction/http/", whatever kind of method is traced.
            sequenceNameSpace = "transaction" + seqNS;
            try
            {
                sequenceName = rootTracker.Signature.MethodName;

                // Normalize the tracker
                if (configManager.GetCurrentConfig<IAPMApplicationConfig>().NormalizeSeqInAppThread)
                {
                    Normalize(configManager);
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.Debug("Url Normalizer Called in SetSequence.");
                }

                if (AgentLogger.Instance.Log.IsDebugEnabled)
                    AgentLogger.Instance.Log.DebugFormat("The uri is {0}", sequenceName);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing tracker, signature or config, falls back to this
                // fixed name.
                sequenceName = "error-transaction";
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating sequence name. {0}", e.Message);
            }

            // This runs after the catch, so the fallback name is trimmed and lowercased too. For
            // example, a method name "/Orders/Process" that normalization leaves alone becomes
            // "orders/process".
            sequenceName = sequenceName.TrimStart('/').ToLower();
        }

        public override StackTraceTypes GetTraceType(IConfigurationManager configManager)
        {
            var stackTraceType = base.GetTraceType(configManager);
            // Without a tracker or config manager, the base flags are returned as they are.
            if (rootTracker == null || configManager == null)
            {
                return stackTraceType;
            }

            var config = configManager.GetCurrentConfig<IAPMApplicationConfig>();
            var bgConfig = configManager.GetCurrentConfig<IBackgroundTransactionConfig>();
            // Both configs must be present, even for a foreground tracker that only reads STT;
            // otherwise the base flags come back unchanged. With STT 2000, a 2500 ms tracker is
            // flagged. A background tracker is also flagged when it passes TraceThreshold alone.
            if (config != null && bgConfig != null)
            {
                // Check for Max Trace Threshold config
                if ((this.isBackgroundTransaction && Duration.TotalMilliseconds > bgConfig.TraceThreshold) || Duration.TotalMilliseconds > config.STT)
                    stackTraceType |= StackTraceTypes.RTThreshold;
            }

            return stackTraceType;
        }
    }
}
