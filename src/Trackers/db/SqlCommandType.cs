/*
 * Command kinds with explicit values; any cast to or from int relies on these numbers.
 */
namespace DotNetAgent.Trackers.db
{
    public enum SqlCommandType
    {
        Text = 1,
        StoredProcedure = 4,
        TableDirect = 512
    }
}
