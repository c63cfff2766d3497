/*
 * Generic get, set and clear of a single value of type T.
 */
namespace DotNetAgent.BasicTypes.Util.ThreadLocal
{
	public interface ILocalStorage<T>
	{
		T GetData();

		void SetData(T value);

		void Clear();
	}
}
