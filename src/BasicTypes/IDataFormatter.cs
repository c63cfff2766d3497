/*
 * Converts untyped data both ways through Serialize and Deserialize.
 */
namespace DotNetAgent.BasicTypes
{
    public interface IDataFormatter
    {
        object Serialize(object data);

        object Deserialize(object data);
    }
}
