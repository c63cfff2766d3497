/*
 * Holds the current sequence in a static ILocalStorage backed by ThreadLocalStorage, which
 * Sequence uses to find, create and release the active sequence. Each method catches and logs any
 * exception. As a result, GetSequence returns null both when nothing is stored and when the lookup
 * fails, and a failed add or remove is only logged.
 */
using System;
using DotNetAgent.Util;
using DotNetAgent.Util.ThreadLocal;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Util.ThreadLocal;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Sequences
{
    public class SequenceStore
    {
        #region Member variables
        /// <summary>
        /// Static, so every caller shares this one storage object.
        /// </summary>
        private static ILocalStorage<ISequence> threadLocalStorage = new ThreadLocalStorage<ISequence>();
        #endregion

        public static void AddSequence(ISequence sequence)
        {
            try
            {
                threadLocalStorage.SetData(sequence);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.Error("Ex: " + e.ToString());
            }
        }

        public static ISequence GetSequence()
        {
            ISequence sequence = null;
            try
            {
                sequence = threadLocalStorage.GetData();
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.Error("Ex: " + e.ToString());
            }
            return sequence;
        }

        public static void RemoveSequence()
        {
            try
            {
                threadLocalStorage.Clear();
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.Error("Ex: " + e.ToString());
            }
        }
    }
}
