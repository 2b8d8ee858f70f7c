/*
 * Runs the bot-head sheet of Create-a-Bot: Load builds the layout and keeps the exported window in
 * a static singleton, Init wires the Done button and caches the fade effect, and SetState routes
 * each CAS state change. A CABHead mid state makes this sheet the controller's current node and
 * hosts the shared part-selection window over a placeholder; any other state tears the sheet down.
 * Teardown unhooks undo/redo, raises UINodeShutdown, deactivates the controller and unloads,
 * either at once or after the hide fade ends in OnFadeFinished.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS.CAB
{
    public class CABHeadSheet : Window, ICASUINode
    {
        private enum ControlIDs : uint
        {
            InvalidCharacterWindow = 0x10,
            GridPositionWindow = 0xF347E50,
            DoneButton = 0x5DB9700
        }

        private ICASUINode mActiveNode;
        private FadeEffect mFadeEffect;
        private float mFadeTime;
        private CASState mTargetState;
        public event UINodeShutdownCallback UINodeShutdown;

        private Button mDoneButton;

        private Window mGridPositionWindow;

        private static Layout sBasicsLayout;

        /// <summary>
        /// Null until Load and again after Unload; the as-cast also leaves it null if export ID 1
        /// is not a CABHeadSheet.
        /// </summary>
        internal static CABHeadSheet gSingleton;

        internal static void Load()
        {
            ResourceKey resKey = ResourceKey.CreateUILayoutKey("CABHeadSheet", 0);
            sBasicsLayout = UIManager.LoadLayoutAndAddToWindow(resKey, UICategory.CAS);

            gSingleton = sBasicsLayout.GetWindowByExportID(1) as CABHeadSheet;
        }

        /// <summary>
        /// Clears the singleton before disposing the layout; a second call only clears it again
        /// because the layout is null-checked.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;

            if (sBasicsLayout != null)
            {
                sBasicsLayout.Shutdown();
                sBasicsLayout.Dispose();
                sBasicsLayout = null;
            }
        }

        public CABHeadSheet(uint winHandle)
            : base(winHandle)
        {

        }

        public override void Init()
        {
            mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
            mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

            mGridPositionWindow = GetChildByID((uint)ControlIDs.GridPositionWindow, true) as Window;

            // Keeps the first FadeEffect and its designed duration, since Activate may zero the
            // duration for a fast transition. With no fade effect, mFadeEffect stays null and
            // SetState skips the fade path.
            foreach (EffectBase eb in EffectList)
            {
                mFadeEffect = eb as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
        }

        /// <summary>
        /// Hidden means the closing fade has ended, so teardown finishes here with the state
        /// SetState stored in mTargetState, and Unload is queued as a simulator task instead of
        /// running inside this handler. Visible means an opening fade ended, so a zero duration
        /// from a fast open is restored.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }
                CASController.Singleton.Activate(false);
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        private void OnUndo()
        {
            UpdateFromModel();
        }

        private void OnRedo()
        {
            UpdateFromModel();
        }

        private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASState state = new CASState(CASTopState.CreateABot, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
            CASController.Singleton.SetCurrentState(state);
            eventArgs.Handled = true;
        }
        #region ICASUINode Members

        private void UpdateFromModel()
        {

        }
        public void SetState(CASState state)
        {
            // The previous child receives an all-None state before the reference is dropped.
            if (mActiveNode != null)
            {
                mActiveNode.SetState(new CASState(CASTopState.None, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
            }
            mActiveNode = null;

            CASMidState newMidState = state.mMidState;
            if (newMidState == CASMidState.CABHead)
            {
                // Removing before adding keeps exactly one subscription per handler, even when
                // CABHead states arrive repeatedly.
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);

                Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(OnRedo);

                CASController.Singleton.mCurrUINode = this;
                CASController.Singleton.SetFullbodyCam(true);
                if (CABPartSelection.gSingleton == null)
                {
                    CABPartSelection.Load(this);
                }
                mActiveNode = CABPartSelection.gSingleton;
                // The part-selection window is placed at the placeholder window's position, then
                // invalidated so it redraws there.
                CABPartSelection.gSingleton.Position = (this.mGridPositionWindow.Position);
                CABPartSelection.gSingleton.Invalidate();
                CABPartSelection.gSingleton.SetState(state);
            }
            else
            {
                Audio.StartSound("ui_hardwindow_close");
                // Stored for OnFadeFinished, which raises UINodeShutdown later with this state.
                mTargetState = state;

                // The deferred path only runs when there is a fade to wait for and the sheet is
                // showing; otherwise teardown happens inline and Unload runs immediately.
                if (mFadeEffect != null && Visible)
                {
                    Visible = false;
                }
                else
                {
                    Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                    Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                }
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to 0 so the sheet appears at once;
        /// OnFadeFinished later restores mFadeTime. The active child, if any, is activated with the
        /// same flag.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (this.mFadeEffect != null)
            {
                if (fastTransition)
                {
                    this.mFadeEffect.Duration = 0f;
                }
                else
                {
                    this.mFadeEffect.Duration = this.mFadeTime;
                }
            }
            this.Visible = true;
            Audio.StartSound("ui_hardwindow_open");

            if (mActiveNode != null)
            {
                mActiveNode.Activate(fastTransition);
            }

        }
        #endregion
    }
}
