using System;
using System.Xml;
using System.Collections.Generic;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class LoadingScreenController : Window
	{
		private const float MAX_VALUE = 500f;
		
		private const float kSecondsTillUnload = 0.5f;

		private const int TICKSBEFORERELEASE = 5;

		private const string kTwinBrookLoadImage = "world_loading_twinbrook";
		private const string kBridgePortLoadImage = "world_loading_bridgeport";
		private const string kEP6WorldName = "Starlight Shores";
		private const string kEP6LoadImage = "world_loading_EP6World";
		private const string kEP7WorldName = "Moonlight Falls";
		private const string kEP7LoadImage = "world_loading_EP7World";
		private const string kChinaLoadImage = "world_loading_beijing";
		private const string kFranceLoadImage = "world_loading_paris";
		private const string kEgyptLoadImage = "world_loading_cairo";
		private const string kAppaloosaPlainsImage = "ep5_world_loading_screen";
		private const string kUniversityWorldName = "Sims University";
		private const string kUniversityLoadImage = "world_loading_university";
		private const string kEP10WorldName = "IslaParadiso";
		private const string kEP10LoadImage = "ep10_world_loading_screen";
		private const string kFutureWorldName = "Oasis Landing";
		private const string kFutureLoadImage = "world_loading_future";
		private const string kChinaWorldName = "China";
		private const string kFranceWorldName = "France";
		private const string kEgyptWorldName = "Egypt";
		private const string kTwinBrookWorldName = "Twinbrook";
		private const string kBridgePortWorldName = "Bridgeport";
		private const string kAppaloosaPlainsName = "AppaloosaPlains";

		public const string kWorldFileNameSunsetValley = "Sunset Valley.world";
		public const string kWorldFileNameRiverview = "Riverview.world";
		public const string kWorldFileNameTwinbrook = "Twinbrook.world";
		public const string kWorldFileNameBridgeport = "Bridgeport.world";
		public const string kWorldFileNameAppaloosaPlains = "AppaloosaPlains.world";
		public const string kWorldFileNameStarlightShores = "Starlight Shores.world";
		public const string kWorldFileNameMoonlightFalls = "Moonlight Falls.world";
		public const string kWorldFileNameEP10 = "IslaParadiso.world";

		public static List<InteractiveLoadingData> sInteractiveLoadScreens;

		private static Layout sLayout = null;
		private static int sChosenLoadScreen = -1;
		private static int sTotalPointsEarned = 0;
		private static bool sForcedLoadScreen = false;
		// This is the value to be displayed on the load bar.  Needs to be global so we can set it before loading the load screen asynchronous thread.
		private static float sLoadValue = 0;			// the object's loading value
		private static bool sbRequestShutdownSet = false;// load screen waits for this to be set to true before it closes down
		private static float sIncValue = MAX_VALUE*0.0015f; // amount that the load value gets incremented each time
		private static float sPercentTillSlowdown =  0.5f;	// the percentage of the load bar we want to increment, before go really slow
		private static bool sFirstTimeTravelingToFuture = false;	// Set to true if the player has not already been to the future yet

		private static LoadingScreenController sInstance = null;

		private static bool sbLoadingSaveGame = false;
		private static string sOverrideGameTipsFilename = string.Empty;
		private static SaveGameMetadata sSaveGameMetadata = null;
		private static WorldFileMetadata sWorldFileMetadata = null;
		private static List<string> sGameTips = null;
		private static WorldName sWorldName = WorldName.Undefined;
		private static bool sbTravellingHome = false;
		private static string sTravelWorldName = string.Empty;
		private static bool mDebugLoadScreen = false;
		private static bool mDebugPanesActive = false;

		[Tunable, TunableComment("Number of seconds between game tips")]
		private static int kSecondsBetweenGameTips = 10;

		[Tunable, TunableComment("Number of seconds that the animated cursor is visible, after a correct answer is clicked")]
		private static float kSecondsToShowReward = 1f;

		[Tunable, TunableComment("The player has this many seconds to find each object before it gets disabled and another gets chosen")]
		private static float kSecondsToFindObject = 10f;

		[Tunable, TunableComment("Number of seconds before a new screen appears, after clicking the last object on a screen")]
		private static float kSecondsToWaitBeforeSwitch = 2f;

		private float mPercentTillStop = 0.98f;			// the percentage at which the load bar should stop at, e.g. 98% and sits there so player thinks thinks that it's still loading
		private int mTicksBeforeRelease = TICKSBEFORERELEASE;	// if sbRequestShutdownSet is set, we still want to leave the screen up for a few more ticks
		private uint mTriggerHandle = 0xFFFFFFFF;
		private Random mRandomGenerator = new Random();

		private List<string> mUnseenTips;
		private FillBarController mLoadBar;
		private Text mTipText;
		private Text mFindText;
		private Text mPointsText;
		private WindowBase mButtonHolder;
		private Window mFlashEffect;
		private StopWatch mTipStopwatch;
		private StopWatch mRewardStopwatch;
		private StopWatch mFindTimeout;
		private StopWatch mSwitchScreenStopwatch;
		private List<int> mRandomOrder;
		private int mCurrentFindableIndex;

		private delegate void SwapLoadScreen ();
		private static SwapLoadScreen mSwapCallback = null;

		#region UIControls
		// NOTE: these must all match the numbers in the loading screen layout file
		enum ControlIDs : uint
		{
			FillBar					= 0x06EB5200,
			TipText					= 0x06EB5201,

			// Save Game stuff
			SaveGameLotImageWin			= 0x06EB5210,
			SaveGameHouseholdNameText	= 0x06EB5211,
			SaveGameHouseholdImageWin	= 0x06EB5212,

			// New Game stuff
			NewGameNeighborhoodTitle	= 0x06EB5220,

			kIDLocalizedLogo			= 0x06EB40FF,

			FindTextId					= 0x0FDAE9B0,
			PointsTextId				= 0x0FDAE9F0,
			ButtonHolderId				= 0x0FDAEA40,

			FlashyRewardID				= 0x10136A80,
			TitleTextID					= 0x10136EE0
		};

		public enum UITrigger : uint
		{
			DebugToggle                  = 0x042B0005,
			DebugNextScreen              = 0x042B0001,
			DebugNextFindable            = 0x042B0006
		};

		private enum CursorIDs : uint
		{
			None						= 0x0000,
			LoadingIcon					= 0x1003,
			Reward						= 0x100D
		};
		#endregion

		public static void LoadSaveGameLoadingScreen(SaveGameMetadata metadata)
		{
			// Each Load*LoadingScreen entry point does nothing while a layout is loaded, so a
			// second request cannot replace the running screen or its statics.
			if (!LoadingScreenController.IsLayoutLoaded())
			{
				sSaveGameMetadata = metadata;
				sbLoadingSaveGame = true;
				sTravelWorldName = string.Empty;
				sbTravellingHome = false;
				sWorldName = WorldName.Undefined;
				sFirstTimeTravelingToFuture = false;

				LoadingScreenController.ResetStatics();

				if (!CreateInteractiveLoadingScreenIfEnabled())
				{
					ResourceKey key = ResourceKey.CreateUILayoutKey("GameLoadingScreen", 0);
					sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Tooltips);
				}
			}
		}

		public static void LoadNewGameLoadingScreen(WorldFileMetadata metadata)
		{
			if (!LoadingScreenController.IsLayoutLoaded())
			{
				sWorldFileMetadata = metadata;
				sbLoadingSaveGame = false;
				sTravelWorldName = string.Empty;
				sbTravellingHome = false;
				sWorldName = WorldName.Undefined;
				sFirstTimeTravelingToFuture = false;

				LoadingScreenController.ResetStatics();

				if (!CreateInteractiveLoadingScreenIfEnabled())
				{
					ResourceKey key = ResourceKey.CreateUILayoutKey("NewGameLoadingScreen", 0);
					sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Tooltips);
				}
			}
		}

		public static void LoadTravellingLoadingScreen(string travelWorldName, WorldName worldName, bool travellingHome, bool isFirstTimeTravelingToFuture)
		{
			if (!LoadingScreenController.IsLayoutLoaded())
			{
				sTravelWorldName = travelWorldName;
				sbLoadingSaveGame = false;
				sWorldName = worldName;
				sbTravellingHome = travellingHome;

				LoadingScreenController.ResetStatics();

				// Set after ResetStatics, which does not touch this flag. It is kept for this trip
				// and read by CreateInteractiveLoadingScreenIfEnabled below.
				sFirstTimeTravelingToFuture = isFirstTimeTravelingToFuture;

                // Expansion worlds get their own tips file, named from the prefix plus the enum
                // name. University and the future world get it only when travelling there, not
                // when travelling home.
                if ((worldName ==  WorldName.ChinaExpansion_0x08450004) ||
                    (worldName ==  WorldName.EgyptExpansion_0x08450008) ||
                    (worldName == WorldName.FranceExpansion_0x0845000C))
                {
                    sOverrideGameTipsFilename = "GameTipsEP1" + worldName;
                }
                else if (worldName == WorldName.University_Corsino_0x0DF96F2C && !travellingHome)
                {
                    sOverrideGameTipsFilename = "GameTipsEP9" + worldName;
                }
                else if (worldName == WorldName.DesertLuxe_SimState01_0x0F46882A && !travellingHome)
                {
                    sOverrideGameTipsFilename = "GameTipsEP11" + worldName;
                }
                else
                {
                    sOverrideGameTipsFilename = String.Empty;
                }

				// Play loading sound
				if (sbTravellingHome)
				{
					Responder.Instance.HudModel.PlayLoadLoopAudio(WorldName.Undefined);
				}
				else
				{
					Responder.Instance.HudModel.PlayLoadLoopAudio(worldName);
				}

				// Don't mess with the current tip if we're going to interactive load screen
				// This is done to avoid flicker between the startup screen and the game load screen
				if (!CreateInteractiveLoadingScreenIfEnabled() && sLayout == null)
				{
					ResourceKey key = ResourceKey.CreateUILayoutKey("TravelLoadingScreen", 0);
					sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Tooltips);
				}
			}
		}

		public static void Unload()
		{
			// force unloading
			sbRequestShutdownSet = true;
		}

		// Checks if the loading screen is done loading and not requesting the loading screen to be shut down.
		public static bool IsActiveAndNotShuttingDown()
		{
			return (sInstance != null) && (sLayout != null) && (sbRequestShutdownSet == false);
		}

		// Checks if the loading screen is currently loaded.
		public static bool IsLayoutLoaded()
		{
			return (sLayout != null);
		}

		public static void UnloadNow()
		{
			if (sLayout != null)
			{
				// Dipose of the currently playing Loop Sound.
				if ((!String.IsNullOrEmpty(sTravelWorldName) && !GameUtils.IsUniversityWorld()) || sbTravellingHome )
				{
					Responder.Instance.HudModel.StopLoadLoopAudio();
				}
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
			// Runs even when no layout was loaded, so the HUD model is always told the screen is
			// gone.
			Responder.Instance.HudModel.LoadingScreenDisposed();
		}

		public static void ShowNextLoadScreen()
		{
			// If shutdown has been requested, no new screen is loaded and the current one is left
			// for the release countdown. Debug panes override this so screens can still be cycled.
			if (sbRequestShutdownSet == false || mDebugPanesActive)
			{
				//remove the old load screen
				UnloadNow();
				//and put up a new one
				CreateInteractiveLoadingScreenIfEnabled();
			}
			mSwapCallback = null;
		}

		/// <summary>
		/// Bar progress and easing start values are reset for each new load. Points earned, the
		/// chosen screen index and the first-future flag are not reset here.
		/// </summary>
		private static void ResetStatics()
		{
			sLoadValue = 0;
			sbRequestShutdownSet = false;
			sIncValue = MAX_VALUE*0.0015f;
			sPercentTillSlowdown = 0.5f;
		}

		private static bool CreateInteractiveLoadingScreenIfEnabled()
		{
			uint loadEnabled;
			DeviceConfig.GetOption("EnableInteractiveLoading", out loadEnabled);

			// Debug mode needs both interactive loading enabled and the DebugLoadScreen
			// command-line switch.
			mDebugLoadScreen = (loadEnabled != 0) && (CommandLine.FindSwitch("DebugLoadScreen") != null);
			mDebugPanesActive = mDebugLoadScreen;

			if (loadEnabled != 0 && sInteractiveLoadScreens != null)
			{
				// A screen chosen with SetNextLoadingScreen is used once as given. The flag is
				// then cleared so the following load goes back to random selection.
				if (sForcedLoadScreen == true)
				{
					sForcedLoadScreen = false;
				}
				else
				{
					int lastLoadScreen = sChosenLoadScreen;
					Random randGen = new Random();

					// See if we've already shown this screen;
					// If so, move onto the next one.
					// If there are any available screens not displayed yet, take one of those.

					// The first trip to the future always shows a future screen
					while((sChosenLoadScreen == lastLoadScreen && (sInteractiveLoadScreens.Count > 1 || sChosenLoadScreen < 0)) ||
						  (sFirstTimeTravelingToFuture && sInteractiveLoadScreens[sChosenLoadScreen].mProductVersion != ProductVersion.EP11))
					{
						int newLoadScreen = randGen.Next();

						if (mDebugLoadScreen)
						{
							// In debug mode screens are shown in list order, not at random,
							// wrapping through the modulo below.
							newLoadScreen = lastLoadScreen + 1;
						}

						sChosenLoadScreen = newLoadScreen % sInteractiveLoadScreens.Count;
					}
				}

				ResourceKey key = ResourceKey.CreateUILayoutKey(sInteractiveLoadScreens[sChosenLoadScreen].mLayoutName, 0);
				if (key == ResourceKey.kInvalidResourceKey)
				{
					// A value of -1 marks "no interactive screen". Init checks for it to build the
					// plain loading screen with tips and a world picture.
					sChosenLoadScreen = -1;
					return false;
				}

				sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Tooltips);
				return true;
			}
			else
			{
				sChosenLoadScreen = -1;
				return false;
			}
		}

		// Used to override the random selection with a specified load screen
		public static bool SetNextLoadingScreen(string layoutName)
		{
			if (sInteractiveLoadScreens != null)
			{
				for (int i = 0; i < sInteractiveLoadScreens.Count; i++)
				{
					if (sInteractiveLoadScreens[i].mLayoutName.Equals(layoutName))
					{
						sChosenLoadScreen = i;
						sForcedLoadScreen = true;
						return true;
					}
				}
			}
			return false;
		}

		public static int GetPointsEarnedDuringLastLoad()
		{
			return sTotalPointsEarned;
		}

		public static void ClearPointsEarned()
		{
			sTotalPointsEarned = 0;
		}

		public static LoadingScreenController Instance
		{
			get
			{
				return sInstance;   
			}
		}

		public LoadingScreenController(uint winHandle)
			: base(winHandle)
		{}

		public override void Init()
		{
			this.mTriggerHandle = this.AddModalTriggerHook("OKCancelDialog", TriggerActivationMode.kPermanent, 101);
			sGameTips = null;

			// An override tips file replaces the default tips completely. Otherwise the base tips
			// are loaded plus one file per installed product, named "GameTips" plus the enum name.
			if(sOverrideGameTipsFilename != String.Empty)
			{
				LoadGameTips(sOverrideGameTipsFilename);
			}
			else
			{
				// Parse game tips from the default file
				LoadGameTips("GameTips");

				// If the correct EP is installed, we want to load its gametips as well
				foreach(uint pVersion in Enum.GetValues(typeof(ProductVersion)))
				{
					if(GameUtils.IsInstalled((ProductVersion)pVersion))
					{
						// Convert the bit into its string name, and prepend the "Tips" prefix
						string pVersionString = Enum.GetName(typeof(ProductVersion), pVersion);
						string xmlFilename = "GameTips" + pVersionString;

						LoadGameTips(xmlFilename);
					}
				}
			}

			sInstance = this;

			mLoadBar = GetChildByID((uint)ControlIDs.FillBar, true) as FillBarController;
			if (mLoadBar != null)
			{
				this.mLoadBar.Initialize(0, MAX_VALUE, sLoadValue);
			}

			mTipText = GetChildByID((uint)ControlIDs.TipText, true) as Text;

			this.Tick += new UIEventHandler<UIEventArgs>(this.OnTick);

			// -1 means the plain loading screen: tips, a world picture and the loading cursor. Any
			// other value sets up the find-the-object mini-game for that screen instead.
			if (sChosenLoadScreen == -1)
			{
				string imageName = string.Empty;
				ProductVersion prodVersion = ProductVersion.BaseGame;

				// Check to see if it is a save game load.
				if (sbLoadingSaveGame && sSaveGameMetadata != null)
				{
					Window thumbWnd = GetChildByID((uint)ControlIDs.SaveGameLotImageWin, true) as Window;
					((Sims3.UI.ImageDrawable)thumbWnd.Drawable).Image = sSaveGameMetadata.mLotThumbnail;
					thumbWnd.Invalidate();

					thumbWnd = GetChildByID((uint)ControlIDs.SaveGameHouseholdImageWin, true) as Window;
					((Sims3.UI.ImageDrawable)thumbWnd.Drawable).Image = sSaveGameMetadata.mHouseholdThumbnail;
					thumbWnd.Invalidate();

					Text householdTitle = GetChildByID((uint)ControlIDs.SaveGameHouseholdNameText, true) as Text;
					householdTitle.Caption = sSaveGameMetadata.mHouseholdName;

					// Save games are matched on world names, new games below on .world file names,
					// and trips home on lower-cased world-name strings. Worlds with no match get
					// no picture. Worlds without a product version set load their picture from the
					// base game group.
					switch(sSaveGameMetadata.mWorldFile)
					{
                        case kChinaWorldName:
							imageName = kChinaLoadImage;
							break;

                        case kEgyptWorldName:
							imageName = kEgyptLoadImage;
							break;

                        case kFranceWorldName:
							imageName = kFranceLoadImage;
							break;

						case kTwinBrookWorldName:
							imageName = kTwinBrookLoadImage;
							break;

						case kBridgePortWorldName:
							imageName = kBridgePortLoadImage;
							prodVersion = ProductVersion.EP3;
							break;

                        case kAppaloosaPlainsName:
							imageName = kAppaloosaPlainsImage;
							prodVersion = ProductVersion.EP5;
							break;

                        case kEP6WorldName:
							imageName = kEP6LoadImage;
							prodVersion = ProductVersion.EP6;
							break;

                        case kEP7WorldName:
							imageName = kEP7LoadImage;
							prodVersion = ProductVersion.EP7;
							break;

                        case kUniversityWorldName:
							imageName = kUniversityLoadImage;
							prodVersion = ProductVersion.EP9;
							break;
                        
                        case kEP10WorldName:
							imageName = kEP10LoadImage;
							prodVersion = ProductVersion.EP10;
                            break;

                        case kFutureWorldName:
                            imageName = kFutureLoadImage;
                            prodVersion = ProductVersion.EP11;
                            break;
					}
				}
				else if(sbTravellingHome)
				{
					Text newGameTitle = GetChildByID((uint)ControlIDs.NewGameNeighborhoodTitle, true) as Text;
					newGameTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/TravelLoadingScreen:TravelingHome");

					// Loading screen while traveling home
					string result = sTravelWorldName.ToLower();
					switch(result)
					{
						case "twinbrook_0x09b610fa":
							imageName = kTwinBrookLoadImage;
							break;

						case "bridgeport_0x09ffe3d7":
							imageName = kBridgePortLoadImage;
							prodVersion = ProductVersion.EP3;
							break;

						case "appaloosaplains_0x0c50c56d":
							imageName = kAppaloosaPlainsImage;
							prodVersion = ProductVersion.EP5;
							break;

						case "ep6world_0x09b610ff":
							imageName = kEP6LoadImage;
							prodVersion = ProductVersion.EP6;
							break;

						case "ep7world_0x09b61110":
							imageName = kEP7LoadImage;
							prodVersion = ProductVersion.EP7;
							break;

                        case "ep10_broadpass_0x0c50c382":
                            imageName = kEP10LoadImage;
                            prodVersion = ProductVersion.EP10;
                            break;
					}
				}
				else if((sWorldFileMetadata != null) || (sTravelWorldName != string.Empty))
				{
					Text newGameTitle = GetChildByID((uint)ControlIDs.NewGameNeighborhoodTitle, true) as Text;
					// A new-game neighborhood is shown only when no travel world is set. Any
					// travel destination uses the "TravelingTo" caption.
					if((sWorldName == WorldName.Undefined) && (sWorldFileMetadata != null))
					{
						// New game to a normal neighborhood
						newGameTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/LoadingScreen:WelcomeText", sWorldFileMetadata.mCaption);
					
						switch(sWorldFileMetadata.mWorldFile)
						{
							case kWorldFileNameTwinbrook:
								imageName = kTwinBrookLoadImage;
								break;

							case kWorldFileNameBridgeport:
								imageName = kBridgePortLoadImage;
								prodVersion = ProductVersion.EP3;
								break;

							case kWorldFileNameAppaloosaPlains:
								imageName = kAppaloosaPlainsImage;
								prodVersion = ProductVersion.EP5;
								break;

							case kWorldFileNameStarlightShores:
								imageName = kEP6LoadImage;
								prodVersion = ProductVersion.EP6;
								break;

							case kWorldFileNameMoonlightFalls:
								imageName = kEP7LoadImage;
								prodVersion = ProductVersion.EP7;
								break;

							case kWorldFileNameEP10:
								imageName = kEP10LoadImage;
								prodVersion = ProductVersion.EP10;
								break;
						}
					}
					else
					{
						newGameTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/TravelLoadingScreen:TravelingTo", sTravelWorldName);

						if(sWorldName == WorldName.ChinaExpansion_0x08450004)
						{
							imageName = kChinaLoadImage;
						}
						else if(sWorldName == WorldName.EgyptExpansion_0x08450008)
						{
							imageName = kEgyptLoadImage;
						}
						else if(sWorldName == WorldName.FranceExpansion_0x0845000C)
						{
							imageName = kFranceLoadImage;
						}
						else if(sWorldName == WorldName.University_Corsino_0x0DF96F2C)
						{
							imageName = kUniversityLoadImage;
							prodVersion = ProductVersion.EP9;
						}
						else if (sWorldName == WorldName.DesertLuxe_SimState01_0x0F46882A)
						{
							imageName = kFutureLoadImage;
							prodVersion = ProductVersion.EP11;
						}
					}
				}

				// An empty name means no world picture is known, and the background is left as the
				// layout has it.
				if(imageName.Length > 0)
				{
					ImageDrawable imageDrawable = Drawable as ImageDrawable;
					imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(imageName, ResourceUtils.ProductVersionToGroupId(prodVersion)));
					this.Invalidate();
				}

				mTipStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgressTicks);
				ShowRandomUnseenTip();

				UIManager.SetOverrideCursor((uint)CursorIDs.LoadingIcon);
			}
			else
			{
				UIManager.SetOverrideCursor((uint)CursorIDs.None);
				mCurrentFindableIndex = 0;

				// Reset the random map
				mRandomOrder = new List<int>(sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count);

				for(int i = 0; i < sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count; i++)
				{
					// Populate the unshuffled, default order
					mRandomOrder.Add(i);
				}

				if(!mDebugLoadScreen)
				{
					// Shuffle the default order to create a random order of clickables
					for(int i = 0; i < mRandomOrder.Count; i++)
					{
						int randomIndex = (mRandomGenerator.Next()) % mRandomOrder.Count;
						int firstIndex = mRandomOrder[i];
						mRandomOrder[i] = mRandomOrder[randomIndex];
						mRandomOrder[randomIndex] = firstIndex;
					}
				}

				// Turn off the non-interactive title bar
				WindowBase nonInteractiveWindow = GetChildByID((uint)ControlIDs.TitleTextID, true);
				if(nonInteractiveWindow != null)
				{
					nonInteractiveWindow.Visible = false;
				}

				// Set up Find Text
				mFindText = GetChildByID((uint)ControlIDs.FindTextId, true) as Text;
				mFindText.Caption = sInteractiveLoadScreens[sChosenLoadScreen].mFindables[mRandomOrder[mCurrentFindableIndex]].mLocalizedFindText;

				// Setup Points Text
				mPointsText = GetChildByID((uint)ControlIDs.PointsTextId, true) as Text;
				// Zero points shows an empty caption, not "0 points".
				if(sTotalPointsEarned == 0)
				{
					mPointsText.Caption = "";
				}
				else
				{
					mPointsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Systems/InteractiveLoad:PointsEarned", sTotalPointsEarned);
				}

				// Setup Flashy Reward suff
				mFlashEffect = GetChildByID((uint)ControlIDs.FlashyRewardID, true) as Window;
				
				if (mFlashEffect != null)
				{
					mFlashEffect.Visible = false;
				}

				// Find Button ID and enable
				mButtonHolder = GetChildByID((uint)ControlIDs.ButtonHolderId, true);

				for (int i = 0; i < sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count; i++)
				{
					foreach(uint buttonId in sInteractiveLoadScreens[sChosenLoadScreen].mFindables[i].mButtonIds)
					{
						Button button = mButtonHolder.GetChildByID(buttonId, false) as Button;

						if(button != null)
						{
							// The handler is attached to every findable's buttons at once.
							// Enabling and disabling, not adding and removing handlers, decides
							// which buttons can score.
							button.Click += OnButtonClick;
							button.ShadeColor = (Color)Color.Preset.Transparent;

							// Only the findable currently being searched for can be clicked. All
							// other registered buttons ignore the mouse and stay disabled until
							// EnableNextFindable turns them on.
							if(i == mRandomOrder[mCurrentFindableIndex])
							{
								button.IgnoreMouse = false;
								button.Enabled = true;
							}
							else
							{
								button.IgnoreMouse = true;
								button.Enabled = false;
							}
						}
					}
				}		
			
				Window logo = GetChildByID((uint)ControlIDs.kIDLocalizedLogo, true) as Window;
				if(logo != null)
				{
					logo.SetImage(GetLocalizedLogoKey());
				}

				TriggerDown += OnTriggerDown;

				mRewardStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgressTicks);
				mFindTimeout = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgressTicks);
				mFindTimeout.Start();
			}
		}

		private ResourceKey GetLocalizedLogoKey()
		{
			string baseKey = "logo_small_";
			string suffix = StringTable.GetLocalizedLogoSuffixEP();
			
			// en_us does not exist in this context, si we need to patch it with el_gr
			if (suffix.Equals("en_us"))
			{
				suffix = "el_gr";
			}

			// Set the image to the contextual versions
			if(sInteractiveLoadScreens[sChosenLoadScreen].mProductVersion == ProductVersion.BaseGame)
			{
				baseKey += suffix;
			}
			else if((int)sInteractiveLoadScreens[sChosenLoadScreen].mProductVersion == -1)
			{
				// This is for items that have a store version.  If we get a valid id back we use that, otherwise we use base game
				baseKey += sInteractiveLoadScreens[sChosenLoadScreen].mProductVersion.ToString().ToLower() + "_" + sInteractiveLoadScreens[sChosenLoadScreen].mStoreWorldName + "_" + suffix;
				ResourceKey lookup = ResourceKey.CreatePNGKey(baseKey, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
				UIImage test = UIManager.LoadUIImage(lookup);
				if(test == null)
				{
					baseKey = "logo_small_" + sInteractiveLoadScreens[sChosenLoadScreen].mProductVersion.ToString().ToLower() + "_" + sInteractiveLoadScreens[sChosenLoadScreen].mStoreWorldName + "_el_gr";
				}
				else
				{
					UIManager.DestroyUIImage(test);
					return lookup;
				}
			}
			else
			{
				baseKey += sInteractiveLoadScreens[sChosenLoadScreen].mProductVersion.ToString().ToLower() + "_" + suffix;
			}

			return ResourceKey.CreatePNGKey(baseKey, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
		}

		public override void Dispose()
		{
			// The handle is reset to the "no hook" value 0xFFFFFFFF after removal.
			RemoveTriggerHook(mTriggerHandle);
			mTriggerHandle = 0xFFFFFFFF;

			if(mTipStopwatch != null)
			{
				mTipStopwatch.Dispose();
			}

			if(mRewardStopwatch != null)
			{
				mRewardStopwatch.Dispose();
			}

			TriggerDown -= OnTriggerDown;
			UIManager.SetOverrideCursor((uint)CursorIDs.None);

			this.Tick -= new UIEventHandler<UIEventArgs>(this.OnTick);

			// Clearing sInstance makes IsActiveAndNotShuttingDown return false from here on.
			sInstance = null;

			base.Dispose();
		}

		private void LoadGameTips(string filename)
		{
			if (sGameTips == null)
			{
                sGameTips = new List<string>();
			}

            XmlDocument doc = Simulator.LoadXML(filename);

            if(doc == null)
            {
                return;
            }

			XmlNodeList xmlNodeList = doc.GetElementsByTagName("GameTips");
			foreach (XmlElement listElement in xmlNodeList)
			{
				XmlNodeList cameraXmlNodeList = listElement.GetElementsByTagName("Tip");

				foreach (XmlElement actionXmlElem in cameraXmlNodeList)
				{
					// Each Tip element must have a localizedName attribute; the value is read from
					// it directly.
					string tipStringKey = actionXmlElem.Attributes.GetNamedItem("localizedName").Value;
				    sGameTips.Add(Responder.Instance.LocalizationModel.LocalizeString(tipStringKey));
				}
			}

            // Rebuilt after every file, so the unseen list ends up holding every tip loaded so
            // far.
            mUnseenTips = new List<string>(sGameTips);
		}

		private void ShowRandomUnseenTip()
		{
            // When every tip has been shown, the full list is refilled so tips cycle without
            // repeats within a round.
            if (mUnseenTips.Count == 0)
            {
                mUnseenTips.AddRange(sGameTips);
            }

            string randTip = Responder.Instance.GetRandomObjectFromList(mUnseenTips);
            mTipText.Caption = randTip;
            mUnseenTips.Remove(randTip);

            mTipStopwatch.Restart();
		}

		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			// If the loading graphic is not visible, swap and destroy the current load screen
			if(mSwapCallback == null && mSwitchScreenStopwatch != null && mSwitchScreenStopwatch.GetElapsedTimeFloat() > kSecondsToWaitBeforeSwitch)
			{
				mSwapCallback = new SwapLoadScreen(LoadingScreenController.ShowNextLoadScreen);
				GameUtils.SwapLoadScreen(mSwapCallback);
				return; // SHORT CIRCUIT
			}

			// If the golden arrow is active, check for a timeout and deactivate
			if(mRewardStopwatch != null && mRewardStopwatch.GetElapsedTimeFloat() > kSecondsToShowReward)
			{
				UIManager.SetOverrideCursor((uint)CursorIDs.None);
				mRewardStopwatch.Stop();
				mRewardStopwatch.SetElapsedTime(0);
				if (mFlashEffect != null)
				{
					mFlashEffect.Visible = false;
				}
			}

			// If a load screen findable is active, check for a timeout and move to the next one
			if(mFindTimeout != null && mFindTimeout.GetElapsedTimeFloat() > kSecondsToFindObject)
			{
				EnableNextFindable(false);
			}

			if (mLoadBar != null)
			{
				if(mTipStopwatch != null && mTipStopwatch.GetElapsedTime() > kSecondsBetweenGameTips)
				{
					// if game tip seconds is up, get a new tip
					ShowRandomUnseenTip();
				}
		
				//the bar needs to always stay "behind" the game load, thats why the code gets complicated, to prevent the bar reaching the end before the game is done loading

				// Then start incrementing the load value until it hits the mPercentTillStop point = 0.98
				if(sbRequestShutdownSet == false)
				{
					// Each tick adds sIncValue, which starts at MAX_VALUE*0.0015 = 0.75 units, so
					// the bar takes about 333 ticks to reach the first slowdown point at 250 units
					// (50%).
					sLoadValue += sIncValue;

					// If we get near the end.  %50 default
					if(sLoadValue >= MAX_VALUE*sPercentTillSlowdown)
					{
						// Set to safory value at %50;
						sLoadValue = MAX_VALUE*sPercentTillSlowdown;

						// Calculate next %50 goal, 75% -> 87.5% -> 93.75% -> 96.875%;
						sPercentTillSlowdown = 1.0f-(1.0f-sPercentTillSlowdown)/2;

						// Slow down loading by half
						sIncValue *= 0.5f;
					}

					// We dont want the load value to hit the 100% mark, or we get a problem at the game->front-end transition, where the load bar is empty
					// For example: if you hit "Main Menu" at 99%, the loadscreens goes all the way to 100% for a few ticks, only to go all the way back to 0% for then next load screen, which is jarring
					if(sLoadValue >= MAX_VALUE*mPercentTillStop)		// 98%
					{
						sLoadValue = MAX_VALUE*mPercentTillStop;
					}
				}
				else
				{
					if (mDebugPanesActive == false)
					{
						mTicksBeforeRelease--;
					}

					// The update is checked before the fill step, so the division on the line
					// below never runs with a zero counter.
					if(mTicksBeforeRelease <= 0)
					{
                        // The handler is removed before the unload is scheduled, so later ticks
                        // cannot schedule a second UnloadNow during the kSecondsTillUnload delay.
                        Tick -= OnTick;
                        Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(new Function(LoadingScreenController.UnloadNow), StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgressTicks, LoadingScreenController.kSecondsTillUnload));
						return; // SHORT CIRCUIT
					}
					// Once shutdown is requested, each tick closes 1/mTicksBeforeRelease of the
					// remaining gap, with the counter going 4, 3, 2, 1. The bar fills completely
					// on the last step before release. Example: from 490, the next value is 490 +
					// 10/4 = 492.5, and when the counter reaches 1 the value becomes exactly 500.
					// In debug-pane mode the counter never drops, so the bar only approaches full
					// and the screen is not released.
					sLoadValue += (MAX_VALUE - sLoadValue) / mTicksBeforeRelease;
				}
        
				this.mLoadBar.Value = sLoadValue;

				if (mDebugPanesActive == true)
				{
					for (int i = 0; i < sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count; i++)
					{
						foreach (uint buttonId in sInteractiveLoadScreens[sChosenLoadScreen].mFindables[i].mButtonIds)
						{
							Button button = mButtonHolder.GetChildByID(buttonId, false) as Button;
							if (button.Enabled)
								button.ShadeColor = (Color)Color.Preset.Green;
							else
								button.ShadeColor = (Color)Color.Preset.Red;
						}
					}
				}
			}
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			UIManager.SetOverrideCursor((uint)CursorIDs.Reward);

			if(mFlashEffect != null)
			{
				mFlashEffect.Visible = true;
			}
			mRewardStopwatch.Restart();

			// Points are added for the findable at the current position before it advances. That
			// works only because every other findable's buttons are disabled.
			sTotalPointsEarned += sInteractiveLoadScreens[sChosenLoadScreen].mFindables[mRandomOrder[mCurrentFindableIndex]].mPointValue;
			mPointsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Systems/InteractiveLoad:PointsEarned", sTotalPointsEarned);
			EnableNextFindable(true);
		}

		private void EnableNextFindable(bool successful)
		{
			// The find timer restarts whether the object was found or timed out, so each new
			// findable gets the full kSecondsToFindObject.
			mFindTimeout.Restart();

			// These checks guard against a screen index or order list that does not match the
			// current screen data. If any check fails, nothing advances.
			if(sChosenLoadScreen >= 0 && sChosenLoadScreen < sInteractiveLoadScreens.Count
			   && mCurrentFindableIndex < mRandomOrder.Count
			   && mRandomOrder[mCurrentFindableIndex] < sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count)
			{
				// Advance to the next item, if it exists
				foreach(uint buttonId in sInteractiveLoadScreens[sChosenLoadScreen].mFindables[mRandomOrder[mCurrentFindableIndex]].mButtonIds)
				{
					Button button = mButtonHolder.GetChildByID(buttonId, false) as Button;
					if(button != null)
					{
						button.IgnoreMouse = true;
						button.Enabled = false;
						if (mDebugPanesActive == true)
						{
							button.ShadeColor = (Color)Color.Preset.Red;
						}
					}
				}

				mCurrentFindableIndex++;

				if(mCurrentFindableIndex >= sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count)
				{
					// After a successful final find, the "found last object" message stays up and
					// OnTick swaps screens after kSecondsToWaitBeforeSwitch. On a timeout the swap
					// is requested at once.
					if(successful)
					{
						// If there is no more items, tell the player, and we will continue after a wait time
						mFindText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/LoadingScreen:FoundLastObject");
						mSwitchScreenStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgressTicks);
						mSwitchScreenStopwatch.Start();
					}
					else
					{
						// If this wasn't after a succesful click, the statement above was already said and don't say it again
						if(mSwapCallback == null)
						{
							mSwapCallback = new SwapLoadScreen(LoadingScreenController.ShowNextLoadScreen);
							GameUtils.SwapLoadScreen(mSwapCallback);
						}
					}
				}
				else
				{
					if(mRandomOrder[mCurrentFindableIndex] < sInteractiveLoadScreens[sChosenLoadScreen].mFindables.Count)
					{
						mFindText.Caption = sInteractiveLoadScreens[sChosenLoadScreen].mFindables[mRandomOrder[mCurrentFindableIndex]].mLocalizedFindText;

						foreach(uint buttonId in sInteractiveLoadScreens[sChosenLoadScreen].mFindables[mRandomOrder[mCurrentFindableIndex]].mButtonIds)
						{
							Button button = mButtonHolder.GetChildByID(buttonId, false) as Button;
							if(button != null)
							{
								button.IgnoreMouse = false;
								button.Enabled = true;
								if (mDebugPanesActive == true)
								{
									button.ShadeColor = (Color)Color.Preset.Green;
								}
							}
						}
					}
				}
			}
		}

		private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			uint triggerCode = eventArgs.TriggerCode;
		}
	}
}
