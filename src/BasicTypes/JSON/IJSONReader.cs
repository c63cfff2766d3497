/*
 * Reads state from a JSON string.
 */
namespace DotNetAgent.BasicTypes.JSON
{
    public interface IJSONReader
    {
        void ReadJSON(string json);
    }
}
