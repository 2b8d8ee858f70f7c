// Stand-in for the host: the native UI's call with a message of the in-game store.
namespace Sims3.SimIFace
{
	public delegate void UIInGameStoreCallback(int messageId, string text);
}
