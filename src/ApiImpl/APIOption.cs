/*
 * Options an API call can take. With no explicit values, Start is 0 and Default is 7.
 */
namespace DotNetAgent.ApiImpl
{
    enum APIOption
    {
		Start,
		Stop,
		Error,
		Param,
		Sum,
		Avg,
		TxnName,
        Default
    }
}
