/*
 * Builds a tooltip for one trait in Create a Sim by loading a named layout, finding its child
 * controls by numeric ID and filling them with the trait's name, icon, description and one status
 * line. The widest constructor stores the current traits and the conflict flag and then calls
 * UpdateTraitsTooltip once, which reads that stored state. The shorter constructors pass fixed
 * defaults to it.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI
{
	public class CASTraitsTooltip : Tooltip
	{
		#region Private Classes

		/// <summary>
		/// Members without an explicit value take the previous value plus one, so
		/// TooltipTraitConflictsText is 98277650 and the sequence runs up to
		/// TooltipAcademicEffectText at 98277655.
		/// </summary>
		private enum ControlId
		{
			TooltipTraitNameText = 98277649,
			TooltipTraitConflictsText,
			TooltipTraitDescriptionText,
			TooltipTraitIcon,
			TooltipAutoSizeController,
			TooltipTrainedWindowOverlay,
			TooltipAcademicEffectText,
			TooltipUniversityGraduateTraitOverlay = 241789056,
			TooltipSocialGroupTraitOverlay = 241789072
		}

		#endregion

		#region Private Constants

		private const string kLayoutName = "CASTraitsTooltip";
		private const int kTooltipWinExportID = 1;
		private const float kWindowBottomOffset = 30f;

		#endregion

		#region Private Variables

		private AutosizeBaseController mTooltipAutoSizeController;
		private Text mTooltipTraitName;
		private Text mTooltipTraitConflicts;
		private Text mTooltipTraitDescription;
		private Text mTooltipTraitAcademicEffect;
		private Window mTooltipTraitIcon;
		private WindowBase mTooltipTraitTrainedOverlay;
		private WindowBase mTooltipUniversityGraduateTraitOverlay;
		private WindowBase mTooltipSocialGroupTraitOverlay;
		private float mTooltipMinHeight;
		private List<ITraitEntryInfo> mCurrentTraits;
		private bool mAllowConflicts;

		#endregion

		#region Public Methods

		/// <summary>
		/// Chains to the four-argument form with bShowCASDesc set to true.
		/// </summary>
		public CASTraitsTooltip(ITraitEntryInfo trait, IEnumerable<ITraitEntryInfo> currentTraits, bool isFemale)
		: this(trait, currentTraits, isFemale, true)
		{}

		/// <summary>
		/// Chains to the full constructor with isTrained false, allowConflicts false and the Normal
		/// slot.
		/// </summary>
		public CASTraitsTooltip(ITraitEntryInfo trait, IEnumerable<ITraitEntryInfo> currentTraits, bool isFemale, bool bShowCASDesc)
		: this(trait, currentTraits, isFemale, bShowCASDesc, false, false, TraitSlot.Normal)
		{}

		public CASTraitsTooltip(ITraitEntryInfo trait, IEnumerable<ITraitEntryInfo> currentTraits, bool isFemale, bool bShowCASDesc, bool isTrained, bool allowConflicts, TraitSlot traitSlot)
		: base(kLayoutName,kTooltipWinExportID)
		{
			mTooltipAutoSizeController = mTooltipWindow.GetChildByID((uint)ControlId.TooltipAutoSizeController, false) as AutosizeBaseController;
			mTooltipTraitName = mTooltipWindow.GetChildByID((uint)ControlId.TooltipTraitNameText, false) as Text;
			mTooltipTraitConflicts = mTooltipWindow.GetChildByID((uint)ControlId.TooltipTraitConflictsText, false) as Text;
			mTooltipTraitDescription = mTooltipWindow.GetChildByID((uint)ControlId.TooltipTraitDescriptionText, true) as Text;
			mTooltipTraitAcademicEffect = mTooltipWindow.GetChildByID((uint)ControlId.TooltipAcademicEffectText, true) as Text;
			mTooltipTraitIcon = mTooltipWindow.GetChildByID((uint)ControlId.TooltipTraitIcon, false) as Window;
			// The three overlays are searched under the icon window rather than the tooltip root.
			mTooltipTraitTrainedOverlay = mTooltipTraitIcon.GetChildByID((uint)ControlId.TooltipTrainedWindowOverlay, false);
			mTooltipUniversityGraduateTraitOverlay = mTooltipTraitIcon.GetChildByID((uint)ControlId.TooltipUniversityGraduateTraitOverlay, false);
			mTooltipSocialGroupTraitOverlay = mTooltipTraitIcon.GetChildByID((uint)ControlId.TooltipSocialGroupTraitOverlay, false);
			mTooltipMinHeight = mTooltipWindow.Area.BottomRight.y;

			// Copies the sequence into a new list, so the conflict scan sees the traits as they
			// were at construction.
			mCurrentTraits = new List<ITraitEntryInfo>(currentTraits);
			mAllowConflicts = allowConflicts;
			// Must come last, because UpdateTraitsTooltip reads mCurrentTraits and
			// mAllowConflicts.
			UpdateTraitsTooltip(trait, isFemale, bShowCASDesc, isTrained, traitSlot);
		}

		#endregion

		#region Private Methods

		private void UpdateTraitsTooltip(ITraitEntryInfo trait, bool isFemale, bool bShowCASDesc, bool bIsTrained, TraitSlot traitSlot)
		{
			mTooltipTraitName.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, trait.TraitNameInfo, new object[0]);
			ImageDrawable drawable = mTooltipTraitIcon.Drawable as ImageDrawable;
			drawable.Image = CASCharacter.GetTraitIcon(trait);
			mTooltipTraitIcon.Invalidate();

			// The CAS text is localized here from its key, while the gameplay text comes back from
			// the trait already resolved for the given gender.
			if (bShowCASDesc)
			{
				mTooltipTraitDescription.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, trait.TraitDescriptionInfoForCAS, new object[0]);
			}
			else
			{
				mTooltipTraitDescription.Caption = trait.TraitDescriptionInfoForGameplay(isFemale);
			}

			// The branches are exclusive, so only the first matching case writes the status line:
			// trained wins over the University Graduate slot, the Social Group slot comes next,
			// and the conflict list comes last.
			if (bIsTrained)
			{
				mTooltipTraitTrainedOverlay.Visible = true;
				mTooltipTraitConflicts.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:Trained", new object[0]);
			}
			else if (traitSlot == TraitSlot.UniversityGraduate)
			{
				mTooltipUniversityGraduateTraitOverlay.Visible = true;
				mTooltipTraitConflicts.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:UniversityGraduate", new object[0]);
			}
			else if (traitSlot == TraitSlot.SocialGroup)
			{
				mTooltipSocialGroupTraitOverlay.Visible = true;
				mTooltipTraitConflicts.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:SocialGroup", new object[0]);
			}
			else if (!mAllowConflicts)
			{
				int count = 0;
				// Builds the list of traits that share a set with this trait, so any current trait
				// found in it counts as a conflict.
				List<ITraitEntryInfo> setTraits = Responder.Instance.CASModel.GetTraitsOfSets(new ITraitEntryInfo[] { trait });
				foreach (ITraitEntryInfo current in mCurrentTraits)
				{
					// The GUID test skips the trait itself when it is already among the current
					// traits.
					if (current.TraitGuid != trait.TraitGuid && setTraits.Contains(current))
					{
						// The first conflict writes the two header lines, and each later one adds
						// a comma first. With conflicts A and B the result is the Unavailable
						// line, a newline, then the ConflictsWith text followed by " A, B".
						if (count == 0)
						{
							mTooltipTraitConflicts.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:Unavailable", new object[0]);
							mTooltipTraitConflicts.Caption += System.Environment.NewLine;
							mTooltipTraitConflicts.Caption += Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:ConflictsWith", new object[0]);
						}
						else
						{
							mTooltipTraitConflicts.Caption += ",";
						}
						mTooltipTraitConflicts.Caption += " " + Responder.Instance.LocalizationModel.LocalizeString(isFemale, current.TraitNameInfo, new object[0]);
						count++;
					}
				}
			}

			// Runs only with the CAS description and when the product check passes. An empty
			// effect key leaves the academic text unchanged.
			if (bShowCASDesc && GameUtils.IsInstalled((ProductVersion)131072))
			{
				string academicEffect = trait.TraitAcademicEffectsInfoForTooltip;
				if(academicEffect != String.Empty)
					mTooltipTraitAcademicEffect.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Gameplay/Excel/traits/TraitList:" + academicEffect, new object[0]);
			}

			// Runs after every caption is set, so the autosize pass measures the final text.
			mTooltipAutoSizeController.AutosizeFields();
		}

		#endregion
	}
}
