/*
 * Min, max, count and total of the double values given to AddValue, under a key and a parameter
 * type.
 */
namespace DotNetAgent.BasicTypes.Trackers
{
	public interface IAppParamData
	{
		string Key { get; }
		double MinValue { get; }
		double MaxValue { get; }
		long Count { get; }
		double TotalValue { get; }

		string ParamType { get; }
		void AddValue(double value);
	}
}
