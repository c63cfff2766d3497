/*
 * SQL capture settings: capture and literal-removal switches, a float trace threshold, a
 * parameterising flag and an abnormal query flag.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface ISqlConfig
    {
        bool CanCaptureSql { get; }

        bool CanRemoveQueryLiterals { get; }

        float SqlTraceT { get; }

        bool TransactionTraceSqlParameterize { get; }

        bool ShowAbnormalQueries { get; }
    }
}
