/*
 * A job with a CanExecute flag and an Execute call.
 */
namespace DotNetAgent.BasicTypes
{
    public interface IJobExecuter
    {
        void Execute();

        bool CanExecute { get; }
    }
}
