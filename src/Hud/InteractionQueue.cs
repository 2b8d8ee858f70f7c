namespace Sims3.UI.Hud
{
    using System;
    using System.Collections.Generic;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI;

    /// <summary>
    /// Controls the interaction queue on the HUD.  This is mostly virtualized, so corner cases abound; read the code carefully.
    /// </summary>
    internal class InteractionQueue : Window
    {
        #region Constants
        /// <summary>
        /// The horizontal offset from the left side of the queue of the first interaction control.
        /// </summary>
        [TunableComment("The horizontal offset from the left side of the queue of the first interaction control.")]
        [Tunable]
        private static int kQueueButtonHorizontalOffset = 1;

        private enum ControlIDs : int
        {
            /// <summary>
            /// Control ID: HudInteractionQueue
            /// </summary>
            Base = 0x65742A00
        };

        public enum CursorsIds : int
        {
            /// <summary>
            /// Cursor ID: Hand
            /// </summary>
            Hand = 0x064E7FE0,

            /// <summary>
            /// Cursor ID: Grab
            /// </summary>
            Grab = 0x064E7FE1
        };

        private enum DirtyFlags : int
        {
            Clean = 0,
            SimChanged = 1,
            DirtyQueue = 2
        };

        private const int kAdditionalInteractionsDisplayed = 3;

        /// <summary>
        /// Nested interaction icon frame ID.
        /// </summary>
        private const int kNestedInteractionFrameId = 16;
        #endregion

        #region Member variables

        private readonly int kNumControls = Responder.Instance.HudModel.kAdditionalInteractionsDisplayed + 3;

        private bool mFullUpdate = true;

        /// <summary>
        /// Unused controls that can be easily removed from the remainder of the queue.
        /// </summary>
        private List<InteractionQueueItem> mInteractionControlPool;

        /// <summary>
        /// Which of the controls we're using to display interactions currently.
        /// </summary>
        private List<InteractionQueueItem> mInteractionControls;

        /// <summary>
        /// This is used to toggle back and forth when doing a full update.
        /// </summary>
        private List<InteractionQueueItem> mInteractionControlsSwap;

        private StopWatch mTimer;

        private IHudModel mHudModel;
        
        private static Window sHandCursor = null;
        private static Window sGrabCursor = null;

        private bool mDragging = false;
        private bool mDebugFullUpdate = false;
        private bool mMoving = false;
        private bool mSimChanged = false;
        private bool mSyncWarning = false;
        private static Layout sLayout = null;
        private static InteractionQueue sInstance = null;

        #endregion

        #region Methods

        /// <summary>
        /// Loads this instance.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDInteractionQueue", 0u);
            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.NewHUD);
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        internal static void Unload()
        {
            sInstance = null;
            if (null != sLayout)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        internal bool Dragging
        {
            get { return mDragging; }
            set { mDragging = value; }
        }

        internal static InteractionQueue Instance
        {
            get { return sInstance; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractionQueue"/> class.
        /// </summary>
        /// <param name="winHandle">The window handle.</param>
        public InteractionQueue(uint winHandle) : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;
            mInteractionControlPool = new List<InteractionQueueItem>(kNumControls);
            mInteractionControls = new List<InteractionQueueItem>(kNumControls);
            mInteractionControlsSwap = new List<InteractionQueueItem>(kNumControls);

            RegisterCursors();
        }

        private void RegisterCursors()
        {
            if ((sHandCursor == null) || (sGrabCursor == null))
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HudInteractionQueueCursors", 0u);
                Layout layout = UIManager.LoadLayout(layoutKey);

                sHandCursor = layout.GetWindowByExportID((uint)CursorsIds.Hand) as Window;
                sGrabCursor = layout.GetWindowByExportID((uint)CursorsIds.Grab) as Window;

                UIManager.RegisterWindowCursor((uint)CursorsIds.Hand, sHandCursor, new Vector2(sHandCursor.Area.Width / 2.0f, sHandCursor.Area.Height / 2.0f));
                UIManager.RegisterWindowCursor((uint)CursorsIds.Grab, sGrabCursor, new Vector2(sGrabCursor.Area.Width / 2.0f, sGrabCursor.Area.Height / 2.0f));
            }
        }

        private void UnregisterCursors()
        {
            if ((sHandCursor != null) || (sGrabCursor != null))
            {
                UIManager.DeRegisterWindowCursor((uint)CursorsIds.Hand);
                UIManager.DeRegisterWindowCursor((uint)CursorsIds.Grab);
                sHandCursor = null;
                sGrabCursor = null;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            sInstance = this;
            AllocControls((uint)kNumControls);

            mTimer = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgramTime);
            mTimer.Start();

            mHudModel.SimChanged += new SimChangedCallback(OnSimChanged);
            mHudModel.InteractionQueueDirtied += new InteractionQueueDirtyCallback(OnQueueDirtied);
            mHudModel.PostureChanged += new PostureChangeCallback(OnPostureChanged);
            Tick += new UIEventHandler<UIEventArgs>(OnTick);

            RegisterCursors();
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            mHudModel.SimChanged -= new SimChangedCallback(OnSimChanged);
            mHudModel.InteractionQueueDirtied -= new InteractionQueueDirtyCallback(OnQueueDirtied);
            mHudModel.PostureChanged -= new PostureChangeCallback(OnPostureChanged);

            UnregisterCursors();
            sInstance = null;
            base.Dispose();
        }

        private void OnSimChanged(ObjectGuid objectGuid)
        {
            mFullUpdate = true;
            mSimChanged = true;
        }

        internal void OnQueueDirtied()
        {
            mFullUpdate = true;
        }

        private void OnPostureChanged()
        {
            mFullUpdate = true;
        }


        /// <summary>
        /// Called when it is time to update visuals for current frame.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="Sims3.UI.UIEventArgs"/> instance containing the event data.</param>
        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            if (!this.InitCalled)
            {
                return;
            }

            if (mFullUpdate || mDragging || mDebugFullUpdate)
            {
                UpdateQueueFull();
                mFullUpdate = false;
                mSimChanged = false;
            }
            else
            {
                UpdateQueue();
            }
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        private void ClearQueue()
        {
            foreach (InteractionQueueItem item in mInteractionControls)
            {
                ReleaseControl(item);
            }
            mInteractionControls.Clear();
        }

        /// <summary>
        /// Called when OnQueueDirtied is *NOT* called to do a fast, minimal check to
        /// see if anything has changed in the queue.
        /// 
        /// We assume if the UI is sync'ed then we have an id for every interaction.
        /// </summary>
        [Tag("UIInteractionQueueFast")]
        private void UpdateQueue()
        {
            bool first = true;
            ulong lastGroupId = 0;
            List<IInteractionInstance> interactionList = Responder.Instance.HudModel.GetInteractionList();


            foreach (IInteractionInstance interaction in interactionList)
            {
                if (interaction.GroupId != lastGroupId && !interaction.Hidden)
                {
                    lastGroupId = interaction.GroupId;
                    InteractionQueueItem item = FindControl(interaction.Id);

                    if ((item != null) && (item.Visible))
                    {
                        item.UpdateInteraction(interaction, first);
                        first = false;
                    }
                    else
                    {
#if DEBUG
                        if ((!mSyncWarning) && (!mFullUpdate))
                        {
                            Simulator.CheckpointMessage("HudInteractionQueue::OnTick - queue sync'ing error");
                        }
#endif
                        mFullUpdate = true;
                        mSyncWarning = true;
                    }
                }
            }

            if (!mFullUpdate)
            {
                mSyncWarning = false;
            }
            


            // Update positions
            if (mMoving)
            {
                float elapsedTime = mTimer.GetElapsedTimeFloat();
                mTimer.Restart();

                float offset = 0;
                float rightSideEnd = kQueueButtonHorizontalOffset;
                InteractionQueueItem firstInteractionItem = null;
                bool bFirstInteraction = true;
                mMoving = false;
                foreach (InteractionQueueItem control in mInteractionControls)
                {
                    offset = control.UpdatePosition(elapsedTime, rightSideEnd, offset);
                    rightSideEnd = control.Area.BottomRight.x;

                    if (control.mLastDelta != 0)
                    {
                        mMoving = true;
                    }


                    if ((firstInteractionItem == null) && (bFirstInteraction))
                    {
                        if (((control.mInteractionStyle == InteractionQueueItem.InteractionStyle.Posture)
                                || (control.mInteractionStyle == InteractionQueueItem.InteractionStyle.Relationship)))
                        {
                            firstInteractionItem = control;
                        }
                    }
                    else if (bFirstInteraction)
                    {
                        bool bPinned = false;
                        if (control.mLastDelta == 0)
                        {
                            IInteractionInstance interactionInstance = null;
                            foreach (IInteractionInstance instance in interactionList)
                            {
                                if (instance.Id == control.InteractionId)
                                {
                                    interactionInstance = instance;
                                    break;
                                }
                            }

                            if (interactionInstance != null)
                            {
                                bPinned = Responder.Instance.HudModel.IsNestedInteractionForCurrentPosture(interactionInstance);
                            }
                        }
                        firstInteractionItem.Pinned = bPinned;

                        bFirstInteraction = false;
                    }
                }

                if (firstInteractionItem != null)
                {
                    if (bFirstInteraction)
                    {
                        firstInteractionItem.Pinned = false;
                    }
                }
            }
        }


        [Tag("UIInteractionQueueSlow")]
        private void UpdateQueueFull()
        {
            float offset = kQueueButtonHorizontalOffset;
            float rightSideEnd = offset;

            IHudModel hudModel = Responder.Instance.HudModel;
            string postureName = hudModel.PostureName;
            bool showPosture = (postureName != string.Empty) && (!hudModel.PostureImplicit);

            if (hudModel.IsPostureSocializing)
            {
                if (!hudModel.IsSocializing)
                {
                    showPosture = false;
                }
                else if (((mHudModel.IsSocializing) && (mHudModel.TalkedToSimDesc != null)) && (!mHudModel.TalkedToSimDesc.Baby))
                {
                    showPosture = true;
                }
            }


            if (showPosture)
            {
                InteractionQueueItem control = FindControl(0);
                if (control != null)
                {
                    mInteractionControls.Remove(control);
                }
                else
                {
                    control = GetControl();
                }

                if (control.Visible)
                {
                    control.UpdatePosture(postureName, mSimChanged);
                }
                else
                {
                    float sideEnd = Math.Max(rightSideEnd, offset);
                    control.SetPosture(postureName, sideEnd, mSimChanged);
                }
                offset += control.Area.Width;
                rightSideEnd = control.Area.BottomRight.x;
                control.Visible = true;

                mInteractionControlsSwap.Add(control);
            }


            bool first = true;
            ulong lastGroupId = 0;
            List<IInteractionInstance> interactionList = Responder.Instance.HudModel.GetInteractionList();

            foreach (IInteractionInstance interaction in interactionList)
            {
                if (interaction.GroupId != lastGroupId && !interaction.Hidden)
                {
                    lastGroupId = interaction.GroupId;
                    InteractionQueueItem control = FindControl(interaction.Id);

                    if (control != null)
                    {
                        mInteractionControls.Remove(control);
                    }
                    else
                    {
                        control = GetControl();
                    }
                        
                    if (control.Visible)
                    {
                        control.UpdateInteractionFull(interaction, first);
                        first = false;
                    }
                    else
                    {
                        float sideEnd = Math.Max(rightSideEnd, offset);
                        control.SetInteraction(interaction, sideEnd, first);
                    }
                    offset += control.Area.Width;
                    rightSideEnd = control.Area.BottomRight.x;
                    control.Visible = true;

                    mInteractionControlsSwap.Add(control);
                }
            }

            ClearQueue();

            //Swap the lists so we can keep all the pointers.
            List<InteractionQueueItem> temp = mInteractionControlsSwap;
            mInteractionControlsSwap = mInteractionControls;
            mInteractionControls = temp;


            float elapsedTime = mTimer.GetElapsedTimeFloat();
            mTimer.Restart();

            float innerOffset = 0;
            rightSideEnd = kQueueButtonHorizontalOffset;
            InteractionQueueItem firstInteractionItem = null;
            first = true;            
            mMoving = false;
            foreach (InteractionQueueItem control in mInteractionControls)
            {
                innerOffset = control.UpdatePosition(elapsedTime, rightSideEnd, innerOffset);
                rightSideEnd = control.Area.BottomRight.x;

                if (control.mLastDelta != 0)
                {
                    mMoving = true;
                }

                if ((firstInteractionItem == null) && (first))
                {
                    if (((control.mInteractionStyle == InteractionQueueItem.InteractionStyle.Posture) ||
                            (control.mInteractionStyle == InteractionQueueItem.InteractionStyle.Relationship)))
                    {
                        firstInteractionItem = control;
                    }
                }
                else if (first)
                { 
                    bool bPinned = false;
                    if (control.mLastDelta == 0)
                    {
                        IInteractionInstance interactionInstance = null;
                        foreach (IInteractionInstance instance in interactionList)
                        {
                            if (instance.Id == control.InteractionId)
                            {
                                interactionInstance = instance;
                                break;
                            }
                        }

                        if (interactionInstance != null)
                        {
                            bPinned = Responder.Instance.HudModel.IsNestedInteractionForCurrentPosture(interactionInstance);
                        }
                    }
                    firstInteractionItem.Pinned = bPinned;

                    first = false;
                }                
            }

            if (firstInteractionItem != null)
            {
                if (first)
                {
                    firstInteractionItem.Pinned = false;
                }
            }
        }

        /// <summary>
        /// Finds the control.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        private InteractionQueueItem FindControl(ulong id)
        {
            foreach (InteractionQueueItem item in mInteractionControls)
            {
                if (item.InteractionId == id)
                {
                    return item;
                }
            }

            return null;
        }

        private void AllocControls(uint numControls)
        {
            for (uint i = 0; i < numControls; i++)
            {
                InteractionQueueItem item = null;

                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDInteractionQueueItem", 0u);
                Layout layout = UIManager.LoadLayout(layoutKey);

                item = layout.GetWindowByExportID(1) as InteractionQueueItem;

                if (item == null)
                {
                    if (mInteractionControlPool.Count == 0)
                    {
                        throw new NullReferenceException("Error hooking up InteractionQueue!");
                    }
                    break;
                }

                AddChild(item);
                item.Visible = false;
                mInteractionControlPool.Add(item);
            }
        }

        private InteractionQueueItem GetControl()
        {
            if (mInteractionControlPool.Count == 0)
            {
                AllocControls(1);
            }

            if (mInteractionControlPool.Count > 0)
            {
                int itemIndex = mInteractionControlPool.Count - 1;
                InteractionQueueItem returnedItem = mInteractionControlPool[itemIndex];
                mInteractionControlPool.RemoveAt(itemIndex);
                return returnedItem;
            }

            return null;
        }

        private void ReleaseControl(InteractionQueueItem control)
        {
            control.FlushOldData();
            control.Visible = false;
            mInteractionControlPool.Add(control);
        }

        #endregion
    }
}
