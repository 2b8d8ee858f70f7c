// Stand-in for the host: a console command (the UI only names it in a using alias).
namespace Sims3.SimIFace
{
	public class Command
	{
	}
}
