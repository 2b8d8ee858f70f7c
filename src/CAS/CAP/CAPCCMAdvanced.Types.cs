/*
 * Declares the nested types, control and cursor IDs, tuning values and static state for the
 * partial CAPCCMAdvanced window. ComparableCASPart wraps a CASPart so lists of parts can be sorted
 * by layer and then by key, and it marks empty slots by comparing against a sentinel part.
 * FurBlendInfo keeps a 0-to-1 blend value in step with a slider it finds under its window.
 * eCASWindowID gives second names to some ControlIDs values. The static fields belong to the
 * class, not to an instance, so their values last across instances.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
	namespace CAS
	{
		namespace CAP
		{
			public partial class CAPCCMAdvanced : Window, ICASUINode
			{
				/// <summary>
				/// Sort key for CAS parts: CompareTo orders by layer and then by key, and Blank
				/// marks a slot that holds no real part.
				/// </summary>
				public class ComparableCASPart : IComparable
				{
					public CASPart CASPart;

					/// <summary>
					/// Set through Blank; it is an explicit blank flag that counts even when
					/// CASPart holds a real key.
					/// </summary>
					private bool mBlank;

					public bool Blank
					{
						get
						{
							// Blank is true when the flag is set or when the key matches the
							// sentinel's. A part built with the parameterless constructor reports
							// blank even after Blank is set to false, unless the public CASPart
							// field is replaced.
							return mBlank || CASPart.Key == CAPCCMAdvanced.kInvalidCASPart.Key;
						}
						set
						{
							mBlank = value;
						}
					}

					public ComparableCASPart(CASPart part)
					{
						CASPart = part;
					}

					public ComparableCASPart()
					{
						// Uses the sentinel, so the slot reports Blank without touching mBlank.
						CASPart = CAPCCMAdvanced.kInvalidCASPart;
					}

					/// <summary>
					/// Returns 1 when this part's layer is lower, so sorting puts higher layers
					/// first. Parts on equal layers are ordered by key, the higher group first, so
					/// only parts with the same key compare as equal. obj must be a ComparableCASPart; anything else
					/// yields null and the key access throws.
					/// </summary>
					public int CompareTo(object obj)
					{
						ComparableCASPart comparableCASPart = obj as ComparableCASPart;
						// Equal keys return 0 before GetCASPartLayer is called, so the same part
						// always compares as equal to itself.
						if (CASPart.Key == comparableCASPart.CASPart.Key)
						{
							return 0;
						}
						if (CAPCCMAdvanced.GetCASPartLayer(CASPart) == CAPCCMAdvanced.GetCASPartLayer(comparableCASPart.CASPart))
						{
							// The arguments are reversed (the other part compared to this one),
							// which gives descending order. With this GroupId 2 and the other 5,
							// 5.CompareTo(2) is 1, so this part sorts after the other.
							int order = comparableCASPart.CASPart.Key.GroupId.CompareTo(CASPart.Key.GroupId);
							if (order == 0)
							{
								// InstanceId and then TypeId break ties in the same descending
								// way.
								order = comparableCASPart.CASPart.Key.InstanceId.CompareTo(CASPart.Key.InstanceId);
							}
							if (order == 0)
							{
								order = comparableCASPart.CASPart.Key.TypeId.CompareTo(CASPart.Key.TypeId);
							}
							return order;
						}
						// Example: this part on layer 1 and the other on layer 3 returns 1, which
						// places this part after the one on the higher layer.
						if (CAPCCMAdvanced.GetCASPartLayer(CASPart) < CAPCCMAdvanced.GetCASPartLayer(comparableCASPart.CASPart))
						{
							return 1;
						}
						return -1;
					}
				}

				/// <summary>
				/// IDs of child windows within the panels. LayerDragWindowScrollUp and
				/// PeltRegionBellyButton share 100663296, so a control with that ID matches both
				/// names.
				/// </summary>
				private enum ControlIDs : uint
				{
					ItemThumbnailWindow = 32u,
					ItemCustom = 35u,
					ItemWardrobe = 41u,
					ItemThumbnailColor1 = 48u,
					ItemThumbnailColor2 = 49u,
					ItemThumbnailColor3 = 50u,
					ItemThumbnailColor4 = 51u,
					ItemUnknownWindow = 36u,
					LayerThumbnailWindow = 256u,
					LayerColorButton = 257u,
					LayerNameButton = 258u,
					LayerLinkButton = 259u,
					LayerThumbnailButton = 260u,
					FurBlendThumb = 512u,
					FurBlendSlider = 513u,
					BinPanelWindow = 199204864u,
					CoatSaveButton = 199204865u,
					CoatShareButton = 199204866u,
					CoatDeleteButton = 199204867u,
					SortButton = 199204868u,
					BinGrid = 199204869u,
					DisabledBinInputBlocker = 199204870u,
					CoatSaveButtonOnLayers = 199204871u,
					MarkingsButton = 199204880u,
					RegionsButton = 199204881u,
					CoatsButton = 199204882u,
					BlendsButton = 199204883u,
					LayersButton = 199204884u,
					MarkingsButton2 = 199204885u,
					RegionsButton2 = 199204886u,
					RegionsButton3 = 199204887u,
					RegionsButton4 = 199204888u,
					CatLayersButtons = 199204889u,
					HorseLayersButtons = 199204890u,
					DogLayersButtons = 199204891u,
					BinHideButton = 199204896u,
					LayerPanelWindow = 199205120u,
					LayerGrid = 199205121u,
					LayerCopy = 199205122u,
					LayerErase = 199205123u,
					ColorPanel = 199205124u,
					ColorsGrid = 199205125u,
					ColorPickerButton = 199205126u,
					TrashColorButton = 199205127u,
					OpacitySlider = 199205128u,
					RotationSlider = 199205129u,
					LayerGridHolder = 199205130u,
					LayerNameInputCatcher = 199205131u,
					LayerNameInputTextEdit = 199205132u,
					CurlSizeSlider = 199205133u,
					NumCurlsSlider = 199205134u,
					LayerAdd = 199205135u,
					LayerHideButton = 199205136u,
					BaseLayerSliders = 199205137u,
					LayersSubPanel = 199205138u,
					BlendsSubPanel = 199205139u,
					TotalBlendSlider = 199205140u,
					BlendGrid = 199205141u,
					CoatsSubPanel = 199205142u,
					CoatGrid = 199205143u,
					FurMapSlider = 199205144u,
					LayerDragWindowHolder = 199205152u,
					ColorPartDragWindowHolder = 199205153u,
					LayerDragWindowScrollUp = 100663296u,
					LayerDragWindowScrollDown = 100663297u,
					LayerDragWindowInsert1 = 199205155u,
					LayerDragWindowInsert2 = 199205156u,
					LayerDragWindowInsert3 = 199205157u,
					LayerDragWindowInsert4 = 199205158u,
					LayerDragWindowInserter = 199205162u,
					MapPanelWindow = 199205376u,
					MapRegions = 199205377u,
					DogRegions = 199205378u,
					HorseRegions = 199205379u,
					CatRegions = 199205380u,
					MapHideButton = 199205392u,
					MapLeftButton = 199205393u,
					MapRightButton = 199205394u,
					MapLeftButton2 = 199205395u,
					MapRightButton2 = 199205396u,
					MapLeftButton3 = 199205397u,
					MapRightButton3 = 199205398u,
					MapRegionText = 199205399u,
					MapMarkingLocation = 199205408u,
					MapMarkingPeltLimits = 199205409u,
					MapMarkingPeltSquare = 199205410u,
					MapMarkingTopEdge = 199205411u,
					MapMarkingLeftEdge = 199205412u,
					MapMarkingBottomEdge = 199205413u,
					MapMarkingRightEdge = 199205414u,
					MapMarkingTLCorner = 199205415u,
					MapMarkingBLCorner = 199205416u,
					MapMarkingTRCorner = 199205417u,
					MapMarkingBRCorner = 199205418u,
					MapMarkingDogRug = 199205419u,
					MapMarkingCatRug = 199205420u,
					MapMarkingHorseRug = 199205421u,
					MapMarkingRotateTL = 199205422u,
					MapMarkingRotateTR = 199205423u,
					MapMarkingRotateBL = 199205424u,
					MapMarkingRotateBR = 199205425u,
					ColorPickerPositionWidget = 199205632u,
					/// <summary>
					/// The pelt region button IDs rise by 33554432 from each one to the next, so
					/// the full-body button is ten steps above zero.
					/// </summary>
					PeltRegionHeadButton = 33554432u,
					PeltRegionChestButton = 67108864u,
					PeltRegionBellyButton = 100663296u,
					PeltRegionBackButton = 134217728u,
					PeltRegionTailButton = 167772160u,
					PeltRegionLeftFrontLegButton = 201326592u,
					PeltRegionRightFrontLegButton = 234881024u,
					PeltRegionLeftBackLegButton = 268435456u,
					PeltRegionRightBackLegButton = 301989888u,
					PeltRegionFullBodyButton = 335544320u
				}

				// The names the blends and coats panels use for windows of ControlIDs.
				private enum eCASWindowID : uint
				{
					BlendsGrid = (uint)ControlIDs.BlendGrid,
					AdvancedBlendLengthSlider = (uint)ControlIDs.TotalBlendSlider,
					FurBlendImage = (uint)ControlIDs.FurBlendThumb,
					FurBlendSlider = (uint)ControlIDs.FurBlendSlider,
					SaveCoatOverwriteButton = (uint)ControlIDs.CoatSaveButton,
					SaveCoatNewButton = (uint)ControlIDs.CoatSaveButtonOnLayers,
					DeleteCoatButton = (uint)ControlIDs.CoatDeleteButton,
					ShareCoatButton = (uint)ControlIDs.CoatShareButton,
					CoatGrid = (uint)ControlIDs.CoatGrid,
					/// <summary>
					/// CoatImage and CustomContentHoverWindow both map to ItemThumbnailWindow (32),
					/// so they name the same child window.
					/// </summary>
					CoatImage = (uint)ControlIDs.ItemThumbnailWindow,
					CoatCustomContentIcon = (uint)ControlIDs.ItemCustom,
					CustomContentHoverWindow = (uint)ControlIDs.ItemThumbnailWindow,
					CustomContentDefaultWindow = (uint)ControlIDs.ItemUnknownWindow
				}

				/// <summary>
				/// The current pelt region starts as the full body. Because it is public and
				/// static, every instance reads and writes the same value.
				/// </summary>
				public static eCASPeltLayerRegionFlags sRegion = eCASPeltLayerRegionFlags.kRegionFullBody;

				private static bool sIsMarking = false;

				private static bool sBlendsToBeSelected = false;

				/// <summary>
				/// Sentinel part used by ComparableCASPart. Blank detection compares only its key.
				/// </summary>
				private static readonly CASPart kInvalidCASPart = default(CASPart);

				/// <summary>
				/// Tunable marks these values for the game's tuning system, and the numbers written
				/// here are the defaults.
				/// </summary>
				[Tunable]
				[TunableComment("The min size of a marking (in pixels")]
				private static float kMinMarkingSize = 5f;

				[Tunable]
				[TunableComment("The size of the skirt outside of the map for the markings (in pixels")]
				private static float kMarkingSkirtSize = 20f;

				/// <summary>
				/// The curl bounds pair up as minimum and maximum: 0 to 3 curls, and a curl size of
				/// 0 to 1.5.
				/// </summary>
				[Tunable]
				[TunableComment("Minimum Number of curls")]
				private static float kMinCurls = 0f;

				[Tunable]
				[TunableComment("Maximum Number of curls")]
				private static float kMaxCurls = 3f;

				[Tunable]
				[TunableComment("Minimum Size of curls")]
				private static float kMinCurlSize = 0f;

				[Tunable]
				[TunableComment("Maximum Size of curls")]
				private static float kMaxCurlSize = 1.5f;

				[Tunable]
				[TunableComment("Minimum length of hair")]
				private static float kMinHairLength = 0f;

				[Tunable]
				[TunableComment("Maximum length of hair")]
				public static float kMaxHairLength = 1.5f;

				[Tunable]
				[TunableComment("Initial marking scale for both X and Y")]
				public static float kInitialMarkingScale = 0.25f;

				[Tunable]
				[TunableComment("Max number of layers (includes base layer, does NOT include elder layer)")]
				public static int kMaxLayers = 51;

				/// <summary>
				/// kMaxHairLength allows 1.5 but this limit is 1, so a length of 1.3 is cut back to
				/// 1.
				/// </summary>
				[Tunable]
				[TunableComment("Maximum applied length of hair (will reduce hair to this length when any fur length/slider is touched, in case enters mode with hair > than this length")]
				public static float kMaxHairApplyLength = 1f;

				private static Layout sLayout = null;

				/// <summary>
				/// Static handle to a single window instance; it is null until something assigns
				/// it.
				/// </summary>
				internal static CAPCCMAdvanced gSingleton = null;

				/// <summary>
				/// Cursor IDs for dragging layers, colors and parts, each with a drag form and a
				/// no-drag form.
				/// </summary>
				private enum CursorId : uint
				{
					LayerDrag = 199455360u,
					LayerNoDrag = 199455361u,
					ColorDrag = 199455362u,
					ColorNoDrag = 199455363u,
					PartDrag = 199455364u,
					PartNoDrag = 199455365u
				}

				private enum CursorDirs : uint
				{
					WE,
					NWSE,
					NS,
					NESW
				}

				/// <summary>
				/// Pairs a blend amount in the 0-to-1 range with the window that holds its slider.
				/// UpdateValue and UpdateSlider copy the value between the two in opposite
				/// directions.
				/// </summary>
				private class FurBlendInfo
				{
					public float Value;

					private WindowBase mWindow;

					private Slider mSlider;

					public WindowBase Window
					{
						get
						{
							return mWindow;
						}
						set
						{
							mWindow = value;
							if (mWindow != null)
							{
								// Searches the whole subtree under the window for ID 513, the
								// FurBlendSlider ID. If no Slider is found, mSlider is null and
								// both update methods do nothing.
								mSlider = (mWindow.GetChildByID(513u, true) as Slider);
							}
						}
					}

					public FurBlendInfo(float value, WindowBase window)
					{
						Value = value;
						// Assigns through the property so the slider is looked up during
						// construction.
						Window = window;
					}

					public void UpdateValue()
					{
						if (mSlider != null)
						{
							// The float casts stop the division from truncating: slider 50 of 100
							// gives 0.5. A MaxValue of 0 gives a non-finite float rather than an
							// exception.
							Value = (float)mSlider.Value / (float)mSlider.MaxValue;
						}
					}

					public void UpdateSlider()
					{
						if (mSlider != null)
						{
							// The int cast truncates toward zero: Value 0.337 with MaxValue 100
							// sets the slider to 33. A round trip through UpdateValue then gives
							// 0.33, so precision can be lost.
							mSlider.Value = (int)(Value * (float)mSlider.MaxValue);
						}
					}
				}
			}
		}
	}
}
