/*
 * Bundles an interaction tone with a delegate for its tooltip message and a stored test result,
 * all set together by the constructor.
 */
namespace Sims3.UI.Hud
{
	public struct InteractionToneDisplay
	{
		public ITone InteractionTone;

		public StringDelegate ToolTipMessage;

		public bool TestResult;

		public InteractionToneDisplay(ITone tone, StringDelegate toolTipMessage, bool testResult)
		{
			InteractionTone = tone;
			ToolTipMessage = toolTipMessage;
			TestResult = testResult;
		}
	}
}
