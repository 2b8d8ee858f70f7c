/*
 * Pick handler returning bool; args pass by ref, so the handler's changes reach the caller.
 */
namespace Sims3.UI
{
	public delegate bool ScenePickHandler( WindowBase w,  ref ScenePickArgs args  );
}
