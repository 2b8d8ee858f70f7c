// Stand-in for the host: a message posted to the launcher's pipe.
namespace Sims3Launcher
{
	public enum S3L_NamedPipeMessage
	{
		PIPE_HANDLE_URL
	}
}
