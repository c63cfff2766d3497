/*
 * Converts an exception into a model holding its type name, message, a stack trace model and the
 * inner exception chain, converted recursively, plus a level string. The message-only constructors
 * set the type and message without a stack. The level-taking constructors chain first and then
 * replace the level with the given one, or with "fatal" when it is null or empty.
 */
using System;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Util.StackTraces;

using DotNetAgent.BasicTypes.StackTraces;

namespace DotNetAgent.Util.Exceptions
{
    public class ExceptionModel : IException
    { 
        private const string FATAL = "fatal";

        public string ExceptionType { get; private set; }
        public string Message { get; protected set; }
        public IException InnerException { get; private set; }
        public IStackTrace StackTraceModel { get; private set; }
        public string ExceptionLevel
        {
            get {
                return exceptionLevel;
            }
        }

        /// <summary>
        /// The initializer runs before any constructor body, so every instance starts at "fatal".
        /// </summary>
        private string exceptionLevel = FATAL;


        public ExceptionModel(string message, string exceptionType)
        {
            this.ExceptionType = exceptionType;
            this.Message = message;
        }

        public ExceptionModel(System.Exception ex, bool bCopyStack = true)
        {

            Initialize(ex, bCopyStack);
        } 

        public ExceptionModel(string message, string exceptionType, string exceptionLevel) : this (message, exceptionType)
        {
            this.exceptionLevel = string.IsNullOrEmpty(exceptionLevel) ? FATAL : exceptionLevel;
        }

        /// <summary>
        /// Chains to the exception constructor first, so the level passed here overwrites the
        /// default set in Initialize unless it is null or empty.
        /// </summary>
        public ExceptionModel(System.Exception ex, string exceptionLevel, bool bCopyStack = true) : this(ex, bCopyStack)
        {
            this.exceptionLevel = string.IsNullOrEmpty(exceptionLevel) ? FATAL : exceptionLevel;
        }

        /// <summary>
        /// A null exception leaves the type, message and stack null and only normalizes the level.
        /// </summary>
        private void Initialize(System.Exception ex, bool bCopyStack = true)
        {
            if (ex != null)
            {
                ExceptionType = ex.GetType().FullName;
                Message = ex.Message;
                // True takes frames from where the exception was thrown; false makes
                // StackTraceModel capture the current call stack, where the model is being built.
                if (bCopyStack) {
                    StackTraceModel = new StackTraceModel(BasicTypesConstants.MAX_STACK_FRAME_COUNT, ex);
                }
                else
                {
                    StackTraceModel = new StackTraceModel(BasicTypesConstants.MAX_STACK_FRAME_COUNT);
                }
                if (ex.InnerException != null)
                {
                    // Recurses once per inner level with the same stack choice, so the model chain
                    // is as deep as the exception chain.
                    InnerException = new ExceptionModel(ex.InnerException, bCopyStack);
                }
            }
            exceptionLevel = string.IsNullOrEmpty(exceptionLevel) ? FATAL : exceptionLevel;
        }

        public override string ToString()
        {
            // A missing type prints as "Unknown", for example "Unknown -> boom".
            return string.Format("{0} -> {1}", string.IsNullOrEmpty(ExceptionType) ? "Unknown" : ExceptionType, Message);
        }
    }
}
