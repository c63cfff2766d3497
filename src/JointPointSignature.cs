/*
 * Describes one intercepted method call: its target object and type, arguments, method and class
 * names, component, and an optional return value. The target and the arguments are held through
 * WeakReference, so the signature does not keep them alive and their getters return null once they
 * are collected. The object constructor unpacks a raw object array in PrepareSignature, while the
 * other constructors take the parts directly. A null or empty component name becomes POCO.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;

namespace DotNetAgent
{
    public class JointPointSignature : IJointPointSignature
    {
        /// <summary>
        /// Raw join point payload, kept only for PrepareSignature to unpack.
        /// </summary>
        private object data = null;
        /// <summary>
        /// Stays null when the payload is not an object array or its first element is null, so
        /// ThisObject then returns null.
        /// </summary>
        private WeakReference weakRefForThisObj = null;
        /// <summary>
        /// An explicit type name; when it is non-empty, ThisObjectType prefers it over the type of
        /// the live target.
        /// </summary>
        private String thisObjectType;
        private object returnObj = null;

        public JointPointSignature(object data)
        {
            // The payload is stored before PrepareSignature reads it, and SetComponent then gives
            // this constructor the component POCO.
            this.data = data;
            PrepareSignature();
            SetComponent(string.Empty);
        }

        public JointPointSignature(string thisObjectType,
                                   string methodName,
                                   string className,
                                   string componentName)
        {
            this.thisObjectType = thisObjectType;
            // A reference to null is never alive, so ThisObject returns null and ThisObjectType
            // relies on the given type string.
            weakRefForThisObj = new WeakReference(null);
            MethodName = methodName;
            ClassName = className;
            SetComponent(componentName);
            MethodArgs = new List<WeakReference>();
        }

        public JointPointSignature(object thisObject,
                                   string methodName,
                                   string className)
        {
            // A null target gives an empty type string, so ThisObjectType falls back to the weak
            // reference, which is not alive, and returns null.
            thisObjectType = (thisObject == null) ? string.Empty : thisObject.GetType().ToString();
            weakRefForThisObj = new WeakReference(thisObject);
            MethodName = methodName;
            ClassName = className;
            MethodArgs = new List<WeakReference>();
            SetComponent(string.Empty);
        }

        public JointPointSignature(object thisObject,
                                   string methodName,
                                   string className,
                                   string componentName) : this(thisObject, methodName, className)
        {
            // The chained constructor has already set POCO; this replaces it only when
            // componentName is non-empty.
            SetComponent(componentName);
        }

        public JointPointSignature(object thisObject,
                                   string methodName,
                                   string className,
                                   string componentName,
                                   object[] args) : this(thisObject, methodName, className, componentName)
        {
            SetMethodArgs(args);
        }

        /// <summary>
        /// A null array is ignored and null elements are skipped, so positions can shift: the
        /// arguments {a, null, b} are stored as two entries, a and b.
        /// </summary>
        private void SetMethodArgs(object[] args)
        {
            if (args == null)
                return;
            foreach (var arg in args)
            {
                if (arg != null)
                {
                    MethodArgs.Add(new WeakReference(arg));
                }
            }
        }

        private void SetComponent(string componentName)
        {
            if (!string.IsNullOrEmpty(componentName))
                ComponentName = componentName;
            else
                ComponentName = "POCO";
        }

        /// <summary>
        /// MethodArgs, MethodName, and the ThisObjectType are being passed inside
        /// an object[] and hence need to retrieve as needed.
        /// </summary>
        public object ThisObject
        {
            get
            {
                // Null when there is no reference or its target has been collected.
                return weakRefForThisObj  != null ? weakRefForThisObj.IsAlive ? weakRefForThisObj.Target : null : null;
            }
        }

        public object ReturnObject
        {
            get
            {
                return returnObj;
            }
        }

        public string ThisObjectType
        {
            get
            {
                // Example: with no explicit type and a live StringBuilder target this returns
                // System.Text.StringBuilder; once the target is collected it returns null.
                return !string.IsNullOrEmpty(thisObjectType) ? thisObjectType : 
                                weakRefForThisObj != null ? weakRefForThisObj.IsAlive ? weakRefForThisObj.Target.GetType().ToString() : null : null;
            }
            set
            {
                thisObjectType = value;
            }
        }

        public IList<WeakReference> MethodArgs
        {
            get;
            private set;
        }

        public string MethodName
        {
            get;
            set;
        }

        public string ClassName
        {
            get;
            private set;
        }

        public string ComponentName
        {
            get;
            private set;
        }

        /// <summary>
        /// Expects {this, arg1, ..., argN, methodName}. Example: {obj, 5, null, "Run"} stores obj
        /// as the target, the single argument 5 (nulls are skipped) and MethodName Run. A null
        /// first element is logged and the scan starts at index 0, treating every element but the
        /// last as an argument. Data that is not an object array sets nothing and leaves MethodArgs
        /// null; an empty array throws on the first read, and the catch only logs.
        /// </summary>
        private void PrepareSignature()
        {
            if (AgentLogger.Instance.Log.IsDebugEnabled)
            {
                AgentLogger.Instance.Log.Debug("Preparing signature");
            }
            try
            {
                object[] objArray = data as object[];
                if (objArray != null)
                {
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                    {
                        AgentLogger.Instance.Log.Debug("objArray count: " + objArray.Length);
                    }
                    bool isMethodStatic = false;
                    int index = 0;
                    if (!isMethodStatic)
                    {
                        if (objArray[0] != null)
                        {
                            weakRefForThisObj = new WeakReference(objArray[0]);
                            index = 1;
                        }
                        else
                        {
                            AgentLogger.Instance.Log.CriticalError("Thisobject is null");
                        }
                    }
                    // The object constructor does not create the list, so it is made here before
                    // any argument is added.
                    if (MethodArgs == null)
                    {
                        MethodArgs = new List<WeakReference>();
                    }
                    //last element is method name
                    for (int i = index; i < objArray.Length - 1; i++)
                    {
                        if (objArray[i] != null)
                        {
                            MethodArgs.Add(new WeakReference(objArray[i]));
                        }
                    }
                    //Method name
                    MethodName = (objArray[objArray.Length - 1] as string);
                }
            }
            catch (Exception ex)
            {
                if (AgentLogger.Instance.Log.IsFatalEnabled)
                    AgentLogger.Instance.Log.CriticalErrorFormat("Error in preparing the JoinPointSignature: {0}", ex.Message);
                if (AgentLogger.Instance.Log.IsInfoEnabled)
                    AgentLogger.Instance.Log.InfoFormat("JoinPointSignature stack trace: {0}", ex.StackTrace);
            }
        }

        private bool IsFunctionStatic(ref object[] objArray)
        {
            bool isMethodStatic = false;
            try
            {
                isMethodStatic = (bool)objArray[objArray.Length - 2];
            }
            catch (Exception)
            { }
            return isMethodStatic;
        }

        public override string ToString()
        {
            // Formats as target.(Method); for example the type My.Job and the method Run give
            // My.Job.(Run). The target's own ToString is used while it is alive.
            StringBuilder result = new StringBuilder(ThisObject != null ? ThisObject.ToString() : ThisObjectType);
            result.Append('.').Append('(').Append(MethodName).Append(')');
            return result.ToString();
        }

        /// <summary>
        /// Keeps only boxed int, float, long, double, bool or decimal values; any other value,
        /// including null or a string, is ignored and the previous value stays. Example:
        /// SetReturnObject(3) followed by SetReturnObject("x") leaves 3.
        /// </summary>
        public void SetReturnObject(object retObj)
        {
            if (retObj is int || 
                retObj is float || 
                retObj is long || 
                retObj is double || 
                retObj is Boolean || 
                retObj is decimal)
            {
                returnObj = retObj;
            }
        }
    }
}
