/*
 * Forwards design-mode picks to the CAS compositor. Load creates a single instance, and Unload
 * tears it down. The instance listens for scene mouse-downs and for the world's design-mode start
 * event. A mouse-down records whether Shift was held. The start event queues a one-shot simulator
 * task, which reads the current pick, re-types some water and object picks, and passes the target
 * to the compositor. Nothing happens unless CompositorEnabled is true, and an item that cannot be
 * designed shows a localized message dialog instead.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI
{
	public class BBCompositorManager
	{
		public bool CompositorEnabled
		{
			set
			{
				if (mEnabled != value)
				{
					mEnabled = value;
				}
			}
			get { return mEnabled; }
		}
		public BBCompositorManager()
		{
			// Subscribe to UI messages.
			SceneMgrWindow win = UIManager.GetSceneWindow() as SceneMgrWindow;
			win.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSceneWindowMouseDown);
			World.OnDesignModeStartEventHandler += new EventHandler(OnDesignModeStart);         
		}
		
		public void Dispose()
		{
			SceneMgrWindow win = UIManager.GetSceneWindow() as SceneMgrWindow;
			// Both handlers are detached only when the scene window can still be found; otherwise
			// the subscriptions stay in place.
			if (win != null)
			{
				win.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnSceneWindowMouseDown);
				World.OnDesignModeStartEventHandler -= new EventHandler(OnDesignModeStart);
			}
		}
		
		private bool mFlood = true;
		private void OnSceneWindowMouseDown(WindowBase sender, UIMouseEventArgs args)
		{
			// A click with Shift held clears the flood flag, and any other click sets it. The next
			// pick passes this value to the compositor.
			mFlood = (args.Modifiers & Modifiers.kModifierMaskShift) == 0;
		}
		
		public static bool DesignModeStarting
		{
			// This is true from the moment the start event queues the task until the task begins
			// running, because the task clears the field as its first step.
			get { return Instance != null && Instance.mSetupDefaultPresetTask != null; }
		}
		
		public static bool DesignModeActive
		{
			get { return Instance != null && CASCompositorController.Instance != null && CASCompositorController.Instance.DesignModeToolActiveOrStarting; }
		}
		
		private void SetupDefaultPresetTask()
		{
			// The field is cleared first so that DesignModeStarting turns false and a later start
			// event can queue a fresh task.
			mSetupDefaultPresetTask = null;
			
			SceneMgrWindow win = UIManager.GetSceneWindow();
			ScenePickArgs pickArgs = win.GetPickArgs();
			if(mEnabled)
			{
				if(CheckObjectType(pickArgs.mObjectType))
				{
					// Pool and fountain picks are resolved again at the same window point. A wall
					// hit becomes PoolWall, and otherwise a floor hit becomes Floor. If neither
					// hits, the water type is left unchanged.
					if(pickArgs.mObjectType == ScenePickObjectType.WaterPool || pickArgs.mObjectType == ScenePickObjectType.WaterFountain)
					{
						Vector3 wallPosition = default(Vector3);
						Vector3 wallNormal = default(Vector3);
						Vector3 wallUp = default(Vector3);
						if(World.PickWallAtWindowPoint(pickArgs.mX, pickArgs.mY, ref wallPosition, ref wallNormal, ref wallUp))
						{
							pickArgs.mObjectType = ScenePickObjectType.PoolWall;
							pickArgs.mWorldPos = wallPosition;
						}
						else if (World.PickFloorAtWindowPoint(pickArgs.mX, pickArgs.mY, ref wallPosition))
						{
							pickArgs.mObjectType = ScenePickObjectType.Floor;
							pickArgs.mWorldPos = wallPosition;
						}
					}
					
					if (pickArgs.mObjectType == ScenePickObjectType.Object)
					{
						// Generic object picks with CAS id 0xE or 0x15 are re-typed as
						// ModularStairs or StiltedFoundation and checked by world position. Every
						// other object is checked by its object guid.
						if (pickArgs.mCASId == 0xE)
						{
							pickArgs.mObjectType = ScenePickObjectType.ModularStairs;
							if (CompositorUtil.CanBuildBuyItemBeDesigned(eDesignModeType.Stairs, pickArgs.mWorldPos))
							{
								// The secondary target is tried first. Only when the compositor
								// refuses it does the pick become the primary target, passing
								// along the flood flag set on the last mouse-down.
								if (!CASCompositorController.Instance.SetSecondaryTargetObject(pickArgs, mFlood))
									CASCompositorController.Instance.SetTargetObject(pickArgs, mFlood);
							}
							else
							{
								SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:DesignModeNothingHereToDesign", new object[0]));
							}
						}
						else if (pickArgs.mCASId == 0x15)
						{
							pickArgs.mObjectType = ScenePickObjectType.StiltedFoundation;
							if (CompositorUtil.CanBuildBuyItemBeDesigned(eDesignModeType.StiltedFoundation, pickArgs.mWorldPos))
							{
								if (!CASCompositorController.Instance.SetSecondaryTargetObject(pickArgs, mFlood))
									CASCompositorController.Instance.SetTargetObject(pickArgs, mFlood);
							}
							else
							{
								SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:DesignModeNothingHereToDesign", new object[0]));
							}
						}
						else
						{
							ObjectGuid guid = new ObjectGuid(pickArgs.mObjectId);
							if (CompositorUtil.CanObjectBeDesigned(guid))
							{
								if (!CASCompositorController.Instance.SetSecondaryTargetObject(guid))
									CASCompositorController.Instance.SetTargetObject(guid);
							}
							else
							{
								SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:DesignModeNothingHereToDesign", new object[0]));
							}
						}
					}
					else
					{
						eDesignModeType type = CompositorUtil.DesignModeTypeFromPickType(pickArgs.mObjectType);
						// Landscape and Invalid types are dropped silently, without the error
						// dialog.
						if(type != eDesignModeType.Landscape && type != eDesignModeType.Invalid)
						{
							if (CompositorUtil.CanBuildBuyItemBeDesigned(type, pickArgs.mWorldPos))
							{
								if (!CASCompositorController.Instance.SetSecondaryTargetObject(pickArgs, mFlood))
									CASCompositorController.Instance.SetTargetObject(pickArgs, mFlood);
							}
							else
							{
								SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:DesignModeNothingHereToDesign", new object[0]));
							}
						}
					}
				}
			}
		}
		
		private void OnDesignModeStart(object sender, System.EventArgs e)
		{
			// The check on the pending task keeps repeated start events from queuing a second
			// setup while one is still waiting to run.
			if(mSetupDefaultPresetTask == null)
			{
				mSetupDefaultPresetTask = new OneShotFunctionTask(new Function(SetupDefaultPresetTask));
				Simulator.AddObject(mSetupDefaultPresetTask);
			}
		}
		
		private int OnSaveBBPreset(object[] parameters)
		{
			return 1;
		}
		
		/// <summary>
		/// These are the pick types the setup task will act on. Any type not listed here returns
		/// false, so the task ignores that pick.
		/// </summary>
		private bool CheckObjectType(ScenePickObjectType objectType)
		{
			switch(objectType)
			{
			  case ScenePickObjectType.None:
			  case ScenePickObjectType.Terrain:
			  case ScenePickObjectType.RoadStreet:
			  case ScenePickObjectType.RoadSidewalk:
			  case ScenePickObjectType.Sim:
			  case ScenePickObjectType.WaterPond:
			  case ScenePickObjectType.WaterSea:
				return false;
			  case ScenePickObjectType.Wall:
			  case ScenePickObjectType.PoolWall:
			  case ScenePickObjectType.Floor:
			  case ScenePickObjectType.WaterPool:
			  case ScenePickObjectType.Fence:
			  case ScenePickObjectType.ModularStairs:
			  case ScenePickObjectType.ModularRailings:
			  case ScenePickObjectType.FloorEdge:
			  case ScenePickObjectType.Ceiling:
			  case ScenePickObjectType.HalfWallTop:
			  case ScenePickObjectType.HalfWallBottom:
			  case ScenePickObjectType.WaterFountain:
			  case ScenePickObjectType.StiltedFoundation:
			  case ScenePickObjectType.Object:
				return true;
			  default:
				return false;
			}
		}
		
		private static BBCompositorManager sController;
		public static BBCompositorManager Instance
		{
			get { return sController; }
		}
		
		public static void Load()
		{
			// Repeated Load calls do nothing, so the compositor controller is loaded only together
			// with the first manager.
			if (sController == null)
			{
				sController = new BBCompositorManager();
				CASCompositorController.Load();
			}
		}
		
		public static void Unload()
		{
			if (sController != null)
			{
				// The manager's handlers are detached before the compositor controller unloads.
				// The static field is cleared last, so Instance remains non-null during teardown.
				sController.Dispose();
				CASCompositorController.Unload();
				sController = null;
			}
		}
		
		OneShotFunctionTask mSetupDefaultPresetTask;
		
		/// <summary>
		/// The flag starts false, so the setup task ignores every pick until CompositorEnabled is
		/// set to true.
		/// </summary>
		bool mEnabled = false;
	}
}
