/*
 * Callback passing the play-flow startup state.
 */
namespace Sims3.UI.GameEntry
{
	public delegate void ModelInitCompleteDelegate(PlayFlowStartupState startupState);
}
