// Stand-in for the host: a pipe server of the launcher.
namespace Sims3Launcher
{
	public enum S3L_ServerName
	{
		LAUNCHER_MESSAGE_SERVER
	}
}
