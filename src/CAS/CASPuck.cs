using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
	// The puck of Create-a-Sim: undo and redo, the household skewer, the werewolf button, the
	// content type filter, the input blocker, the back button of the advanced pet editors, and
	// the household buttons (add a sim, genetics, load a sim (a robot in Create-a-Bot), accept the household).
	public class CASPuck : Window
	{
		private enum ControlIDs : uint
		{
			MainPuckWindow = 0x05DBA000,
			UndoButton = 0x05DBA001,
			RedoButton = 0x05DBA002,
			WerewolfButton = 0x05DBA003,
			AddSimButton = 0x05DBA004,
			GeneticsButton = 0x05DBA005,
			LoadSimButton = 0x05DBA006,
			AcceptButton = 0x05DBA007,
			SkewerWindow = 0x05DBA010,
			SkewerGrid = 0x05DBA011,
			ContentTypeFilter = 0x05DBA020,
			AdvancedPuckWindow = 0x05DBA030,
			AdvancedBackButton = 0x05DBA031,
			InputBlocker = 0x05DBAFFF,

			// Inside each skewer cell (layout GenericCasItem)
			SkewerItemThumbnail = 0x20
		}

		[Tunable]
		[TunableComment("Most humans a household may hold")]
		public static int kMaxSimsPerHousehold = 8;

		[Tunable]
		[TunableComment("Most pets a household may hold")]
		public static int kMaxPetsPerHousehold = 8;

		[Tunable]
		[TunableComment("Most members, humans and pets together, a household may hold")]
		public static int kMaxPerHousehold = kMaxSimsPerHousehold + kMaxPetsPerHousehold;

		private static Layout sPuckLayout = null;
		internal static CASPuck gSingleton = null;

		private static ObjectGuid sRotationTask = ObjectGuid.InvalidObjectGuid;
		private static float sRotationTarget = 0f;

		private Window mMainPuckWindow;
		private Button mUndoButton;
		private Button mRedoButton;
		private Button mWerewolfButton;
		private Window mSkewerWindow;
		private ItemGrid mSkewerGrid;
		private List<WindowBase> mSkewerItems = new List<WindowBase>();
		private FadeEffect mSkewerFadeEffect;
		private float mSkewerFadeTime;
		private CatalogProductFilter mContentTypeFilter;
		private Window mAdvancedPuckWindow;
		private WindowBase mInputBlocker;
		private CASState mAdvancedReturnState;
		private int mCurrentPreviewSim = -1;
		private bool mUiBusy = false;
		private bool mAttemptingToAdd = false;

		#region Load / Unload

		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CASPuck", 0);
			sPuckLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			gSingleton = sPuckLayout.GetWindowByExportID(1) as CASPuck;
		}

		internal static void Unload()
		{
			CancelSimRotation();
			gSingleton = null;
			if (sPuckLayout != null)
			{
				sPuckLayout.Shutdown();
				sPuckLayout.Dispose();
				sPuckLayout = null;
			}
		}

		public static CASPuck Instance
		{
			get { return gSingleton; }
		}

		#endregion

		public CASPuck(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			ICASModel model = Responder.Instance.CASModel;

			mMainPuckWindow = GetChildByID((uint)ControlIDs.MainPuckWindow, true) as Window;

			mUndoButton = GetChildByID((uint)ControlIDs.UndoButton, true) as Button;
			mUndoButton.Click += OnUndoClick;
			mUndoButton.Enabled = false;
			mRedoButton = GetChildByID((uint)ControlIDs.RedoButton, true) as Button;
			mRedoButton.Click += OnRedoClick;
			mRedoButton.Enabled = false;

			mWerewolfButton = GetChildByID((uint)ControlIDs.WerewolfButton, true) as Button;
			mWerewolfButton.Click += OnWerewolfButtonClick;

			mSkewerWindow = GetChildByID((uint)ControlIDs.SkewerWindow, true) as Window;
			foreach (EffectBase effect in mSkewerWindow.EffectList)
			{
				mSkewerFadeEffect = effect as FadeEffect;
				if (mSkewerFadeEffect != null)
				{
					mSkewerFadeTime = mSkewerFadeEffect.Duration;
					break;
				}
			}
			mSkewerGrid = GetChildByID((uint)ControlIDs.SkewerGrid, true) as ItemGrid;
			mSkewerGrid.ItemClicked += OnSkewerItemClicked;

			// The filter belongs to the puck; the panels that use it only move it next to their
			// own sort button (SetContentFilterPosition) and show it.
			mContentTypeFilter = GetChildByID((uint)ControlIDs.ContentTypeFilter, true) as CatalogProductFilter;
			if (mContentTypeFilter != null)
			{
				mContentTypeFilter.Visible = false;
			}

			mAdvancedPuckWindow = GetChildByID((uint)ControlIDs.AdvancedPuckWindow, true) as Window;
			mAdvancedPuckWindow.Visible = false;
			Button backButton = GetChildByID((uint)ControlIDs.AdvancedBackButton, true) as Button;
			backButton.Click += OnAdvancedBackClick;

			(GetChildByID((uint)ControlIDs.AddSimButton, true) as Button).Click += OnAddSimClick;
			(GetChildByID((uint)ControlIDs.GeneticsButton, true) as Button).Click += OnGeneticsClick;
			(GetChildByID((uint)ControlIDs.LoadSimButton, true) as Button).Click += OnLoadSimClick;
			(GetChildByID((uint)ControlIDs.AcceptButton, true) as Button).Click += OnAcceptClick;

			mInputBlocker = GetChildByID((uint)ControlIDs.InputBlocker, true);
			mInputBlocker.Visible = false;

			mCurrentPreviewSim = model.PreviewSimIndex;
			PopulateSkewer();
			RefreshWerewolfButton();

			model.OnUndoRedoStackChanged += OnUndoRedoStackChanged;
			model.OnSimPreviewChange += OnSimPreviewChange;
			model.OnSimAddedToHousehold += OnSimAddedToHousehold;
			model.OnSimDeleted += OnSimDeleted;
			model.OnDynamicUpdateCurrentSimThumbnail += OnDynamicUpdateCurrentSimThumbnail;

			// CASController.Init shows the puck once the first state is set.
			Visible = false;
		}

		public override void Dispose()
		{
			ICASModel model = Responder.Instance.CASModel;
			model.OnUndoRedoStackChanged -= OnUndoRedoStackChanged;
			model.OnSimPreviewChange -= OnSimPreviewChange;
			model.OnSimAddedToHousehold -= OnSimAddedToHousehold;
			model.OnSimDeleted -= OnSimDeleted;
			model.OnDynamicUpdateCurrentSimThumbnail -= OnDynamicUpdateCurrentSimThumbnail;
			base.Dispose();
		}

		#region State

		// True while a dialog or a change in progress must keep the player away from the sim.
		public bool UiBusy
		{
			get { return mUiBusy; }
			set { mUiBusy = value; }
		}

		// Set while a sim is being added to the household; cleared when the model reports it.
		public bool AttemptingToAdd
		{
			get { return mAttemptingToAdd; }
			set { mAttemptingToAdd = value; }
		}

		// Household index of the sim shown, or -1 when no preview sim is active.
		public int CurrentPreviewSim
		{
			get { return mCurrentPreviewSim; }
		}

		public bool UndoEnabled
		{
			get { return mUndoButton.Enabled; }
		}

		public bool RedoEnabled
		{
			get { return mRedoButton.Enabled; }
		}

		#endregion

		#region Input blocker

		// The teardown of CAS unloads the puck before the panels, which may still call these.
		public static void ShowInputBlocker()
		{
			if (gSingleton == null)
			{
				return;
			}
			gSingleton.mInputBlocker.Visible = true;
		}

		public static void HideInputBlockerWhenReady()
		{
			Simulator.AddObject(new OneShotFunctionTask(WaitAndHideInputBlocker));
		}

		// The callback runs after the blocker is down, once the model has finished its work.
		public static void HideInputBlockerWhenReadyWithCallback(Function callback)
		{
			Simulator.AddObject(new OneShotFunctionTask(delegate
			{
				WaitAndHideInputBlocker();
				callback();
			}));
		}

		private static void WaitAndHideInputBlocker()
		{
			ICASModel model = Responder.Instance.CASModel;
			while (model.IsProcessing())
			{
				Simulator.Sleep(0);
			}
			if (gSingleton != null)
			{
				gSingleton.mInputBlocker.Visible = false;
			}
		}

		#endregion

		#region Sim rotation

		// The model refuses to turn the sim while its offset is lerping, so the turn waits for
		// the lerp to end. A later call or CancelSimRotation drops a turn still waiting.
		public static void TryRotateSimTowards(float angle)
		{
			CancelSimRotation();
			sRotationTarget = angle;
			sRotationTask = Simulator.AddObject(new OneShotFunctionTask(RotateSimTask));
		}

		public static void CancelSimRotation()
		{
			if (sRotationTask != ObjectGuid.InvalidObjectGuid)
			{
				Simulator.DestroyObject(sRotationTask);
				sRotationTask = ObjectGuid.InvalidObjectGuid;
			}
		}

		private static void RotateSimTask()
		{
			ICASModel model = Responder.Instance.CASModel;
			while (model.SimOffsetLerpInProgress)
			{
				Simulator.Sleep(0);
			}
			sRotationTask = ObjectGuid.InvalidObjectGuid;
			if (CASController.Singleton != null)
			{
				CASController.Singleton.SimRotationAngle = sRotationTarget;
			}
		}

		#endregion

		#region Content type filter

		// Null while the puck is not loaded.
		public static CatalogProductFilter GetContentTypeFilter()
		{
			if (gSingleton == null)
			{
				return null;
			}
			return gSingleton.mContentTypeFilter;
		}

		// Moves the filter, which stays a child of the puck, onto the holder window of a panel.
		public static void SetContentFilterPosition(WindowBase positionHolder)
		{
			CatalogProductFilter filter = GetContentTypeFilter();
			if (filter == null || positionHolder == null)
			{
				return;
			}
			Vector2 screenPosition = positionHolder.Parent.WindowToScreen(positionHolder.Position);
			filter.Position = filter.Parent.ScreenToWindow(screenPosition);
		}

		#endregion

		#region Werewolf

		public static void SetWerewolfButtonEnabled(bool enabled)
		{
			if (gSingleton == null)
			{
				return;
			}
			gSingleton.mWerewolfButton.Enabled = enabled;
		}

		// Called before an age or occult change is sent, so the button is set once the model is
		// done with it.
		public static void UpdateWerewolfButton()
		{
			Simulator.AddObject(new OneShotFunctionTask(UpdateWerewolfButtonTask));
		}

		private static void UpdateWerewolfButtonTask()
		{
			ICASModel model = Responder.Instance.CASModel;
			while (model.IsProcessing())
			{
				Simulator.Sleep(0);
			}
			if (gSingleton != null)
			{
				gSingleton.RefreshWerewolfButton();
			}
		}

		private void RefreshWerewolfButton()
		{
			ICASModel model = Responder.Instance.CASModel;
			mWerewolfButton.Visible = (model.CurrentOccultType == OccultTypes.Werewolf);
			mWerewolfButton.Selected = model.CurrentlyEditingTransformedWerewolf();
		}

		private void OnWerewolfButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (mUiBusy || mAttemptingToAdd)
			{
				return;
			}
			mUiBusy = true;
			ShowInputBlocker();
			bool transform = !Responder.Instance.CASModel.CurrentlyEditingTransformedWerewolf();
			Simulator.AddObject(new OneShotFunctionWithParams(WerewolfTransformTask, transform));
		}

		// The panels hear of the switch at once (OnEditWerewolfTransformed) and again when the
		// model has finished rebuilding the sim (OnEditWerewolfTransformedDone).
		private void WerewolfTransformTask(object arg)
		{
			bool transform = (bool)arg;
			ICASModel model = Responder.Instance.CASModel;
			if (transform)
			{
				model.SetupEditWerewolfMode();
			}
			else
			{
				model.ExitEditWerewolfMode();
			}

			CASController controller = CASController.Singleton;
			if (controller.OnEditWerewolfTransformed != null)
			{
				controller.OnEditWerewolfTransformed(transform);
			}
			while (model.IsProcessing())
			{
				Simulator.Sleep(0);
			}
			if (controller.OnEditWerewolfTransformedDone != null)
			{
				controller.OnEditWerewolfTransformedDone();
			}

			if (gSingleton != this)
			{
				return;
			}
			mWerewolfButton.Selected = transform;
			mUiBusy = false;
			mInputBlocker.Visible = false;
			OnDynamicUpdateCurrentSimThumbnail();
		}

		#endregion

		#region Undo / Redo

		private void OnUndoRedoStackChanged(int index, int numOperations)
		{
			mUndoButton.Enabled = (index > 0);
			mRedoButton.Enabled = (index < numOperations);
		}

		private void OnUndoClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (mUiBusy || mAttemptingToAdd)
			{
				return;
			}
			ShowInputBlocker();
			Responder.Instance.CASModel.RequestUndo();
			HideInputBlockerWhenReadyWithCallback(OnDynamicUpdateCurrentSimThumbnail);
		}

		private void OnRedoClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (mUiBusy || mAttemptingToAdd)
			{
				return;
			}
			ShowInputBlocker();
			Responder.Instance.CASModel.RequestRedo();
			HideInputBlockerWhenReadyWithCallback(OnDynamicUpdateCurrentSimThumbnail);
		}

		#endregion

		#region Skewer

		public void ShowSkewer(bool visible, bool animate = false)
		{
			if (mSkewerFadeEffect != null)
			{
				mSkewerFadeEffect.Duration = animate ? mSkewerFadeTime : 0f;
			}
			mSkewerWindow.Visible = visible;
		}

		// One cell a household member, in household order, so a cell's index is the index the
		// model takes for RequestSetPreviewSim.
		private void PopulateSkewer()
		{
			mSkewerGrid.Clear();
			mSkewerItems.Clear();

			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("GenericCasItem", 0);
			List<ISimDescription> sims = Responder.Instance.CASModel.GetSimsInHousehold();
			for (int i = 0; i < sims.Count; i++)
			{
				WindowBase item = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
				if (item == null)
				{
					continue;
				}
				SetSkewerThumbnail(item, sims[i].GetOutfit(OutfitCategories.Everyday, 0), false);
				mSkewerGrid.AddItem(new ItemGridCellItem(item, i));
				mSkewerItems.Add(item);
			}
			mSkewerGrid.SelectedItem = mCurrentPreviewSim;
		}

		private void SetSkewerThumbnail(WindowBase item, SimOutfit outfit, bool rebuild)
		{
			Window thumbnail = item.GetChildByID((uint)ControlIDs.SkewerItemThumbnail, true) as Window;
			if (thumbnail == null)
			{
				return;
			}
			ImageDrawable drawable = thumbnail.Drawable as ImageDrawable;
			if (drawable == null)
			{
				return;
			}
			ThumbnailKey key = new ThumbnailKey(outfit, 0, ThumbnailSize.Large, ThumbnailCamera.Default);
			if (rebuild)
			{
				ThumbnailManager.InvalidateThumbnail(key);
			}
			drawable.Image = UIManager.GetThumbnailImage(key);
			thumbnail.Invalidate();
		}

		private void OnSkewerItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (itemClicked.mTag == null)
			{
				return;
			}
			int index = (int)itemClicked.mTag;
			if (mUiBusy || mAttemptingToAdd || index == mCurrentPreviewSim)
			{
				sender.SelectedItem = mCurrentPreviewSim;
				return;
			}
			ShowInputBlocker();
			Responder.Instance.CASModel.RequestSetPreviewSim(index);
		}

		private void OnSimPreviewChange(int simIndex)
		{
			mCurrentPreviewSim = simIndex;
			mSkewerGrid.SelectedItem = simIndex;
			RefreshWerewolfButton();
			HideInputBlockerWhenReady();
		}

		private void OnSimAddedToHousehold(int simIndex)
		{
			mAttemptingToAdd = false;
			PopulateSkewer();
			HideInputBlockerWhenReady();
		}

		private void OnSimDeleted(int newSimIndex)
		{
			mCurrentPreviewSim = newSimIndex;
			PopulateSkewer();
		}

		// Rebuilds the thumbnail of the sim being edited from its current outfit.
		public void OnDynamicUpdateCurrentSimThumbnail()
		{
			Simulator.AddObject(new OneShotFunctionTask(UpdateCurrentSimThumbnailTask));
		}

		private void UpdateCurrentSimThumbnailTask()
		{
			ICASModel model = Responder.Instance.CASModel;
			while (model.IsProcessing())
			{
				Simulator.Sleep(0);
			}
			if (gSingleton != this || mCurrentPreviewSim < 0 || mCurrentPreviewSim >= mSkewerItems.Count)
			{
				return;
			}
			SetSkewerThumbnail(mSkewerItems[mCurrentPreviewSim], model.GetCurrentOutfit(), true);
		}

		#endregion

		#region Household

		// A new member joins with a blank name and no traits; the household caps refuse more.
		private void OnAddSimClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			ICASModel model = Responder.Instance.CASModel;
			if (mUiBusy || mAttemptingToAdd || model.NumSimsInHousehold >= kMaxSimsPerHousehold || model.NumInHousehold >= kMaxPerHousehold)
			{
				return;
			}
			mAttemptingToAdd = true;
			ShowInputBlocker();
			model.RequestAddSimToHousehold(true);
		}

		private void OnGeneticsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (!mUiBusy && !mAttemptingToAdd)
			{
				CASController.Singleton.SetCurrentState(CASState.Genetics);
			}
		}

		private void OnLoadSimClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (!mUiBusy && !mAttemptingToAdd)
			{
				CASTopState loadState = (Responder.Instance.CASModel.CASMode == CASMode.CreateABot) ? CASTopState.LoadRobot : CASTopState.LoadSim;
				CASController.Singleton.SetCurrentState(new CASState(loadState, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
			}
		}

		// Every member must have its required items before the household moves on to the family
		// screen; the dialog runs in a task of its own, since it is modal.
		private void OnAcceptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (!mUiBusy && !mAttemptingToAdd)
			{
				Simulator.AddObject(new OneShotFunctionTask(AcceptHouseholdTask));
			}
		}

		private void AcceptHouseholdTask()
		{
			ICASModel model = Responder.Instance.CASModel;
			List<ISimDescription> sims = model.GetSimsInHousehold();
			for (int i = 0; i < sims.Count; i++)
			{
				if (!CASRequiredItemsDialog.ShouldShow(sims[i]))
				{
					continue;
				}
				if (i != mCurrentPreviewSim)
				{
					model.RequestSetPreviewSim(i);
					while (model.IsProcessing())
					{
						Simulator.Sleep(0);
					}
				}
				if (!CASRequiredItemsDialog.Show())
				{
					return;
				}
			}
			CASController.Singleton.SetCurrentState(CASState.Family);
		}

		#endregion

		#region Advanced pet editors

		// The advanced coat and face editors have no way out of their own: the puck swaps to a
		// back button that returns to the state given here.
		public void ShowAdvancedCAPPuck(CASState returnState)
		{
			mAdvancedReturnState = returnState;
			mMainPuckWindow.Visible = false;
			mAdvancedPuckWindow.Visible = true;
		}

		public void HideAdvancedCAPPuck()
		{
			mAdvancedPuckWindow.Visible = false;
			mMainPuckWindow.Visible = true;
		}

		private void OnAdvancedBackClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			if (mUiBusy)
			{
				return;
			}
			CASController.Singleton.SetCurrentState(mAdvancedReturnState);
		}

		#endregion
	}
}
