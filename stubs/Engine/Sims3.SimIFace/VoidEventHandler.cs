// Stand-in for the host: a handler of an event without arguments.
namespace Sims3.SimIFace
{
	public delegate void VoidEventHandler();
}
