/*
 * Describes an intercepted method call: the target object, arguments, settable method and type
 * names, the return object and the component.
 */
using System;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes
{
    public interface IJointPointSignature
    {
        object ThisObject { get; }

        /// <summary>
        /// Arguments are WeakReferences, so a Target can be null once collected; check it before
        /// use.
        /// </summary>
        IList<WeakReference> MethodArgs { get; }

        string MethodName { get; set; }

        string ThisObjectType { get; set; }

        object ReturnObject { get; }

        void SetReturnObject(object returnObj);

        string ComponentName { get; }
    }
}
