/*
 * Event log severity levels; the values 1, 2 and 4 are distinct bits.
 */
namespace AutoUpdate
{
    public enum EventLogType
    {
	    Error = 1,
      Warning = 2,
      Information = 4
    }
}
