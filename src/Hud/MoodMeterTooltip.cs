namespace Sims3.UI.Hud
{
	// Tooltip of the mood meter: names the flavour of the sim's current mood, the same text
	// SimDisplay puts on the meter as its plain tooltip.
	public class MoodMeterTooltip : SimpleTextTooltip
	{
		private const string kMoodFlavorPrefix = "Ui/Tooltip/HUD/SimDisplay:MoodFlavor";

		public MoodMeterTooltip(SimInfo info)
			: base(Responder.Instance.LocalizationModel.LocalizeString(kMoodFlavorPrefix + info.mActualMoodFlavor))
		{
		}
	}
}
