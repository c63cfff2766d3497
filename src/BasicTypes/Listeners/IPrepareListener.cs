/*
 * Data preparation hook with a readiness flag and Clear.
 */
namespace DotNetAgent.BasicTypes.Listeners
{
    public interface IPrepareListener
    {
        void PrepareData();

        bool CanPrepareData { get; }

        void Clear();
    }
}
