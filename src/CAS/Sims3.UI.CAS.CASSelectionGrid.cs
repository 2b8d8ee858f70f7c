/*
 * Frames a region of the sim being edited with four corner bracket windows, sized by clothing
 * category and the sim's age. Load builds the layout and keeps the window exported as ID 1 as the
 * shared instance. Init then finds the four bracket children, hides the grid and triggers
 * tutorials that depend on the CAS mode. SetCategory shows or hides the grid and picks a height
 * and two offsets from the tunables below. It then pins each corner to a position relative to the
 * sim. Unload saves view counts and releases the layout, leaving Instance null until the next
 * Load.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public class CASSelectionGrid : Window
	{
		#region ControlIs
		private enum ControlIDs : uint
		{
			SubLabelText = 0x9A,
			TopLeftBracketWindow = 0x100,
			TopRightBracketWindow = 0x101,
			BottomLeftBracketWindow = 0x102,
			BottomRightBracketWindow = 0x103
		}
		#endregion

		#region UI Fields
		public CASSelectionGrid(uint winHandle)
			: base(winHandle)
		{
		}
		/// <summary>
		/// These four stay null until Init fills them, and SetCategory passes them straight to the
		/// model, so Init must run before any category is set.
		/// </summary>
		private Window mTopLeftBracketWindow;
		private Window mTopRightBracketWindow;
		private Window mBottomLeftBracketWindow;
		private Window mBottomRightBracketWindow;
		#endregion

		#region Init
		/// <summary>
		/// Each bracket is found by a recursive search under the grid. The grid starts hidden, so
		/// the brackets appear only once SetCategory is called with visible true.
		/// </summary>
		public override void Init()
		{
			mTopLeftBracketWindow = GetChildByID((uint)ControlIDs.TopLeftBracketWindow, true) as Window;
			mTopRightBracketWindow = GetChildByID((uint)ControlIDs.TopRightBracketWindow, true) as Window;
			mBottomLeftBracketWindow = GetChildByID((uint)ControlIDs.BottomLeftBracketWindow, true) as Window;
			mBottomRightBracketWindow = GetChildByID((uint)ControlIDs.BottomRightBracketWindow, true) as Window;

			Visible = false;

			// Trigger Tutorial: "Create-A-Sim"/"Grow-A-Bot" clothing grid and body optin and tattoo
			if (Responder.Instance.CASModel.CASMode == CASMode.CreateABot)
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.CreateABot);
			else
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.CreateASim);

			// This check does not depend on the one above, so in Body or Tattoo mode two tutorials
			// fire: CreateASim and then Tattoos.
			if ((Responder.Instance.CASModel.CASMode == CASMode.Body) || (Responder.Instance.CASModel.CASMode == CASMode.Tattoo))
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.Tattoos);
		}
		#endregion

		#region Singleton
		/// <summary>
		/// sLayout owns the loaded layout and gSingleton is a window inside it; Unload clears both
		/// together.
		/// </summary>
		private static Layout sLayout = null;
		internal static CASSelectionGrid gSingleton = null;

		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASSelectionGrid", 0);
			sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, Sims3.UI.UICategory.CAS);
			// The as-cast gives null if export ID 1 is not a CASSelectionGrid, and Instance then
			// returns null.
			gSingleton = sLayout.GetWindowByExportID(1) as CASSelectionGrid;
		}

		/// <summary>
		/// View counts are saved first and the singleton is cleared before the layout is shut down,
		/// so Instance never hands out a window from a disposed layout. With nothing loaded, only
		/// the save and the clear run.
		/// </summary>
		internal static void Unload()
		{
			UserToolUtils.SaveViewCountStoreFeaturedItem();
			gSingleton = null;
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		public static CASSelectionGrid Instance
		{
			get { return gSingleton; }
		}
		#endregion

		/// <summary>
		/// Only the CAS model is written, not any grid instance, so this does not depend on Load
		/// having run.
		/// </summary>
		public static void SetSelectionIndex(uint index)
		{
			Responder.Instance.CASModel.SelectionIndex = index;
		}

		#region Bracket Heights
		/// <summary>
		/// Adult values are set per clothing category. Child and teen values come from these
		/// multiplied by the ratios below, so changing an adult value moves those ages as well.
		/// </summary>
		[TunableComment("Bracket height in meters for adult tops in CAS")]
		[Tunable]
		private static float kAdultTopBracketsHeight = 1.2f;
		[TunableComment("Bracket height in meters for adult bottoms in CAS")]
		[Tunable]
		private static float kAdultBottomBracketsHeight = 0.8f;
		[TunableComment("Bracket height in meters for adult fullbodies in CAS")]
		[Tunable]
		private static float kAdultBodyBracketsHeight = 1.0f;
		[TunableComment("Bracket height in meters for adult shoes in CAS")]
		[Tunable]
		private static float kAdultShoesBracketsHeight = 0.1f;

		/// <summary>
		/// The ratio scales all three adult values: height, vertical offset and horizontal offset.
		/// For example, a teen top has height 0.8 × 1.2 = 0.96.
		/// </summary>
		[TunableComment("Teen To Adult Height Ratio")]
		[Tunable]
		private static float kTeenAdultHeightRatio = 0.8f;
		[TunableComment("Child To Adult Height Ratio")]
		[Tunable]
		private static float kChildAdultHeightRatio = 0.72f;

		/// <summary>
		/// Toddlers use their own absolute values instead of a ratio. Shoes sit at -0.1, below the
		/// zero of the sim-relative position; with the 0.4 vertical offset their box spans -0.3 to
		/// 0.1.
		/// </summary>
		[TunableComment("Bracket height in meters for toddler tops in CAS")]
		[Tunable]
		private static float kToddlerTopBracketsHeight = 0.3f;
		[TunableComment("Bracket height in meters for toddler fullbodies in CAS")]
		[Tunable]
		private static float kToddlerBodyBracketsHeight = 0.2f;
		[TunableComment("Bracket height in meters for toddler bottoms in CAS")]
		[Tunable]
		private static float kToddlerBottomBracketsHeight = 0.1f;
		[TunableComment("Bracket height in meters for toddler shoes in CAS")]
		[Tunable]
		private static float kToddlerShoesBracketsHeight = -0.1f;
		#endregion Bracket Heights

		#region Tops Offset Tuning
		/// <summary>
		/// SetCategory halves these values around the bracket height, so each vertical offset is
		/// the full box height and each horizontal offset is the full box width.
		/// </summary>
		[TunableComment("Bracket Adult Vertical Offset for Tops")]
		[Tunable]
		private static float kAdultTopVerticalOffset = 0.5f;
		[TunableComment("Bracket Adult Vertical Offset for Fullbodies")]
		[Tunable]
		private static float kAdultBodyVerticalOffset = 0.5f;
		[TunableComment("Bracket Adult Vertical Offset for Bottoms")]
		[Tunable]
		private static float kAdultBottomVerticalOffset = 0.5f;
		[TunableComment("Bracket Adult Vertical Offset for Shoes")]
		[Tunable]
		private static float kAdultShoesVerticalOffset = 0.4f;

		[TunableComment("Bracket Adult Horizontal Offset for Tops")]
		[Tunable]
		private static float kAdultTopHorizontalOffset = 0.75f;
		[TunableComment("Bracket Adult Horizontal Offset for Fullbodies")]
		[Tunable]
		private static float kAdultBodyHorizontalOffset = 0.75f;
		[TunableComment("Bracket Adult Horizontal Offset for Bottoms")]
		[Tunable]
		private static float kAdultBottomHorizontalOffset = 0.75f;
		[TunableComment("Bracket Adult Horizontal Offset for Shoes")]
		[Tunable]
		private static float kAdultShoesHorizontalOffset = 0.6f;

		[TunableComment("Bracket Toddler Vertical Offset for Tops")]
		[Tunable]
		private static float kToddlerTopVerticalOffset = 0.5f;
		[TunableComment("Bracket Toddler Vertical Offset for Fullbodies")]
		[Tunable]
		private static float kToddlerBodyVerticalOffset = 0.5f;
		[TunableComment("Bracket Toddler Vertical Offset for Bottoms")]
		[Tunable]
		private static float kToddlerBottomVerticalOffset = 0.5f;
		[TunableComment("Bracket Toddler Vertical Offset for Shoes")]
		[Tunable]
		private static float kToddlerShoesVerticalOffset = 0.4f;

		[TunableComment("Bracket Toddler Horizontal Offset for Tops")]
		[Tunable]
		private static float kToddlerTopHorizontalOffset = 0.5f;
		[TunableComment("Bracket Toddler Horizontal Offset for Fullbodies")]
		[Tunable]
		private static float kToddlerBodyHorizontalOffset = 0.5f;
		[TunableComment("Bracket Toddler Horizontal Offset for Bottoms")]
		[Tunable]
		private static float kToddlerBottomHorizontalOffset = 0.5f;
		[TunableComment("Bracket Toddler Horizontal Offset for Shoes")]
		[Tunable]
		private static float kToddlerShoesHorizontalOffset = 0.4f;
		#endregion Tops Offset Tuning

		/// <summary>
		/// Every case sets all three locals before the switch ends, so the four attach calls below
		/// always see assigned values. Only Tops, Outfits, Bottoms and Shoes place the brackets.
		/// </summary>
		public void SetCategory(CASClothingCategory.Category category, bool visible)
		{
			ICASModel model = Responder.Instance.CASModel;
			float horizontalOffset;
			float verticalOffset;
			float bracketsHeight;
			// Visibility is set before the switch, so an unhandled category still ends up hidden
			// even when visible is true.
			Visible = visible;
			switch (category)
			{
				case CASClothingCategory.Category.Tops:
					// Age is compared with ==, so any value other than exactly Toddler, Child or
					// Teen falls through to the adult tuning.
					if (model.Age == CASAgeGenderFlags.Toddler)
					{
						bracketsHeight = kToddlerTopBracketsHeight;
						verticalOffset = kToddlerTopVerticalOffset;
						horizontalOffset = kToddlerTopHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Child)
					{
						// Child tops: height 0.72 × 1.2 = 0.864, vertical offset 0.72 × 0.5 =
						// 0.36, horizontal offset 0.72 × 0.75 = 0.54.
						bracketsHeight = kChildAdultHeightRatio * kAdultTopBracketsHeight;
						verticalOffset = kChildAdultHeightRatio * kAdultTopVerticalOffset;
						horizontalOffset = kChildAdultHeightRatio * kAdultTopHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Teen)
					{
						bracketsHeight = kTeenAdultHeightRatio * kAdultTopBracketsHeight;
						verticalOffset = kTeenAdultHeightRatio * kAdultTopVerticalOffset;
						horizontalOffset = kTeenAdultHeightRatio * kAdultTopHorizontalOffset;
					}
					else
					{
						bracketsHeight = kAdultTopBracketsHeight;
						verticalOffset = kAdultTopVerticalOffset;
						horizontalOffset = kAdultTopHorizontalOffset;
					}
					break;
				case CASClothingCategory.Category.Outfits:
					if (model.Age == CASAgeGenderFlags.Toddler)
					{
						bracketsHeight = kToddlerBodyBracketsHeight;
						verticalOffset = kToddlerBodyVerticalOffset;
						horizontalOffset = kToddlerBodyHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Child)
					{
						bracketsHeight = kChildAdultHeightRatio * kAdultBodyBracketsHeight;
						verticalOffset = kChildAdultHeightRatio * kAdultBodyVerticalOffset;
						horizontalOffset = kChildAdultHeightRatio * kAdultBodyHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Teen)
					{
						bracketsHeight = kTeenAdultHeightRatio * kAdultBodyBracketsHeight;
						verticalOffset = kTeenAdultHeightRatio * kAdultBodyVerticalOffset;
						horizontalOffset = kTeenAdultHeightRatio * kAdultBodyHorizontalOffset;
					}
					else
					{
						bracketsHeight = kAdultBodyBracketsHeight;
						verticalOffset = kAdultBodyVerticalOffset;
						horizontalOffset = kAdultBodyHorizontalOffset;
					}
					break;
				case CASClothingCategory.Category.Bottoms:
					if (model.Age == CASAgeGenderFlags.Toddler)
					{
						bracketsHeight = kToddlerBottomBracketsHeight;
						verticalOffset = kToddlerBottomVerticalOffset;
						horizontalOffset = kToddlerBottomHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Child)
					{
						bracketsHeight = kChildAdultHeightRatio * kAdultBottomBracketsHeight;
						verticalOffset = kChildAdultHeightRatio * kAdultBottomVerticalOffset;
						horizontalOffset = kChildAdultHeightRatio * kAdultBottomHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Teen)
					{
						bracketsHeight = kTeenAdultHeightRatio * kAdultBottomBracketsHeight;
						verticalOffset = kTeenAdultHeightRatio * kAdultBottomVerticalOffset;
						horizontalOffset = kTeenAdultHeightRatio * kAdultBottomHorizontalOffset;
					}
					else
					{
						bracketsHeight = kAdultBottomBracketsHeight;
						verticalOffset = kAdultBottomVerticalOffset;
						horizontalOffset = kAdultBottomHorizontalOffset;
					}
					break;
				case CASClothingCategory.Category.Shoes:
					if (model.Age == CASAgeGenderFlags.Toddler)
					{
						bracketsHeight = kToddlerShoesBracketsHeight;
						verticalOffset = kToddlerShoesVerticalOffset;
						horizontalOffset = kToddlerShoesHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Child)
					{
						bracketsHeight = kChildAdultHeightRatio * kAdultShoesBracketsHeight;
						verticalOffset = kChildAdultHeightRatio * kAdultShoesVerticalOffset;
						horizontalOffset = kChildAdultHeightRatio * kAdultShoesHorizontalOffset;
					}
					else if (model.Age == CASAgeGenderFlags.Teen)
					{
						bracketsHeight = kTeenAdultHeightRatio * kAdultShoesBracketsHeight;
						verticalOffset = kTeenAdultHeightRatio * kAdultShoesVerticalOffset;
						horizontalOffset = kTeenAdultHeightRatio * kAdultShoesHorizontalOffset;
					}
					else
					{
						bracketsHeight = kAdultShoesBracketsHeight;
						verticalOffset = kAdultShoesVerticalOffset;
						horizontalOffset = kAdultShoesHorizontalOffset;
					}
					break;
				default:
					// The early return skips the attach calls, so the hidden brackets keep
					// whatever positions they had before.
					Visible = false;
					return;
			}
			// The four corners are the box centre (0, height) plus or minus half of each offset.
			// For adult tops, x = ±0.375, the top corners sit at 1.2 + 0.25 = 1.45 and the bottom
			// corners at 0.95.
			model.AttachWindowToSimRelativePosition(mTopLeftBracketWindow, -horizontalOffset / 2f, bracketsHeight + verticalOffset / 2f);
			model.AttachWindowToSimRelativePosition(mTopRightBracketWindow, horizontalOffset / 2f, bracketsHeight + verticalOffset / 2f);
			model.AttachWindowToSimRelativePosition(mBottomLeftBracketWindow, -horizontalOffset / 2f, bracketsHeight - verticalOffset / 2f);
			model.AttachWindowToSimRelativePosition(mBottomRightBracketWindow, horizontalOffset / 2f, bracketsHeight - verticalOffset / 2f);
		}
	}
}
