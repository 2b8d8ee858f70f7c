// Stand-in for the host: a query the launcher answers.
namespace Sims3Launcher
{
	public enum S3L_FunctionProxyKey
	{
	}
}
