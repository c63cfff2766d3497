/*
 * Hooks for the start and end of a join point, each given untyped data.
 */
namespace DotNetAgent.BasicTypes
{
    public interface IAdvisor
    {
        void OnBeginJoinPoint(object data);

        void OnEndJoinPoint(object data);
    }
}
