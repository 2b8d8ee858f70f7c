/*
 * Builds and refreshes the career panel tooltip for one performance factor from the
 * "HUDCareerPanelFactorTooltip" layout. UpdateTip sets the title, turns a level from -3 to 3 into
 * a localized quality status, and highlights one of seven level images with the arrow under it. It
 * may also replace the description. Each text it resizes adds its height change to a running
 * total, which then grows the tooltip window. mStoredLevel remembers the last level shown, so the
 * status and images are rebuilt only when the level changes.
 */
using Sims3.SimIFace;
using System;
using System.Runtime.CompilerServices;

namespace Sims3.UI.Hud
{
	internal class CareerFactorTooltip : Tooltip
	{
		/// <summary>
		/// Child window IDs in the layout; UpdateTip passes the same values as literal numbers
		/// rather than through this enum.
		/// </summary>
		private enum ControlID
		{
			kTextID = 1,
			/// <summary>
			/// IDs 2 through 8 are the seven level images, one per quality step.
			/// </summary>
			kImageStart,
			kImageEnd = 8,
			kArrow,
			kTitleText,
			kDescText,
			kDescBackWin
		}

		private const string kLayoutName = "HUDCareerPanelFactorTooltip";

		private const int kTooltipWinExportID = 1;

		private const uint kShadeColor = 4288980132u;

		private const uint kNormalColor = 4294967295u;

		private string mTitle;

		/// <summary>
		/// Holds the last index shown (level + 3); -1 makes the first call rebuild the status
		/// unless level is -4.
		/// </summary>
		private int mStoredLevel = -1;

		public CareerFactorTooltip(string title, string descriptionText, int level)
			: base("HUDCareerPanelFactorTooltip", 1)
		{
			// Must be set before UpdateTip, whose title check would otherwise fail and skip all
			// updates.
			mTitle = title;
			UpdateTip(title, descriptionText, level);
		}

		public void UpdateTip(string title, string descriptionText, int level)
		{
			float heightDelta = 0f;
			// Only updates when the title equals the one given at construction; any other title
			// leaves heightDelta at 0, so the tooltip keeps its size.
			if (mTitle.Equals(title))
			{
				Text titleText = base.TooltipWindow.GetChildByID(10u, true) as Text;
				titleText.Caption = title;
				Rect oldArea = titleText.Area;
				titleText.AutoSize(true);
				heightDelta += titleText.Area.Height - oldArea.Height;
				// Shifts level -3..3 to 0..6; for example, level -1 gives index 2, the "Bad"
				// quality and image ID 4.
				int levelIndex = level + 3;
				if (levelIndex != mStoredLevel)
				{
					Text statusText = base.TooltipWindow.GetChildByID(1u, true) as Text;
					string qualityText = string.Empty;
					switch (levelIndex)
					{
					case 0:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityHorrifying", new object[0]);
						break;
					case 1:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityFoul", new object[0]);
						break;
					case 2:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityBad", new object[0]);
						break;
					case 3:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityNeutral", new object[0]);
						break;
					case 4:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityGreat", new object[0]);
						break;
					case 5:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityExcellent", new object[0]);
						break;
					case 6:
						qualityText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Quality:QualityOutstanding", new object[0]);
						break;
					}
					// An index outside 0..6 leaves qualityText empty, so the status caption keeps
					// its previous text.
					if (!string.IsNullOrEmpty(qualityText))
					{
						statusText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/CareerPanel:MetricStatus", new object[]
						{
							qualityText
						});
					}
					oldArea = statusText.Area;
					statusText.AutoSize(true);
					heightDelta += statusText.Area.Height - oldArea.Height;
					mStoredLevel = levelIndex;
					for (uint imageIndex = 0u; imageIndex < 7u; imageIndex += 1u)
					{
						Window image = base.TooltipWindow.GetChildByID(2u + imageIndex, true) as Window;
						// Shades every image except the one at the stored index; an out-of-range
						// index shades all seven and leaves the arrow where it was.
						if (imageIndex != mStoredLevel)
						{
							image.ShadeColor = new Color(kShadeColor);
						}
						else
						{
							image.ShadeColor = new Color(kNormalColor);
							Window arrow = base.TooltipWindow.GetChildByID(9u, true) as Window;
							// Moves the arrow sideways only, so it sits under the highlighted
							// image.
							arrow.Position = new Vector2(image.Position.x, arrow.Position.y);
						}
					}
				}
				Text descText = base.TooltipWindow.GetChildByID(11u, true) as Text;
				// Skips the resize when the caption already matches, so repeated calls with the
				// same text do not grow the window again.
				if (!string.IsNullOrEmpty(descriptionText) && descText != null && !descText.Caption.Equals(descriptionText))
				{
					descText.Caption = descriptionText;
					descText.AutoSize(true);
					Window descBackWin = base.TooltipWindow.GetChildByID(12u, true) as Window;
					Rect descArea = descBackWin.Area;
					// Grows the background by the full new text height and not by the difference,
					// so each changed description adds its whole height.
					descArea.Height += descText.Area.Height;
					descBackWin.Area = descArea;
					heightDelta += descText.Area.Height;
				}
			}
			Rect tooltipArea = base.TooltipWindow.Area;
			tooltipArea.Height += heightDelta;
			// Writes the total height change back to the tooltip window.
			base.TooltipWindow.Area = tooltipArea;
		}
	}
}
