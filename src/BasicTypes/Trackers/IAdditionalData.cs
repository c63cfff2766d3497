/*
 * Extra tracker data that adds itself to a JSON map the caller supplies.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Trackers
{
	public interface IAdditionalData
	{
		void AddJSONObject(IDictionary<string, object> map);
	}
}
