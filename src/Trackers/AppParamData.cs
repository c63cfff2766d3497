/*
 * Collects running statistics for one application parameter. Each AddValue call adds one to Count
 * and adds the value to TotalValue. Min and max are tracked only when the parameter type is "avg".
 */
using System;
using System.Linq;

namespace DotNetAgent.Trackers
{
    public class AppParamData : global::DotNetAgent.BasicTypes.Trackers.IAppParamData
    {
        public double MinValue { get; private set; }

        public double MaxValue { get; private set; }

        public long Count { get; private set; }

        public double TotalValue { get; private set; }

        public string Key { get; private set; }

        public string ParamType { get; private set; }

        public AppParamData(string paramType, string key)
        {
            this.Key = key;
            MaxValue = TotalValue = 0.0;
            MinValue = 0.0;
            Count = 0;
            ParamType = paramType;
        }

        /// <summary>
        /// For the "avg" type, the first value becomes MinValue directly, because Count is still 0
        /// at that point. MaxValue is compared against its current value, which starts at 0.0. For
        /// example, values 4 then 2 give Min 2, Max 4, Count 2 and Total 6.
        /// </summary>
        public void AddValue(double value)
        {
            if (ParamType == "avg")
            {
                MinValue = (Count > 0) ? Math.Min(MinValue, value) : value;
                MaxValue = Math.Max(MaxValue, value);
            }

            // The count and total are updated for every parameter type, so an average can be
            // derived as TotalValue / Count.
            Count++;
            TotalValue += value;
        }
    }
}
