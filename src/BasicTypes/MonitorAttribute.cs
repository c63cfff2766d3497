/*
 * Attribute for classes only, allowed once per class and not inherited, that tags a class with a
 * monitor type string.
 */
namespace DotNetAgent.BasicTypes
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class MonitorAttribute: Attribute
    {
	  public MonitorAttribute(String type)
	  {
	    MonitorType = type;
	  }
    public String MonitorType { get; private set; }
  }
}
