// Stand-in for the host: the handler of a console command.
namespace Sims3.SimIFace
{
	public delegate int CommandHandler(object[] parameters);
}
