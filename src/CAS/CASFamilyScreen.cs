/*
 * Shows the household's sims as thumbnails laid out as a family tree, and lets the player drag one
 * thumbnail onto another to open a dialog that rewrites the genealogy links between those two
 * sims. Init wires the controls, registers drag cursors, loads connector images, prunes links that
 * break the age rules with ValidateFamily, builds the tree with RefreshFamily, and snapshots every
 * sim's genealogy so Cancel can roll it back. RefreshFamily rebuilds everything from scratch each
 * time. It recreates one SimTreeInfo per sim, places thumbnails through recursive descendant and
 * sibling layout, and slides groups left in compaction passes. It then draws sibling, partner and
 * child connector lines and finally shifts and centers every child window. The mbDrawn flags and
 * bounds stored in SimTreeInfo are the state these passes share, and once the window is hidden the
 * finished fade transition deactivates the CAS controller and schedules Unload.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// Family-tree window loaded from the "CASFamilyScreen" layout; Load and Unload manage the
    /// single live instance through gSingleton, and relationship edits are applied directly to each
    /// sim's CASGenealogy while the screen is open.
    /// </summary>
    public class CASFamilyScreen : Window
    {
        /// <summary>
        /// Identifiers under which the two drag cursor thumbnails are registered with UIManager in
        /// Init; StartDragDrop in OnCAFThumbMouseDown refers to them and Dispose deregisters the
        /// same identifiers.
        /// </summary>
        private static readonly uint kDragCursorID = 0x06397468;
        private static readonly uint kInvalidDragCursorID = 0x06393169;
        /// <summary>
        /// Per-sim layout record for one RefreshFamily pass. Equality compares only the description
        /// reference, so List.Contains and List.Remove on lists of these records match by sim
        /// rather than by record instance.
        /// </summary>
        private class SimTreeInfo : IEquatable<SimTreeInfo>
        {
            /// <summary>
            /// A new record is undrawn, has no thumbnail and has empty bounds; RefreshFamily
            /// creates a fresh record for every sim on each rebuild, so these values reset every
            /// time the tree is redrawn.
            /// </summary>
            public SimTreeInfo(ISimDescription desc)
            {
                mSimDescription = desc;
                mbDrawn = false;
                mWin = null;
                mTopBounds = Rect.Empty;
                mBottomBounds = Rect.Empty;
            }
            public bool Equals(SimTreeInfo other)
            {
                if (other == null)
                    return false;
                return (mSimDescription == other.mSimDescription);
            }
            /// <summary>
            /// The household sim this record lays out; GetSimTreeInfo finds records by comparing
            /// this reference.
            /// </summary>
            public ISimDescription mSimDescription;
            /// <summary>
            /// Set once a thumbnail has been created for the sim in the current pass; layout code
            /// checks it so that no sim is placed twice even when it is reachable as spouse,
            /// sibling and child.
            /// </summary>
            public bool mbDrawn;
            /// <summary>
            /// Thumbnail window for the sim, null until the sim is drawn; its Area is the source of
            /// every position used by compaction and line drawing.
            /// </summary>
            public CAFThumb mWin;
            /// <summary>
            /// Span of the sim's sibling group after DrawSiblingLines (otherwise its own thumbnail
            /// area); DrawChildLines uses it as the target that a parent's line runs down to.
            /// </summary>
            public Rect mTopBounds;
            /// <summary>
            /// Span of a married couple after DrawMarriageLines (otherwise its own thumbnail area);
            /// DrawChildLines uses it as the origin that child lines start from.
            /// </summary>
            public Rect mBottomBounds;
        }
        /// <summary>
        /// One record per household sim in household order, cleared and refilled by RefreshFamily;
        /// GetSimTreeInfo searches it linearly.
        /// </summary>
        private List<SimTreeInfo> mFamilySims = new List<SimTreeInfo>();
        /// <summary>
        /// Rectangles of the horizontal bars placed during the current rebuild; ConnectBounds keeps
        /// moving a new bar by HORIZONTAL_BAR_INC while it overlaps any of these, so parallel bars
        /// do not draw on top of each other.
        /// </summary>
        private List<Rect> mHorizontalConnectorAreas = new List<Rect>();
        /// <summary>
        /// State the CAS flow should return to; it is only stored and exposed here.
        /// </summary>
        CASState mReturnState = CASState.Summary;
        public CASState ReturnState
        {
            get { return mReturnState; }
            set { mReturnState = value; }
        }
        /// <summary>
        /// Packed color values handed to the Color constructor for connector lines: the default is
        /// used for sibling, child and married lines, and the other two tint fiance and
        /// boyfriend/girlfriend partner lines in DrawMarriageLines.
        /// </summary>
        private const uint DEFAULT_RELATIONSHIP_COLOR = 0xFF367CDD;
        private const uint FIANCE_COLOR = 0xFFEBD03E;
        private const uint BGFRIEND_COLOR = 0xFFDB4DC5;
        /// <summary>
        /// Vertical gap between generations. One row step is this gap plus the thumbnail height
        /// taken from mDragCursorThumb, so with a 60-pixel thumbnail the rows sit at y = 0, 97 and
        /// 194.
        /// </summary>
        private static readonly float Y_DIST_BETWEEN_THUMBS = 37;
        /// <summary>
        /// Distance a horizontal bar is pushed away from the thumbnails each time its trial
        /// position overlaps an earlier bar.
        /// </summary>
        private static readonly float HORIZONTAL_BAR_INC = 7;
        private static readonly Vector2 kInvalidMousePos = new Vector2(-1, -1);

        /// <summary>
        /// Child window identifiers looked up in Init with GetChildByID, searching recursively
        /// through the layout.
        /// </summary>
        private enum ControlIDs : uint
        {
            AcceptButton = 0x05DA4900,
            CancelButton = 0x05DA4901,
            FamilyTopLevelWin = 0x05DA4904,
            InstructionsText = 0x05DA4905,

            AddRelationshipDialogWin = 0x06396900,
            AddRelationshipHousematesButton = 0x06396901,
            AddRelationshipOther1Button = 0x06396902,
            AddRelationshipOther2Button = 0x06396903,
            AddRelationshipOther3Button = 0x06396908,
            AddRelationshipOther4Button = 0x06396909,
            AddRelationshipAcceptButton = 0x06396904,
            AddRelationshipCancelButton = 0x06396905,
            AddRelationshipSimThumb1 = 0x06396906,
            AddRelationshipSimThumb2 = 0x06396907,
        }

        /// <summary>
        /// Relationship choices offered by the add-relationship dialog and stored in its buttons'
        /// Tag; Roommate stands for no direct genealogy link between the two sims.
        /// </summary>
        private enum RelationshipType
        {
            Roommate,
            Spouse,
            Parent,
            Child,
            Sibling,
            BGFriend,
            Fiancee
        }
        private Button mAcceptButton;
        private Button mCancelButton;
        private Window mFamilyTopLevelWin;
        private Text mInstructionsText;
        private Window mAddRelationshipDialogWin;
        private Button mAddRelationshipHousematesButton;
        private Button mAddRelationshipOther1Button;
        private Button mAddRelationshipOther2Button;
        private Button mAddRelationshipOther3Button;
        private Button mAddRelationshipOther4Button;
        private Button mAddRelationshipAcceptButton;
        private Button mAddRelationshipCancelButton;
        private CAFThumb mAddRelationshipSimThumb1;
        private CAFThumb mAddRelationshipSimThumb2;
        private CAFThumb mDragCursorThumb;
        private CAFThumb mDragInvalidCursorThumb;
        /// <summary>
        /// Clones of every household sim's genealogy taken at the end of Init, indexed by household
        /// order; OnCancelButtonClick restores them by walking GetSimsInHousehold in the same
        /// order.
        /// </summary>
        private IGenealogy[] mOldGenealogy;
        /// <summary>
        /// Connector images loaded once in Init and reused for every corner and straight piece
        /// created by LoadCornerPiece and LoadStraightPiece.
        /// </summary>
        UIImage CONNECTOR_IMAGE_CORNER_TOP_LEFT;
        UIImage CONNECTOR_IMAGE_CORNER_TOP_RIGHT;
        UIImage CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT;
        UIImage CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT;
        UIImage CONNECTOR_IMAGE_HORIZONTAL;
        UIImage CONNECTOR_IMAGE_VERTICAL;
        private enum MouseButtonState
        {
            kMouseUp,
            kMouseDown
        }

        /// <summary>
        /// Layout that holds this screen; Load creates it and Unload shuts it down and disposes it.
        /// </summary>
        private static Layout sFamilyScreenLayout = null;
        internal static CASFamilyScreen gSingleton = null;

        /// <summary>
        /// Loads the screen layout into the CAS UI category and keeps the window exported with id 1
        /// as the singleton.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASFamilyScreen", 0);
            sFamilyScreenLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sFamilyScreenLayout.GetWindowByExportID(1) as CASFamilyScreen;
        }
        /// <summary>
        /// Plays the close sound, drops the singleton reference and tears down the layout;
        /// OnFadeFinished schedules this through a one-shot simulator task rather than running it
        /// inside the fade event.
        /// </summary>
        internal static void Unload()
        {
            Audio.StartSound("ui_hardwindow_close");

            if (gSingleton != null)
            {
                gSingleton = null;
            }

            if (sFamilyScreenLayout != null)
            {
                sFamilyScreenLayout.Shutdown();
                sFamilyScreenLayout.Dispose();
                sFamilyScreenLayout = null;
            }
        }
        /// <summary>
        /// First FadeEffect found on this window in Init; its duration is recorded in mFadeTime and
        /// written back in OnFadeFinished while the window is still visible.
        /// </summary>
        FadeEffect mFadeEffect;

        public CASFamilyScreen(uint winHandle)
            : base(winHandle)
        {
        }
        float mFadeTime;
        /// <summary>
        /// Setup order matters: the drag cursor thumbnail must exist before RefreshFamily, because
        /// layout uses its size for every spacing calculation, and ValidateFamily runs before both
        /// RefreshFamily and the snapshot, so the tree and the Cancel rollback start from the
        /// already pruned genealogy.
        /// </summary>
        public override void Init()
        {
            // Patch the existing fade out time
            foreach (object o in this.EffectList)
            {
                // Takes the first entry of EffectList that is a FadeEffect and stops there; if
                // none exists, mFadeEffect stays null and OnFadeFinished skips restoring the
                // duration.
                mFadeEffect = o as FadeEffect;

                if (null != mFadeEffect)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            // The fade-finished handler is where hiding turns into deactivation and unloading, so
            // Accept and Cancel only need to set Visible to false.
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

            mAcceptButton = GetChildByID((uint)ControlIDs.AcceptButton, true) as Button;
            mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptButtonClick);

            mCancelButton = GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);

            mFamilyTopLevelWin = GetChildByID((uint)ControlIDs.FamilyTopLevelWin, true) as Window;

            mInstructionsText = GetChildByID((uint)ControlIDs.InstructionsText, true) as Text;

            mAddRelationshipDialogWin = GetChildByID((uint)ControlIDs.AddRelationshipDialogWin, true) as Window;

            mAddRelationshipHousematesButton = GetChildByID((uint)ControlIDs.AddRelationshipHousematesButton, true) as Button;
            // The housemates button always means Roommate; the four other buttons get their Tag
            // values per drag in ShowAddRelationshipDialog.
            mAddRelationshipHousematesButton.Tag = RelationshipType.Roommate;
            mAddRelationshipOther1Button = GetChildByID((uint)ControlIDs.AddRelationshipOther1Button, true) as Button;
            mAddRelationshipOther2Button = GetChildByID((uint)ControlIDs.AddRelationshipOther2Button, true) as Button;
            mAddRelationshipOther3Button = GetChildByID((uint)ControlIDs.AddRelationshipOther3Button, true) as Button;
            mAddRelationshipOther4Button = GetChildByID((uint)ControlIDs.AddRelationshipOther4Button, true) as Button;
            mAddRelationshipHousematesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSetRelationshipsButtonClick);
            mAddRelationshipOther1Button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSetRelationshipsButtonClick);
            mAddRelationshipOther2Button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSetRelationshipsButtonClick);
            mAddRelationshipOther3Button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSetRelationshipsButtonClick);
            mAddRelationshipOther4Button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSetRelationshipsButtonClick);

            mAddRelationshipAcceptButton = GetChildByID((uint)ControlIDs.AddRelationshipAcceptButton, true) as Button;
            mAddRelationshipAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAddRelationshipAcceptButtonClick);

            mAddRelationshipCancelButton = GetChildByID((uint)ControlIDs.AddRelationshipCancelButton, true) as Button;
            mAddRelationshipCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAddRelationshipCancelButtonClick);

            mAddRelationshipSimThumb1 = GetChildByID((uint)ControlIDs.AddRelationshipSimThumb1, true) as CAFThumb;
            mAddRelationshipSimThumb2 = GetChildByID((uint)ControlIDs.AddRelationshipSimThumb2, true) as CAFThumb;


            {
                ICASModel sims = Responder.Instance.CASModel;
                // The drag events are hooked on the screen itself; each thumbnail gets its own
                // MouseDown, DragEnter and DragDrop handlers in CreateCAFThumb.
                DragQueryContinue += new UIEventHandler<UIQueryContinueDragEventArgs>(OnDragQueryContinue);
                DragEnd += new UIEventHandler<UIDragEventArgs>(OnDragEnd);

                // Loads a separate copy of the thumbnail layout just for the two drag cursors;
                // export ids 1 and 2 provide the normal and the invalid-drop cursor windows.
                ResourceKey csItemLayoutKey = ResourceKey.CreateUILayoutKey("CAFThumbItem", 0);
                Layout csItemLayout = UIManager.LoadLayout(csItemLayoutKey);

                // Besides acting as the cursor, mDragCursorThumb's Area is used throughout as the
                // standard thumbnail size for row spacing, compaction steps and line offsets.
                mDragCursorThumb = csItemLayout.GetWindowByExportID(1) as CAFThumb;
                // The cursor thumbnails ignore the mouse so they do not take mouse input away from
                // the thumbnails beneath them, and are not disposed on detach so they can be
                // attached again for each new drag.
                mDragCursorThumb.IgnoreMouse = true;
                mDragCursorThumb.DisposeOnDetach = false;

                mDragInvalidCursorThumb = csItemLayout.GetWindowByExportID(2) as CAFThumb;
                mDragInvalidCursorThumb.IgnoreMouse = true;
                mDragInvalidCursorThumb.DisposeOnDetach = false;

                // Registers both cursor windows with a hotspot offset of 25,25 inside the cursor
                // window.
                UIManager.RegisterWindowCursor(kDragCursorID, mDragCursorThumb, new Vector2(25, 25));
                UIManager.RegisterWindowCursor(kInvalidDragCursorID, mDragInvalidCursorThumb, new Vector2(25, 25));

                CONNECTOR_IMAGE_CORNER_TOP_LEFT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("caf_lines_upper_left_corner", 0));
                CONNECTOR_IMAGE_CORNER_TOP_RIGHT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("caf_lines_upper_right_corner", 0));
                CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("caf_lines_lower_left_corner", 0));
                CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("caf_lines_lower_right_corner", 0));
                CONNECTOR_IMAGE_HORIZONTAL = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("caf_lines_horizontal", 0));
                CONNECTOR_IMAGE_VERTICAL = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("caf_lines_vertical", 0));


                // Prunes invalid spouse, parent, child and sibling links before anything is drawn.
                ValidateFamily();

                // Builds and draws the tree for the first time.
                RefreshFamily();


                // Takes the rollback snapshot after validation, so Cancel restores the validated
                // links rather than the links as they were before the screen opened.
                List<ISimDescription> theSimDescriptions = sims.GetSimsInHousehold();

                mOldGenealogy = new IGenealogy[theSimDescriptions.Count];
                int ndx = 0;
                foreach (ISimDescription desc in theSimDescriptions)
                {
                    // Each sim's genealogy is cloned so that later edits through Marry, AddChild
                    // and RemoveDirectRelation leave the snapshot intact.
                    mOldGenealogy[ndx++] = desc.CASGenealogy.Clone();
                }

                CASController.Singleton.RelationshipsVisited = true;

                Audio.StartSound("ui_hardwindow_open");
            }
        }

        /// <summary>
        /// Rolls every household sim's genealogy back to the Init snapshot, pairing sims with
        /// snapshots by index, and then hides the screen, which leads to OnFadeFinished
        /// deactivating CAS and unloading.
        /// </summary>
        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            List<ISimDescription> theSimDescriptions = Responder.Instance.CASModel.GetSimsInHousehold();

            int ndx = 0;
            foreach (ISimDescription desc in theSimDescriptions)
            {
                // Restoring relies on GetSimsInHousehold yielding the same sims in the same order
                // as when the snapshot was taken.
                desc.CASGenealogy.RestoreGeneology(mOldGenealogy[ndx++]);
            }
            
            this.Visible = false;

            // Indicate that we've handled this event. Other subscribers of this event will then
            // not get notified of it.
            eventArgs.Handled = true;
        }

        /// <summary>
        /// The edits were already written to each sim's genealogy as they were made, so accepting
        /// only hides the screen.
        /// </summary>
        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.Visible = false;

            // Indicate that we've handled this event. Other subscribers of this event will then
            // not get notified of it.
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Decides each frame of a drag whether to drop, cancel or keep going, based on the button
        /// whose state changed.
        /// </summary>
        private void OnDragQueryContinue(WindowBase sender, UIQueryContinueDragEventArgs eventArgs)
        {
            // Releasing the left button ends the drag as a drop on whatever thumbnail is under the
            // cursor.
            if (eventArgs.MouseDown == false && eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                eventArgs.Action = DragAction.Drop;
            }
            //if the left mouse button is still down and the right button is pressed, cancel the drag and drop.
            else if ((eventArgs.MouseDown) 
                && (eventArgs.MouseKey == MouseKeys.kMouseRight))
            {
                eventArgs.Action = DragAction.Cancel;
            }
            else
            {
                eventArgs.Action = DragAction.Continue;
            }
        }
        /// <summary>
        /// When a drag ends, a thumbnail target carried in the event data is enabled only if it is
        /// the same species as the sender thumbnail.
        /// </summary>
        private void OnDragEnd(WindowBase sender, UIDragEventArgs eventArgs)
        {
            CAFThumb dropWin = sender as CAFThumb;
            CAFThumb dropToWin = eventArgs.Data as CAFThumb;
            if (dropWin != null && dropToWin != null)
            {
                dropToWin.Enabled = this.IsSameSpecies(dropWin, dropToWin);
            }
        }

        /// <summary>
        /// The drag data is the thumbnail the drag started from (OnCAFThumbMouseDown passes sender
        /// to StartDragDrop); the dialog only opens when DragEnter accepted the target, the target
        /// is a different thumbnail and both sims share a species.
        /// </summary>
        private void OnCAFThumbDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
        {
            CAFThumb dropFromWin = eventArgs.Data as CAFThumb;
            if (dropFromWin != null)
            {
                if (eventArgs.Result) 
                {
                    CAFThumb dropToWin = sender as CAFThumb;
                    if (dropFromWin != dropToWin && IsSameSpecies(dropFromWin, dropToWin))
                    {
                        // The dragged sim becomes sim1 and the drop target sim2, so in the dialog
                        // Parent means the dragged sim becomes the target's parent.
                        this.ShowAddRelationshipDialog(dropFromWin, dropToWin);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the target as an accepted drop only when it is a different thumbnail holding a sim
        /// of the same species; OnCAFThumbDragDrop later reads this Result.
        /// </summary>
        private void OnCAFThumbDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is CAFThumb)
            {
                CAFThumb dropFromWin = eventArgs.Data as CAFThumb;
                CAFThumb dropToWin = sender as CAFThumb;
                eventArgs.Result = ((dropFromWin != dropToWin) && IsSameSpecies(dropFromWin, dropToWin));
            }
        }

        /// <summary>
        /// A left press on a thumbnail starts a drag: both cursor thumbnails are set to show the
        /// pressed sim, and the pressed thumbnail itself is the drag data.
        /// </summary>
        private void OnCAFThumbMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                ISimDescription desc = (sender as CAFThumb).SimDescription;

                mDragCursorThumb.SimDescription = desc;
                mDragInvalidCursorThumb.SimDescription = desc;

                this.StartDragDrop(sender, kDragCursorID, kInvalidDragCursorID);
                Audio.StartSound("ui_secondary_button");
            }
        }

        private void OnSetRelationshipsButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
        }

        /// <summary>
        /// Closes the dialog without touching any genealogy.
        /// </summary>
        private void OnAddRelationshipCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.HideAddRelationshipDialog();
        }

        /// <summary>
        /// Applies the relationship chosen in the dialog between the dragged sim (sim1) and the
        /// drop target (sim2), then redraws the tree and closes the dialog.
        /// </summary>
        private void OnAddRelationshipAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ISimDescription sim1 = mAddRelationshipSimThumb1.SimDescription;
            ISimDescription sim2 = mAddRelationshipSimThumb2.SimDescription;
            // Roommate is the default; otherwise the first selected button among Other1 to Other4,
            // checked in that order, supplies the relationship from the Tag set in
            // ShowAddRelationshipDialog.
            RelationshipType relationship = RelationshipType.Roommate;
            if (mAddRelationshipOther1Button.Selected)
            {
                relationship = (RelationshipType) mAddRelationshipOther1Button.Tag;
            }
            else if (mAddRelationshipOther2Button.Selected)
            {
                relationship = (RelationshipType) mAddRelationshipOther2Button.Tag;
            }
            else if (mAddRelationshipOther3Button.Selected)
            {
                relationship = (RelationshipType)mAddRelationshipOther3Button.Tag;
            }
            else if (mAddRelationshipOther4Button.Selected)
            {
                relationship = (RelationshipType)mAddRelationshipOther4Button.Tag;
            }

            // Picking the relationship the pair already has changes nothing, so it is handled
            // exactly like pressing the dialog's cancel button and no refresh happens.
            if (relationship == GetRelationship(sim1, sim2))
            {
                this.OnAddRelationshipCancelButtonClick(mAddRelationshipCancelButton, eventArgs);
                return;
            }

            // These references are the live genealogy objects, so every call below changes the
            // sims directly.
            IGenealogy sim1Genealogy = sim1.CASGenealogy;
            IGenealogy sim2Genealogy = sim2.CASGenealogy;
            switch (relationship)
            {
                // Roommate means no direct link, so RemoveRelationship strips whatever link
                // currently joins the two.
                case RelationshipType.Roommate:
                    RemoveRelationship(sim1Genealogy, sim2Genealogy);
                    break;

                case RelationshipType.Sibling:
                    if (sim2Genealogy.IChildren.Count == 0
                        && sim2Genealogy.ISiblings.Count == 0
                        && sim2Genealogy.IParents.Count == 0
                        && sim2Genealogy.ISpouse == null)
                    {
                        // If we are going to sibling the sim, and they are completely empty
                        // then just do a simple add sibling
                        sim1Genealogy.AddSibling(sim2Genealogy);
                    }
                    else
                    {
                        // Otherwise sim1 first leaves its own sibling group and parents, then
                        // links between the two families' ancestors and descendants are cleared,
                        // and sim1 is split from sim2's siblings' descendants before joining
                        // sim2's sibling group.
                        foreach (IGenealogy relation in sim1Genealogy.ISiblings)
                        {
                            sim1Genealogy.RemoveDirectRelation(relation);
                        }
                        foreach (IGenealogy relation in sim1Genealogy.IParents)
                        {
                            sim1Genealogy.RemoveDirectRelation(relation);
                        }
                        // Now that the relationship have been removed we can now 
                        // reevaluate the tree to see if they should be moved anywhere
                        SplitUpNDown(sim1Genealogy, sim2Genealogy);

                        List<IGenealogy> simList = new List<IGenealogy>();
                        simList.Add(sim1Genealogy);
                        SplitDown(simList, sim2Genealogy.ISiblings);

                        sim2Genealogy.AddSibling(sim1Genealogy);
                    }
                    break;

                // Before marrying, any direct link and any cross links between the two lines of
                // ancestors and descendants are removed, and both sims are detached from their
                // current partners.
                case RelationshipType.Spouse:
                    {
                        SplitUpNDown(sim1Genealogy, sim2Genealogy);
                        IGenealogy spouse = sim2Genealogy.ISpouse;
                        if (spouse != null)
                        {
                            spouse.RemoveDirectRelation(sim2Genealogy);
                        }
                        spouse = sim1Genealogy.ISpouse;
                        if (spouse != null)
                        {
                            spouse.RemoveDirectRelation(sim1Genealogy);
                        }
                        sim1Genealogy.Marry(sim2Genealogy);

                        // The children lists are copied first so each loop walks the children each
                        // partner had before the merge; afterwards both partners are parents of
                        // the union of their children.
                        List<IGenealogy> sim1Children = new List<IGenealogy>(sim1Genealogy.IChildren);
                        List<IGenealogy> sim2Children = new List<IGenealogy>(sim2Genealogy.IChildren);
                        foreach (IGenealogy child in sim1Children)
                        {
                            sim2Genealogy.AddChild(child);
                        }
                        foreach (IGenealogy child in sim2Children)
                        {
                            sim1Genealogy.AddChild(child);
                        }
                    }
                    break;

                // Same detach-and-pair steps as Spouse, but children are not merged and the
                // pairing is tagged as boyfriend/girlfriend.
                case RelationshipType.BGFriend:
                    {
                        SplitUpNDown(sim1Genealogy, sim2Genealogy);
                        IGenealogy spouse = sim2Genealogy.ISpouse;
                        if (spouse != null)
                        {
                            spouse.RemoveDirectRelation(sim2Genealogy);
                        }
                        spouse = sim1Genealogy.ISpouse;
                        if (spouse != null)
                        {
                            spouse.RemoveDirectRelation(sim1Genealogy);
                        }
                        sim1Genealogy.Marry(sim2Genealogy);
                        // The partner type is set on sim1 after Marry; GetRelationship and
                        // DrawMarriageLines read PartnerType to tell partner kinds apart.
                        sim1Genealogy.PartnerType = PartnerType.BGFriend;
                    }
                    break;

                // Same detach-and-pair steps as Spouse, tagged as fiance, again without merging
                // children.
                case RelationshipType.Fiancee:
                    {
                        SplitUpNDown(sim1Genealogy, sim2Genealogy);
                        IGenealogy spouse = sim2Genealogy.ISpouse;
                        if (spouse != null)
                        {
                            spouse.RemoveDirectRelation(sim2Genealogy);
                        }
                        spouse = sim1Genealogy.ISpouse;
                        if (spouse != null)
                        {
                            spouse.RemoveDirectRelation(sim1Genealogy);
                        }
                        sim1Genealogy.Marry(sim2Genealogy);
                        sim1Genealogy.PartnerType = PartnerType.Fiance;
                    }
                    break;

                // sim1 becomes sim2's parent. sim2 first loses all its parents and, only if it had
                // any, its siblings too, since sibling links in this screen go with shared
                // parents.
                case RelationshipType.Parent:
                    {
                        bool removeSibling = false;
                        foreach (IGenealogy relation in sim2Genealogy.IParents)
                        {
                            removeSibling = true;
                            sim2Genealogy.RemoveDirectRelation(relation);
                        }

                        if (removeSibling)
                        {
                            foreach (IGenealogy relation in sim2Genealogy.ISiblings)
                            {
                                sim2Genealogy.RemoveDirectRelation(relation);
                            }
                        }
                        // If sim1 already has children, sim2 is split from them and joins them as
                        // a sibling of the first child; otherwise sim2 becomes sim1's only child,
                        // and a married spouse becomes its parent as well.
                        if (sim1Genealogy.IChildren.Count > 0)
                        {
                            List<IGenealogy> simList = new List<IGenealogy>();
                            simList.Add(sim2Genealogy);
                            SplitDown(simList, sim1Genealogy.IChildren);
                            sim1Genealogy.IChildren[0].AddSibling(sim2Genealogy);
                        }
                        else
                        {
                            sim1Genealogy.AddChild(sim2Genealogy);
                            // Add partner/spouse if relative is married
                            if (sim1Genealogy.ISpouse != null && sim1Genealogy.PartnerType == PartnerType.Marriage)
                            {
                                sim1Genealogy.ISpouse.AddChild(sim2Genealogy);
                            }
                        }
                    }
                    break;

                // Mirror of Parent: sim1 becomes sim2's child after losing its parents and, if it
                // had any, its siblings.
                case RelationshipType.Child:
                    {
                        bool removeSibling = false;
                        foreach (IGenealogy relation in sim1Genealogy.IParents)
                        {
                            sim1Genealogy.RemoveDirectRelation(relation);
                            removeSibling = true;
                        }
                        if (removeSibling)
                        {
                            foreach (IGenealogy relation in sim1Genealogy.ISiblings)
                            {
                                sim1Genealogy.RemoveDirectRelation(relation);
                            }
                        }

                        // If sim2 already has children, sim1 joins them as a sibling. Otherwise
                        // sim1 becomes sim2's child, and a married spouse also becomes parent of
                        // sim1 and of every sibling sim1 still has.
                        if (sim2Genealogy.IChildren.Count > 0)
                        {
                            List<IGenealogy> simList = new List<IGenealogy>();
                            simList.Add(sim1Genealogy);
                            SplitDown(simList, sim2Genealogy.IChildren);
                            sim2Genealogy.IChildren[0].AddSibling(sim1Genealogy);
                        }
                        else
                        {
                            sim2Genealogy.AddChild(sim1Genealogy);
                            // Add partner/spouse if relative is married
                            if (sim2Genealogy.ISpouse != null && sim2Genealogy.PartnerType == PartnerType.Marriage)
                            {
                                sim2Genealogy.ISpouse.AddChild(sim1Genealogy);
                                foreach (IGenealogy sibling in sim1Genealogy.ISiblings)
                                {
                                    sim2Genealogy.ISpouse.AddChild(sibling);
                                }
                            }
                        }
                    }
                    break;

            }
            // The tree is rebuilt from the edited genealogy before the dialog closes.
            this.RefreshFamily();
            this.HideAddRelationshipDialog();
        }

        /// <summary>
        /// Removes the link between sim1 and sim2, widening it according to which link it is:
        /// losing a parent or a sibling clears all of sim1's parents and siblings, losing a child
        /// clears all of sim1's children, and any other link (such as a spouse) is removed alone.
        /// </summary>
        private void RemoveRelationship(IGenealogy sim1Genealogy, IGenealogy sim2Genealogy)
        {
            if (sim1Genealogy.IParents.Contains(sim2Genealogy))
            {
                foreach (IGenealogy relation in sim1Genealogy.IParents)
                {
                    sim1Genealogy.RemoveDirectRelation(relation);
                }
                // You can only have siblings if you are related to the parents, remove
                // any sibling references
                foreach (IGenealogy relation in sim1Genealogy.ISiblings)
                {
                    sim1Genealogy.RemoveDirectRelation(relation);
                }
            }
            else if (sim1Genealogy.ISiblings.Contains(sim2Genealogy))
            {
                foreach (IGenealogy relation in sim1Genealogy.ISiblings)
                {
                    sim1Genealogy.RemoveDirectRelation(relation);
                }
                // You can only have siblings if you are related to the parents, remove
                // any sibling references
                foreach (IGenealogy relation in sim1Genealogy.IParents)
                {
                    sim1Genealogy.RemoveDirectRelation(relation);
                }
            }
            else if (sim1Genealogy.IChildren.Contains(sim2Genealogy))
            {
                if(sim1Genealogy.ISpouse != null && sim1Genealogy.PartnerType == PartnerType.Marriage)
                {
                    RemoveRelationship(sim2Genealogy, sim1Genealogy);
                }
                else
                {
                    foreach (IGenealogy relation in sim1Genealogy.IChildren)
                    {
                        sim1Genealogy.RemoveDirectRelation(relation);
                    }
                }
            }
            else
            {
                // No parent, sibling or child link matched, so only the direct link itself (for
                // example a spouse) is removed.
                sim1Genealogy.RemoveDirectRelation(sim2Genealogy);
            }
        }
        /// <summary>
        /// Separates two sims completely: it removes their own link, then walks both ancestries
        /// upward in step and both descendant lines downward in step, clearing every link found
        /// between the two sides at each level.
        /// </summary>
        private void SplitUpNDown(IGenealogy sim1Gene, IGenealogy sim2Gene)
        {
            RemoveRelationship(sim1Gene, sim2Gene);

            SplitUp(sim1Gene.IParents, sim2Gene.IParents);
            SplitDown(sim1Gene.IChildren, sim2Gene.IChildren);
        }

        /// <summary>
        /// Works one generation at a time: every left/right pair at the current level has its link
        /// removed, then the parents of each side become the next level. Example: left holds A's
        /// parents P1 and P2 and right holds B's parent Q, so links P1-Q and P2-Q are removed and
        /// the walk moves on to the grandparents.
        /// </summary>
        private void SplitUp(List<IGenealogy> left, List<IGenealogy> right)
        {
            // Move all the relations upward so we can foreach

            List<IGenealogy> leftParents = new List<IGenealogy>();
            List<IGenealogy> rightParents = new List<IGenealogy>();

            foreach (IGenealogy leftLink in left)
            {
                // Remove all the links that involve both sims in the
                // existing tree.
                foreach (IGenealogy rightLink in right)
                {
                    RemoveRelationship(leftLink, rightLink);
                }

                // Move all the links up one level so we can continue to recurse
                foreach (IGenealogy leftHold in leftLink.IParents)
                {
                    leftParents.Add(leftHold);
                }
            }

            foreach (IGenealogy rightLink in right)
            {
                // Move all the links up one level so we can continue to recurse
                foreach (IGenealogy rightHold in rightLink.IParents)
                {
                    rightParents.Add(rightHold);
                }
            }

            // If both sides still have links then we can continue to split them
            if (leftParents.Count != 0 && rightParents.Count != 0)
            {
                SplitUp(leftParents, rightParents);
            }
        }

        /// <summary>
        /// Downward counterpart of SplitUp: clears links between every left/right pair at the
        /// current level, then moves to the children of each side, stopping when either side has
        /// none.
        /// </summary>
        private void SplitDown(List<IGenealogy> left, List<IGenealogy> right)
        {
            // Move all the relations downward so we can foreach

            List<IGenealogy> leftChildren = new List<IGenealogy>();
            List<IGenealogy> rightChildren = new List<IGenealogy>();

            foreach (IGenealogy leftLink in left)
            {
                // Remove all the links that involve both sims in the
                // existing tree.
                foreach (IGenealogy rightLink in right)
                {
                    RemoveRelationship(leftLink, rightLink);
                }

                // Move all the links Down one level so we can continue to recurse
                foreach (IGenealogy leftHold in leftLink.IChildren)
                {
                    leftChildren.Add(leftHold);
                }
            }

            foreach (IGenealogy rightLink in right)
            {
                // Move all the links Down one level so we can continue to recurse
                foreach (IGenealogy rightHold in rightLink.IChildren)
                {
                    rightChildren.Add(rightHold);
                }
            }

            // If both sides still have links then we can continue to split them
            if (leftChildren.Count != 0 && rightChildren.Count != 0)
            {
                SplitDown(leftChildren, rightChildren);
            }
        }
        /// <summary>
        /// Runs when a fade transition ends. If the window is now hidden, the CAS controller is
        /// deactivated and Unload is queued as a one-shot simulator task; otherwise the fade
        /// duration captured in Init is restored.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!this.Visible)
            {
                CASController.Singleton.Activate(false);
                Simulator.AddObject(new OneShotFunctionTask(new Function(Unload)));
            }
            else if (null != mFadeEffect)
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        /// <summary>
        /// Returns the position of sim in the household list, matching by reference, or -1 when the
        /// sim is not in the household.
        /// </summary>
        int GetIndexForSimDescription(ISimDescription sim)
        {
            int ndx = 0;
            foreach (ISimDescription relative in Responder.Instance.CASModel.GetSimsInHousehold())
            {
                if (sim == relative)
                {
                    return ndx;
                }
                ndx++;
            }

            return -1;
        }

        /// <summary>
        /// Creates a thumbnail from its own copy of the thumbnail layout, places it at pos and adds
        /// it to the family window, so RefreshFamily's DestroyAllChildren removes it on the next
        /// rebuild; the three handlers make it both a drag source and a drop target.
        /// </summary>
        private CAFThumb CreateCAFThumb(ISimDescription desc, Vector2 pos)
        {
            ResourceKey csItemLayoutKey = ResourceKey.CreateUILayoutKey("CAFThumbItem", 0);
            Layout csItemLayout = UIManager.LoadLayout(csItemLayoutKey);

            CAFThumb win = csItemLayout.GetWindowByExportID(1) as CAFThumb;
            win.SimDescription = desc;
            win.Position = pos;
            win.TooltipText = desc.FullName;

            mFamilyTopLevelWin.AddChild(win);
            win.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCAFThumbMouseDown);
            win.DragEnter += new UIEventHandler<UIDragEventArgs>(OnCAFThumbDragEnter);
            win.DragDrop += new UIEventHandler<UIDragEventArgs>(OnCAFThumbDragDrop);
            return win;
        }

        /// <summary>
        /// Linear search of mFamilySims by description reference; returns null for a null argument
        /// or for a sim not in the household.
        /// </summary>
        private SimTreeInfo GetSimTreeInfo(IMiniSimDescription desc)
        {
            if( desc != null )
            {
                foreach (SimTreeInfo info in mFamilySims)
                {
                    if (info.mSimDescription == desc)
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Two thumbnails match when both hold sims and the species are equal; any two dog species
        /// count as a match even if their Species values differ. Missing thumbnails or sims never
        /// match.
        /// </summary>
        private bool IsSameSpecies(CAFThumb thumb1, CAFThumb thumb2)
        {
            if(thumb1 == null || thumb2 == null)
            {
                return false;
            }

            ISimDescription sim1 = thumb1.SimDescription;
            ISimDescription sim2 = thumb2.SimDescription;
            if(sim1 == null || sim2 == null)
            {
                return false;
            }

            if(sim1.IsADogSpecies && sim2.IsADogSpecies)
            {
                return true;
            }
            else
            {
                return (sim1.Species == sim2.Species);
            }
        }

        /// <summary>
        /// Removes every direct link between sim1 and the other sims of the current tree.
        /// </summary>
        private void RemoveRelationships(ISimDescription sim1)
        {
            foreach (SimTreeInfo desc in mFamilySims)
            {
                if (desc.mSimDescription != sim1)
                {
                    sim1.CASGenealogy.RemoveDirectRelation(desc.mSimDescription.CASGenealogy);
                }
            }
        }

        /// <summary>
        /// Removes the single direct link between the two sims.
        /// </summary>
        private void RemoveRelationships(ISimDescription sim1, ISimDescription sim2)
        {
            sim1.CASGenealogy.RemoveDirectRelation(sim2.CASGenealogy);
        }

        /// <summary>
        /// Places the spouse beside root only when the spouse is undrawn, has no parents, and at
        /// least one of the pair has no siblings; a spouse with parents or in a sibling row is
        /// drawn there instead. Returns the spouse thumbnail's area, or a zero-size rectangle at
        /// (x, y) when nothing was placed.
        /// </summary>
        private Rect AddSpouse(SimTreeInfo root, float x, float y)
        {
            Rect areaUsed = new Rect(x, y, x, y);
            
            if (root != null)
            {
                IGenealogy spouse = root.mSimDescription.CASGenealogy.ISpouse;
                if (spouse != null)
                {
                    SimTreeInfo rootPartner = this.GetSimTreeInfo(spouse.IMiniSimDescription);
                    if (rootPartner.mbDrawn == false && spouse.IParents.Count == 0)
                    {
                        if (root.mSimDescription.CASGenealogy.ISiblings.Count == 0 ||
                            spouse.ISiblings.Count == 0)
                        {
                            rootPartner.mbDrawn = true;
                            rootPartner.mWin = CreateCAFThumb(rootPartner.mSimDescription, new Vector2(x, y));
                            areaUsed = rootPartner.mWin.Area;
                        }
                    }
                }
            }
            return areaUsed;
        }
        /// <summary>
        /// Suggests a relationship from ages alone, with YoungAdult folded into Adult and ages
        /// compared by enum order. Equal ages or two teens-or-younger give Sibling, or Roommate for
        /// young adults and above; an older sim1 gives Parent when either age is Adult, Sibling
        /// when sim1 is a teen or younger, and otherwise Roommate. Example: Elder with Child falls
        /// through to Roommate.
        /// </summary>
        private RelationshipType GetDefaultRelationship(ISimDescription sim1, ISimDescription sim2)
        {
            CASAgeGenderFlags sim1Age = (sim1.Age == CASAgeGenderFlags.YoungAdult) ? CASAgeGenderFlags.Adult : sim1.Age;
            CASAgeGenderFlags sim2Age = (sim2.Age == CASAgeGenderFlags.YoungAdult) ? CASAgeGenderFlags.Adult : sim2.Age;
            RelationshipType type = RelationshipType.Roommate;

            if (sim1Age == sim2Age || (sim1.TeenOrBelow && sim2.TeenOrBelow))
            {
                if (sim1.YoungAdultOrAbove)
                {
                    type = RelationshipType.Roommate;
                }
                else
                {
                    type = RelationshipType.Sibling;
                }
            }
            else if (sim1Age > sim2Age)
            {
                if (sim2Age == CASAgeGenderFlags.Adult)
                {
                    type = RelationshipType.Parent;
                }
                else if (sim1Age == CASAgeGenderFlags.Adult)
                {
                    type = RelationshipType.Parent;
                }
                else if (sim1.TeenOrBelow)
                {
                    type = RelationshipType.Sibling;
                }
            }
            else
            {
                if (sim1Age == CASAgeGenderFlags.Adult)
                {
                    type = RelationshipType.Child;
                }
                else if (sim2Age == CASAgeGenderFlags.Adult)
                {
                    type = RelationshipType.Child;
                }
                else if (sim2.TeenOrBelow)
                {
                    type = RelationshipType.Sibling;
                }
            }

            return type;
        }
        /// <summary>
        /// Reads the existing link from sim1's side, checking partner, then children, then parents,
        /// then siblings: finding sim2 among sim1's children means sim1 is the Parent. Returns
        /// Roommate when no link is found.
        /// </summary>
        private RelationshipType GetRelationship(ISimDescription sim1, ISimDescription sim2)
        {
            // A partner link is told apart by PartnerType, and any type other than BGFriend or
            // Fiance is reported as Spouse.
            if (sim1.CASGenealogy.ISpouse != null && sim1.CASGenealogy.ISpouse.IMiniSimDescription == sim2)
            {
                PartnerType type = sim1.CASGenealogy.PartnerType;
                switch (type)
                {
                    case PartnerType.BGFriend:
                        return RelationshipType.BGFriend;

                    case PartnerType.Fiance:
                        return RelationshipType.Fiancee;
                }
                return RelationshipType.Spouse;
            }

            foreach (IGenealogy relative in sim1.CASGenealogy.IChildren)
            {
                if (relative.IMiniSimDescription == sim2)
                {
                    return RelationshipType.Parent;
                }
            }
            foreach (IGenealogy relative in sim1.CASGenealogy.IParents)
            {
                if (relative.IMiniSimDescription == sim2)
                {
                    return RelationshipType.Child;
                }
            }
            foreach (IGenealogy relative in sim1.CASGenealogy.ISiblings)
            {
                if (relative.IMiniSimDescription == sim2)
                {
                    return RelationshipType.Sibling;
                }
            }

            return RelationshipType.Roommate;
        }

        /// <summary>
        /// Age rules for links, again folding YoungAdult into Adult. Parent needs sim1 strictly
        /// older and either Adult, or Elder with an Adult sim2: Adult over Child is valid, while
        /// Elder over Teen is not. Child is the same rule with the roles swapped. Fiancee and
        /// BGFriend are not listed and always return false.
        /// </summary>
        private bool IsValidRelationship(IMiniSimDescription sim1, IMiniSimDescription sim2, RelationshipType relationship)
        {
            CASAgeGenderFlags sim1Age = (sim1.Age == CASAgeGenderFlags.YoungAdult) ? CASAgeGenderFlags.Adult : sim1.Age;
            CASAgeGenderFlags sim2Age = (sim2.Age == CASAgeGenderFlags.YoungAdult) ? CASAgeGenderFlags.Adult : sim2.Age;
            
            switch (relationship)
            {
                case RelationshipType.Roommate:
                    return true;

                case RelationshipType.Sibling:
                    return (sim1Age == sim2Age || (sim1.TeenOrBelow && sim2.TeenOrBelow));

                case RelationshipType.Parent:
                    return sim2Age < sim1Age && 
                        ((sim1Age == CASAgeGenderFlags.Elder && sim2Age == CASAgeGenderFlags.Adult) || sim1Age == CASAgeGenderFlags.Adult);

                case RelationshipType.Child:
                    return sim1Age < sim2Age && 
                        ((sim2Age == CASAgeGenderFlags.Elder && sim1Age == CASAgeGenderFlags.Adult) || sim2Age == CASAgeGenderFlags.Adult);

                case RelationshipType.Spouse:
                    // Non-human sims of the same sex cannot be paired; otherwise partners must
                    // share the folded age and both be young adult or older, so Elder with Adult
                    // fails.
                    if (sim1.IsHuman == false && sim1.IsMale == sim2.IsMale)
                    {
                        return false;
                    }
                    return (sim1Age == sim2Age && sim1.YoungAdultOrAbove && sim2.YoungAdultOrAbove);
            }

            return false;
        }

        /// <summary>
        /// Root search that prefers sims without parents.
        /// </summary>
        private SimTreeInfo FindNextRoot(List<SimTreeInfo> sims)
        {
            return FindNextRoot(sims, true);
        }
        /// <summary>
        /// Chooses which sim to lay out next by scanning the list against a running candidate: an
        /// undrawn sim replaces a drawn one; with checkParents, parentless sims win over sims with
        /// parents; then a sim next to an already drawn relative, an elder with children, or a
        /// same-aged sim with children or a spouse wins. Returns the first entry when nothing beats
        /// it, and null only for an empty list.
        /// </summary>
        private SimTreeInfo FindNextRoot(List<SimTreeInfo> sims, bool checkParents)
        {
            SimTreeInfo root = null;
            
            foreach (SimTreeInfo holder in sims)
            {
                if (root == null)
                {
                    root = holder;
                }

                if (holder != root)
                {
                    if (root.mbDrawn == true && holder.mbDrawn == false)
                    {
                        // This sim is the correct choice as they haven't been drawn
                        root = holder;
                    }
                    else if (holder.mbDrawn == false)
                    {
                        if (checkParents)
                        {
                            if (holder.mSimDescription.CASGenealogy.IParents.Count > 0)
                            {
                                continue;
                            }
                            else if (root.mSimDescription.CASGenealogy.IParents.Count > 0)
                            {
                                root = holder;
                                continue;
                            }
                        }

                        bool holderLaidOut = this.FamilyMemberLaidOut(holder);
                        bool rootLaidOut = this.FamilyMemberLaidOut(root);

                        if (holderLaidOut && !rootLaidOut)
                        {
                            root = holder;
                        }
                        else if (holder.mSimDescription.Elder && holder.mSimDescription.CASGenealogy.IChildren.Count > 0 &&
                                (!root.mSimDescription.Elder || (root.mSimDescription.CASGenealogy.IChildren.Count <= 0)))
                        {
                            root = holder;
                        }
                        else if (holder.mSimDescription.Age == root.mSimDescription.Age)
                        {
                            if (holder.mSimDescription.CASGenealogy.IChildren.Count > 0 &&
                                root.mSimDescription.CASGenealogy.IChildren.Count == 0)
                            {
                                root = holder;
                            }
                            else if (holder.mSimDescription.CASGenealogy.ISpouse != null &&
                                    root.mSimDescription.CASGenealogy.ISpouse == null)
                            {
                                root = holder;
                            }
                        }
                    }
                }
            }

            return root;
        }
        /// <summary>
        /// A sim counts as laid out when it has no parents and its spouse, a sibling or a child is
        /// already drawn; FindNextRoot uses this to continue next to family already on screen.
        /// </summary>
        private bool FamilyMemberLaidOut(SimTreeInfo sim)
        {
            if (sim != null)
            {
                // If you have a parent that has not been lay out then you should not be
                // considered laid out yourself.
                if (sim.mSimDescription.CASGenealogy.IParents.Count > 0)
                {
                    return false;
                }

                if (sim.mSimDescription.CASGenealogy.ISpouse != null)
                {
                    SimTreeInfo info = GetSimTreeInfo(sim.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription);

                    if (info.mbDrawn == true)
                    {
                        return true;
                    }
                }
                foreach (IGenealogy relative in sim.mSimDescription.CASGenealogy.ISiblings)
                {
                    SimTreeInfo info = GetSimTreeInfo(relative.IMiniSimDescription);

                    if (info.mbDrawn == true)
                    {
                        return true;
                    }
                }
                foreach (IGenealogy relative in sim.mSimDescription.CASGenealogy.IChildren)
                {
                    SimTreeInfo info = GetSimTreeInfo(relative.IMiniSimDescription);

                    if (info.mbDrawn == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves child by half of the space left over when bounds sits inside parent, rounded to
        /// whole pixels. Example: parent 800 wide and bounds 500 wide shift the child right by 150.
        /// </summary>
        private void CenterAllChildren(WindowBase parent, WindowBase child, Rect bounds)
        {
            float x;

            x = (parent.Area.Width - bounds.Width) / 2;
            float y = (parent.Area.Height - bounds.Height) / 2;

            // Center the Children within the first node. Round to make sure that integers are used
            // otherwise some errors creep into the displaying of them
            child.Position = child.Position + new Vector2((float)Math.Round(x), (float)Math.Round(y));
        }

        /// <summary>
        /// Grows bounds to include win; Rect.Empty marks that nothing has been added yet.
        /// </summary>
        private void FindBounds(WindowBase win, ref Rect bounds)
        {
            if (bounds == Rect.Empty)
            {
                bounds = win.Area;
            }
            else
            {
                bounds = Rect.Union(bounds, win.Area);
            }
        }


        // This function is for moving the entire family groups to the left, it is only called for
        // parents so that everything sets itself up properly
        private bool CompactFamilies(SimTreeInfo root)
        {
            // The group that moves is root's dependents including a spouse beside it, plus root's
            // siblings, and bounds covers all their subtrees.
            bool wasChange = false;
            List<SimTreeInfo> dependents = new List<SimTreeInfo>();
            this.BuildDependentList(root, ref dependents, true);
            Rect bounds = DependentBounds(root, true);

            {
                foreach (IGenealogy gene in root.mSimDescription.CASGenealogy.ISiblings)
                {
                    SimTreeInfo info = GetSimTreeInfo(gene.IMiniSimDescription);
                    dependents.Add(info);
                    bounds = Rect.Union(bounds, DependentBounds(info, true));
                }
            }

            // Offset the bounds to the left, this will let us know what areas we will need to make sure
            // are empty before we can compact them
            bounds.Set(bounds.TopLeft.x - mDragCursorThumb.Area.Width, bounds.TopLeft.y, bounds.BottomRight.x - mDragCursorThumb.Area.Width, bounds.BottomRight.y);
            float offset = 0;
            bool found;
            // Each pass checks the probe against every other family's subtree bounds (sibling
            // subtrees included). If nothing overlaps, the group gains one more thumbnail width of
            // offset and the probe moves left again, until it crosses x = 0. Example: width 50 and
            // group left at 200 give probes at 150, 100, 50 and 0 that are all clear, so the
            // offset is 200 and the group ends at x = 0.
            while (bounds.TopLeft.x >= 0)
            {
                wasChange = true;
                found = false;

                {
                    foreach (SimTreeInfo win in mFamilySims)
                    {
                        if (win.mSimDescription != root.mSimDescription && dependents.Contains(win) == false)
                        {
                            Rect tmpBounds = DependentBounds(win, true);
                            {
                                foreach (IGenealogy gene in win.mSimDescription.CASGenealogy.ISiblings)
                                {
                                    tmpBounds = Rect.Union(tmpBounds, DependentBounds(GetSimTreeInfo(gene.IMiniSimDescription), true));
                                }
                            }

                            Rect intersect;
                            wasChange &= !Rect.Intersect(out intersect, tmpBounds, bounds);
                            found = true;
                        }
                    }
                }

                // If there are no other families to compare against, found stays false and the
                // group is not moved.
                wasChange &= found;
                if (wasChange == false)
                {
                    break;
                }
                offset += mDragCursorThumb.Area.Width;
                bounds.Set(bounds.TopLeft.x - mDragCursorThumb.Area.Width, bounds.TopLeft.y, bounds.BottomRight.x - mDragCursorThumb.Area.Width, bounds.BottomRight.y);
            }

            // The same total offset is applied to root and to every listed dependent and sibling
            // that has a thumbnail.
            if (offset > 0)
            {
                wasChange = true;
                bounds.Set(bounds.TopLeft.x - offset, bounds.TopLeft.y, bounds.BottomRight.x - offset, bounds.BottomRight.y);

                root.mWin.Position = new Vector2(root.mWin.Position.x - offset, root.mWin.Position.y);
                {
                    foreach( SimTreeInfo info in dependents )
                    {
                        if( info != null && info.mWin != null && info.mSimDescription != root.mSimDescription)
                        {
                            info.mWin.Position = new Vector2(info.mWin.Position.x - offset, info.mWin.Position.y);
                        }
                    }
                }
            }
            return wasChange;
        }


        // Move the entire tree to the left if no one else is occupying the space
        private bool CompactLayout(float minX, SimTreeInfo sim)
        {
            return CompactLayout(minX, sim, true);
        }

        // Move the entire tree to the left if no one else is occupying the space
        private bool CompactLayout(float minX, SimTreeInfo root, bool recurse)
        {
            bool wasChange = false;
            if (root.mbDrawn == false)
            {
                return false;
            }

            List<SimTreeInfo> dependents = new List<SimTreeInfo>();
            if (recurse)
            {
                this.BuildDependentList(root, ref dependents);

                // Index-based loop so it can restart from 0 when a dependent moves, because that
                // move may open room for an earlier one.
                int i = 0;
                while (i < dependents.Count)
                {
                    SimTreeInfo dependent = dependents[i];
                    Rect bounds = root.mWin.Area;
                    float left = bounds.TopLeft.x;

                    // If we have a parent then we match to the parent so that everything after 
                    // that is on the right is moving to the left a fixed distance
                    if (dependent.mSimDescription.CASGenealogy.IParents.Count > 0)
                    {
                        SimTreeInfo parent = this.GetSimTreeInfo(dependent.mSimDescription.CASGenealogy.IParents[0].IMiniSimDescription);
                        if (parent.mbDrawn && parent.mWin != null)
                        {
                            bounds = parent.mWin.Area;
                            left = bounds.TopLeft.x;
                        }
                    }

                    // If there are more parents, then use the second parent instead as we want
                    // this dependent to keep going as far to the left as they can so that proper
                    // space is leftover for the rest of the family. The second parent is always the
                    // 'lower' one so it will be a safe concession to naturally keep them apart anyways.
                    if (dependent.mSimDescription.CASGenealogy.IParents.Count > 1)
                    {
                        SimTreeInfo parent = this.GetSimTreeInfo(dependent.mSimDescription.CASGenealogy.IParents[1].IMiniSimDescription);
                        if (parent.mbDrawn && parent.mWin != null)
                        {
                            bounds = parent.mWin.Area;
                            left = bounds.TopLeft.x;
                        }
                    }
                    // The new bounds are now past the end and shouldn't have been moved, so stop this madness
                    bounds = dependent.mWin.Area;
                    if (bounds.TopLeft.x < left)
                    {
                        return false;
                    }

                    // Recurse down into overlaping children
                    if (this.CompactLayout(left, dependent))
                    {
                        // If any were compacted then we need to start over
                        i = 0;
                    }
                    else
                    {
                        // Move on in the list
                        i++;
                    }
                }

                // We need to make sure that the spouse is not overlapping now, so
                // check with a new recursive call into check the spouse, but not anything after that (false passed in)

                if (root.mSimDescription.CASGenealogy.ISpouse != null)
                {
                    SimTreeInfo spouse = this.GetSimTreeInfo(root.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription);
                    if (this.CompactLayout(root.mWin.Area.TopLeft.x, spouse, false))
                    {
                        return true;
                    }
                }
            }

            // Without recursion only root's own thumbnail is checked and moved; with it, the whole
            // dependent span is.
            Rect bounds1 = root.mWin.Area;
            if (recurse)
            {
                bounds1 = DependentBounds(root);
            }

            // Create a modified bounds offset to the left, this will let us know what
            // areas we will need to make sure are empty.
            bounds1.Set(bounds1.TopLeft.x - mDragCursorThumb.Area.Width, bounds1.TopLeft.y, bounds1.BottomRight.x - mDragCursorThumb.Area.Width, bounds1.BottomRight.y);
            float new_offset = 0;
            bool found1 = false;

            float last_offset = 0;
            // Each step tests the probe against every other drawn thumbnail outside the
            // dependents. last_offset keeps the farthest step that was clear, so an overlap on the
            // way does not block a later clear position. Example: width 50, start 400, minX 200:
            // steps of 50 and 100 may be clear while 150 hits a thumbnail, and the group moves by
            // the last clear step.
            while (bounds1.TopLeft.x > minX)
            {
                wasChange = true;
                bool found = false;
                {
                    foreach (SimTreeInfo win in mFamilySims)
                    {
                        if (win.mSimDescription != root.mSimDescription && win.mWin != null && dependents.Contains(win) == false)
                        {
                            Rect temp;

                            wasChange &= !Rect.Intersect(out temp, win.mWin.Area, bounds1);
                            found = true;
                        }
                    }
                }

                wasChange &= found;
                found1 |= wasChange;
                new_offset += mDragCursorThumb.Area.Width;
                bounds1.Set(bounds1.TopLeft.x - mDragCursorThumb.Area.Width, bounds1.TopLeft.y, bounds1.BottomRight.x - mDragCursorThumb.Area.Width, bounds1.BottomRight.y);

                if (wasChange)
                {
                    last_offset = new_offset;
                }
            }

            // Only a clear step moves anything; root and every dependent with a thumbnail shift
            // left by the same amount.
            if (last_offset > 0)
            {
                new_offset = last_offset;
                wasChange = true;

                // offset the bounds
                bounds1.Set(bounds1.TopLeft.x - new_offset, bounds1.TopLeft.y, bounds1.BottomRight.x - new_offset, bounds1.BottomRight.y);

                // Offset all of the windows
                root.mWin.Position = new Vector2(root.mWin.Position.x - new_offset, root.mWin.Position.y);
                {
                    foreach (SimTreeInfo info in dependents)
                    {
                        if (info != null && info.mWin != null && info.mSimDescription != root.mSimDescription)
                        {
                            info.mWin.Position = new Vector2(info.mWin.Position.x - new_offset, info.mWin.Position.y);
                        }
                    }
                }
            }

            return wasChange;
        }

        /// <summary>
        /// Bounds of root and its descendants, not counting a spouse drawn beside it.
        /// </summary>
        private Rect DependentBounds(SimTreeInfo root)
        {
            return DependentBounds(root, false);
        }
        // This function returns the area that includes all of the dependents of a given sim
        // including the sim themselves
        private Rect DependentBounds(SimTreeInfo root, bool includeSpouse)
        {
            // A null root yields a zero rectangle. Otherwise root must already have a thumbnail,
            // because its Area seeds the union.
            Rect bounds = new Rect(0, 0, 0, 0);
            if (root != null)
            {
                List<SimTreeInfo> dependents = new List<SimTreeInfo>();
                BuildDependentList(root, ref dependents, includeSpouse);

                bounds = root.mWin.Area;
                foreach (SimTreeInfo info in dependents)
                {
                    if (info != null && info.mWin != null)
                    {
                        // A spouse contributes only its own thumbnail; every other dependent
                        // contributes its whole subtree, recursively.
                        if (root.mSimDescription.CASGenealogy.ISpouse != null &&
                            this.GetSimTreeInfo(root.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription).mSimDescription == info.mSimDescription)
                        {
                            bounds = Rect.Union(bounds, info.mWin.Area);
                        }
                        else
                        {
                            bounds = Rect.Union(bounds, DependentBounds(info, includeSpouse));
                        }
                    }
                }
            }
            return bounds;
        }

        // Function builds a list of dependents without including the root
        private void BuildDependentList(SimTreeInfo root, ref List<SimTreeInfo> dependents, bool includeSpouse)
        {
            if (root != null)
            {
                if (includeSpouse)
                {
                    if (root.mSimDescription.CASGenealogy.ISpouse != null)
                    {
                        SimTreeInfo spouse = this.GetSimTreeInfo(root.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription);
                        if (spouse.mSimDescription.CASGenealogy.IParents.Count == 0)
                        {
                            if (root.mSimDescription.CASGenealogy.ISiblings.Count == 0 ||
                                spouse.mSimDescription.CASGenealogy.ISiblings.Count == 0)
                            {
                                dependents.Add(spouse);
                            }
                        }
                    }
                }

                {
                    foreach (IGenealogy gene in root.mSimDescription.CASGenealogy.IChildren)
                    {
                        SimTreeInfo child = this.GetSimTreeInfo(gene.IMiniSimDescription);
                        dependents.Add(child);
                        BuildDependentList(child, ref dependents, true);
                    }
                }
            }
        }

        // Function builds a list of dependents without including the root
        private void BuildDependentList(SimTreeInfo root, ref List<SimTreeInfo> dependents)
        {
            this.BuildDependentList(root, ref dependents, false);
        }
        /// <summary>
        /// Places root at (x, y) if it is not yet drawn, its spouse to the right, and its children
        /// one row lower starting at x. Returns the union of everything placed, or a zero-size
        /// rectangle at (x, y) if root was null or already drawn.
        /// </summary>
        private Rect RecurseLayoutDescendants(SimTreeInfo root, float x, float y)
        {
            Rect areaUsed = new Rect(x, y, x, y);

            if (root != null && root.mbDrawn == false)
            {
                root.mbDrawn = true;
                root.mWin = CreateCAFThumb(root.mSimDescription, new Vector2(x, y));
                areaUsed = root.mWin.Area;

                // Go ahead and add the spouse
                IGenealogy spouse = root.mSimDescription.CASGenealogy.ISpouse;
                if (spouse != null)
                {
                    Rect spouseReturnRect = AddSpouse(root, areaUsed.BottomRight.x, y);
                    areaUsed = Rect.Union(areaUsed, spouseReturnRect);
                }

                // Now move on to the children!
                List<IGenealogy> children = root.mSimDescription.CASGenealogy.IChildren;
                Rect childReturnRect = root.mWin.Area;
                if (children.Count > 0)
                {
                    // Children go exactly one row step below root.
                    float newY = y + Y_DIST_BETWEEN_THUMBS + mDragCursorThumb.Area.Height;
                    childReturnRect = RecurseLayoutSiblings(x, newY, children);
                    areaUsed = Rect.Union(areaUsed, childReturnRect);
                }

                // Married partners share children (Spouse merges the lists), so root's list covers
                // them. For other partner types the spouse's own children are laid out as well,
                // starting at the right edge of root's children, or of root's thumbnail when root
                // has none.
                if( spouse != null && root.mSimDescription.CASGenealogy.PartnerType != PartnerType.Marriage)
                {
                    // now recurse down into the spouse 
                    children = spouse.IChildren;
                    if (children.Count > 0)
                    {
                        float newY = y + Y_DIST_BETWEEN_THUMBS + mDragCursorThumb.Area.Height;
                        childReturnRect = RecurseLayoutSiblings(childReturnRect.BottomRight.x, newY, children);
                        areaUsed = Rect.Union(areaUsed, childReturnRect);
                    }
                }



            }
            return areaUsed;
        }

        /// <summary>
        /// Lays out a sibling group left to right from (x, y), returning the union of the areas
        /// used.
        /// </summary>
        private Rect RecurseLayoutSiblings(float x, float y, List<IGenealogy> simsG)
        {
            Rect bounds = new Rect(x, y, x, y);
            float newY = y;

            SimTreeInfo tmp;
            // A lone child with two parents is shifted right by half a thumbnail width so it sits
            // between the parents drawn side by side above it.
            if (simsG.Count == 1)
            {
                tmp = GetSimTreeInfo(simsG[0].IMiniSimDescription);
                if (tmp.mSimDescription.CASGenealogy.IParents.Count == 2)
                {
                    bounds = RecurseLayoutDescendants(tmp, x + (mDragCursorThumb.Area.Width/2), newY);
                    return bounds;
                }
            }

            List<SimTreeInfo> sims = new List<SimTreeInfo>();

            foreach (IGenealogy gene in simsG)
            {
                sims.Add(GetSimTreeInfo(gene.IMiniSimDescription));
            }

            // Members are taken in FindNextRoot order without the parent preference, since every
            // member of this group has parents; each undrawn one starts at the right edge of
            // everything placed so far.
            while (sims.Count > 0)
            {
                SimTreeInfo root = FindNextRoot(sims, false);
                if (root.mbDrawn == false)
                {
                    Rect innerBounds = RecurseLayoutDescendants(root, bounds.BottomRight.x, newY);
                    {
                        bounds = Rect.Union(bounds, innerBounds);
                    }
                }
                sims.Remove(root);
            }

            return bounds;
        }

        /// <summary>
        /// Connects each sibling group: the leftmost and rightmost members are joined by a bar
        /// above them, middle members get a vertical drop to that bar, and the group's span is
        /// stored in every member's mTopBounds. Members are removed from the work list so each
        /// group is drawn once.
        /// </summary>
        private Rect DrawSiblingLines()
        {
            Rect totalBounds = Rect.Empty;
            List<SimTreeInfo> tempTable = new List<SimTreeInfo>();
            tempTable.AddRange(mFamilySims);
            while (tempTable.Count > 0)
            {
                SimTreeInfo curFamily = tempTable[0];
                tempTable.RemoveAt(0);
                if (curFamily.mSimDescription.CASGenealogy.ISiblings.Count > 0)
                {
                    SimTreeInfo first = curFamily;
                    SimTreeInfo last = curFamily;
                    List<SimTreeInfo> siblings = new List<SimTreeInfo>();
                    {
                        foreach (IGenealogy gene in curFamily.mSimDescription.CASGenealogy.ISiblings)
                        {
                            siblings.Add(this.GetSimTreeInfo(gene.IMiniSimDescription));
                        }
                    }

                    siblings.Add(curFamily);


                    {
                        foreach (SimTreeInfo family in siblings)
                        {
                            // Tracks leftmost and rightmost members by thumbnail x; a member left
                            // of first becomes first and is not compared against last in the same
                            // step.
                            Rect firstRect = first.mWin.Area;
                            if (firstRect.TopLeft.x > family.mWin.Area.TopLeft.x)
                            {
                                first = family;
                            }
                            else
                            {
                                Rect firstLastRect = last.mWin.Area;
                                if (firstLastRect.TopLeft.x < family.mWin.Area.TopLeft.x)
                                {
                                    last = family;
                                }
                            }
                            tempTable.Remove(family);
                        }
                    }

                    // A group whose members all share one position draws no line.
                    if (first != last)
                    {
                        Rect bounds = ConnectBounds(first.mWin.Area, last.mWin.Area, true, new Color(DEFAULT_RELATIONSHIP_COLOR));
                        Rect topPoint = bounds;
                        bounds = Rect.Union(bounds, first.mWin.Area);
                        bounds = Rect.Union(bounds, last.mWin.Area);


                        {
                            foreach (SimTreeInfo family in siblings)
                            {
                                family.mTopBounds = bounds;
                                if (family != first && family != last)
                                {
                                    Rect tmp = family.mWin.Area;
                                    // The drop's vertical range is copied from the bar, so
                                    // ConnectBoundsV draws from the bar down to the member's
                                    // thumbnail.
                                    Rect childBounds = new Rect(tmp.TopLeft, family.mWin.Area.BottomRight);
                                    childBounds.TopLeft = new Vector2(childBounds.TopLeft.x, topPoint.TopLeft.y);
                                    childBounds.BottomRight = new Vector2(childBounds.BottomRight.x, topPoint.BottomRight.y);

                                    ConnectBoundsV(family.mWin.Area, childBounds, new Color(DEFAULT_RELATIONSHIP_COLOR));
                                }
                            }
                        }

                        // A zero right edge is treated as no bounds collected yet.
                        if (totalBounds.BottomRight.x == 0)
                        {
                            totalBounds = bounds;
                        }
                        else
                        {
                            totalBounds = Rect.Union(totalBounds, bounds);
                        }
                    }
                }
            }
            return totalBounds;
        }

        /// <summary>
        /// Draws one line from each parent, or couple, to its children's sibling group.
        /// finishedFamilies makes a child claim only the first parent that reaches it, so the
        /// second parent of a couple draws nothing more; the target is the mTopBounds of the last
        /// child newly claimed.
        /// </summary>
        private Rect DrawChildLines()
        {
            Rect totalBounds = Rect.Empty;
            List<SimTreeInfo> tempTable = new List<SimTreeInfo>();
            List<SimTreeInfo> finishedFamilies = new List<SimTreeInfo>();
            tempTable.AddRange(mFamilySims);
            while (tempTable.Count > 0)
            {
                SimTreeInfo curFamily = tempTable[0];
                tempTable.RemoveAt(0);
                if (curFamily.mSimDescription.CASGenealogy.IChildren.Count > 0)
                {
                    bool drawLine = false;
                    Rect bounds = Rect.Empty;
                    {
                        foreach (IGenealogy gene in curFamily.mSimDescription.CASGenealogy.IChildren)
                        {
                            {
                                SimTreeInfo child = this.GetSimTreeInfo(gene.IMiniSimDescription);
                                if (!finishedFamilies.Contains(child))
                                {
                                    finishedFamilies.Add(child);
                                    bounds = child.mTopBounds;
                                    drawLine = true;
                                }
                            }
                        }
                    }

                    if (drawLine)
                    {
                        {
                            Rect outerBounds = curFamily.mBottomBounds;
                            // When the couple span is wider than the children span and contains
                            // it, the origin is narrowed to the children span so the line drops
                            // straight down.
                            if (outerBounds.Width > bounds.Width)
                            {
                                if (outerBounds.TopLeft.x <= bounds.TopLeft.x && outerBounds.BottomRight.x >= bounds.BottomRight.x)
                                {
                                    outerBounds.TopLeft = new Vector2(bounds.TopLeft.x, outerBounds.TopLeft.y);
                                    outerBounds.BottomRight = new Vector2(bounds.BottomRight.x, outerBounds.BottomRight.y);
                                }

                                // A lone child of a single parent gets its origin moved to the row
                                // directly above the child, keeping the connector short.
                                if (bounds.Width == mDragCursorThumb.Area.Width &&
                                    curFamily.mSimDescription.CASGenealogy.IChildren.Count == 1 &&
                                    curFamily.mSimDescription.CASGenealogy.IChildren[0].IParents.Count == 1)
                                {
                                    outerBounds.TopLeft = new Vector2(outerBounds.TopLeft.x, bounds.TopLeft.y - Y_DIST_BETWEEN_THUMBS - mDragCursorThumb.Area.Height);
                                    outerBounds.BottomRight = new Vector2(outerBounds.BottomRight.x, bounds.TopLeft.y - Y_DIST_BETWEEN_THUMBS);
                                }
                            }
                            else if (outerBounds.Width == mDragCursorThumb.Area.Width)
                            {
                                bounds.TopLeft = new Vector2(bounds.TopLeft.x, outerBounds.BottomRight.y + Y_DIST_BETWEEN_THUMBS);
                                bounds.BottomRight = new Vector2(bounds.BottomRight.x, bounds.TopLeft.y + mDragCursorThumb.Area.Height);
                            }

                            Rect pointBounds = ConnectBounds(outerBounds, bounds, true, new Color(DEFAULT_RELATIONSHIP_COLOR));
                            if (totalBounds.BottomRight.x == 0)
                            {
                                totalBounds = pointBounds;
                            }
                            else
                            {
                                totalBounds = Rect.Union(totalBounds, pointBounds);
                            }
                        }
                    }
                }

            }
            return totalBounds;
        }

        /// <summary>
        /// Draws a bar below every partnered pair, colored by the first partner's PartnerType.
        /// Married pairs store their combined span in mBottomBounds so DrawChildLines can start
        /// from the couple.
        /// </summary>
        private Rect DrawMarriageLines()
        {
            Rect totalBounds = Rect.Empty;
            List<SimTreeInfo> marriedTable = new List<SimTreeInfo>();
            SimTreeInfo right;
            foreach (SimTreeInfo left in mFamilySims)
            {
                // Each pair is queued once: the spouse is added right after its partner, and the
                // Contains check skips it when the loop reaches the spouse.
                if (marriedTable.Contains(left) == false && left.mSimDescription.CASGenealogy.ISpouse != null)
                {
                    right = GetSimTreeInfo(left.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription);
                    marriedTable.Add(left);
                    marriedTable.Add(right);
                }
            }

            {
                {
                    SimTreeInfo left, right1;
                    Color color;
                    // Entries are consumed two at a time, pairing each sim with the spouse queued
                    // right after it.
                    while (marriedTable.Count > 0)
                    {
                        left = marriedTable[0];
                        color = new Color(DEFAULT_RELATIONSHIP_COLOR);
                        if (left.mSimDescription.CASGenealogy.PartnerType == PartnerType.BGFriend)
                        {
                            color = new Color(BGFRIEND_COLOR);
                        }
                        else if (left.mSimDescription.CASGenealogy.PartnerType == PartnerType.Fiance)
                        {
                            color = new Color(FIANCE_COLOR);
                        }

                        marriedTable.RemoveAt(0);
                        right1 = marriedTable[0];
                        marriedTable.RemoveAt(0);
                        Rect bounds = ConnectBounds(left.mWin.Area, right1.mWin.Area, false, color);
                        bounds = Rect.Union(bounds, left.mWin.Area);
                        bounds = Rect.Union(bounds, right1.mWin.Area);
                        if (left.mSimDescription.CASGenealogy.PartnerType == PartnerType.Marriage)
                        {
                            left.mBottomBounds = bounds;
                            right1.mBottomBounds = bounds;
                        }
                    }
                    return totalBounds;
                }
            }
        }

        /// <summary>
        /// Each corner piece comes from its own layout load with the given image; the caller
        /// positions it and adds it to the family window.
        /// </summary>
        private Window LoadCornerPiece(UIImage image)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAFCornerConnector", 0);
            Layout curLayout = UIManager.LoadLayout(layoutKey);

            Window win = curLayout.GetWindowByExportID((uint)1) as Window;
            (win.Drawable as ImageDrawable).Image = image;

            win.Invalidate();
            return win;
        }
        /// <summary>
        /// Straight pieces load the same way and are resized by ConnectBoundsV and ConnectBoundsH
        /// to span a gap.
        /// </summary>
        private Window LoadStraightPiece(UIImage image)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAFStraightConnector", 0);
            Layout curLayout = UIManager.LoadLayout(layoutKey);

            Window win = curLayout.GetWindowByExportID((uint)1) as Window;
            (win.Drawable as ImageDrawable).Image = image;

            win.Invalidate();
            return win;
        }
        // This function connects two bounds with the most efficient horizontal and vertical line connectors
        private Rect ConnectBounds(Rect boundsA, Rect boundsB, bool above, Color barColor)
        {
            if (mFamilyTopLevelWin != null)
            {
                Rect left = boundsA;
                Rect right = boundsB;

                // Arguments are swapped so left is always the higher of the two rectangles.
                if (left.TopLeft.y > right.TopLeft.y)
                {
                    return ConnectBounds(right, left, above, barColor);
                }

                bool validConnect = true;
                float xCorrect = 0;
                Rect intersection = Rect.Empty;
                // Different rows: two corners joined by a horizontal bar form an elbow from the
                // upper rectangle down to the lower one, and the corner images are chosen by which
                // side the lower rectangle is on.
                if (left.TopLeft.y < right.TopLeft.y)
                {
                    UIImage leftCornerImage = (left.TopLeft.x < right.TopLeft.x) ? CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT : CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT;
                    UIImage rightCornerImage = (left.TopLeft.x < right.TopLeft.x) ? CONNECTOR_IMAGE_CORNER_TOP_RIGHT : CONNECTOR_IMAGE_CORNER_TOP_LEFT;

                    float step = left.TopLeft.x + left.Width / 2;
                    float step2 = right.TopLeft.x + right.Width / 2;

                    // Rectangles with the same left edge only need a straight vertical line.
                    if (left.TopLeft.x != right.TopLeft.x)
                    {
                        Window leftCornerWin = this.LoadCornerPiece(leftCornerImage);
                        Window rightCornerWin = this.LoadCornerPiece(rightCornerImage);
                        leftCornerWin.ShadeColor = barColor;
                        rightCornerWin.ShadeColor = barColor;
                        if (left.TopLeft.x > right.TopLeft.x)
                        {
                            step2 = right.BottomRight.x - mDragCursorThumb.Area.Width / 2;
                        }
                        else
                        {
                            step2 = right.TopLeft.x + mDragCursorThumb.Area.Width / 2 - 6;
                        }

                        rightCornerWin.Position = new Vector2(step2 - rightCornerWin.Area.Width / 2, right.TopLeft.y - rightCornerWin.Area.Height);
                        leftCornerWin.Position = new Vector2(step - leftCornerWin.Area.Width / 2, rightCornerWin.Area.TopLeft.y - leftCornerWin.Area.Height) + 5;

                        this.mFamilyTopLevelWin.AddChild(rightCornerWin);
                        this.mFamilyTopLevelWin.AddChild(leftCornerWin);

                        Rect leftCornerBounds = leftCornerWin.Area;
                        {
                            Rect rightCornerBounds = rightCornerWin.Area;
                            // Trial bars (test mode creates and disposes them) are checked against
                            // the bars already placed; each overlap raises both corners by
                            // HORIZONTAL_BAR_INC. Example: one overlap leaves xCorrect at -7, so
                            // the corners end 7 pixels higher.
                            while (validConnect)
                            {
                                validConnect = false;
                                intersection = ConnectBoundsH(leftCornerBounds, rightCornerBounds, (left.TopLeft.x > right.TopLeft.x), true, barColor);
                                if (intersection == Rect.Empty)
                                {
                                    break;
                                }

                                {
                                    foreach (Rect area in this.mHorizontalConnectorAreas)
                                    {
                                        Rect overlap;
                                        validConnect = Rect.Intersect(out overlap, intersection, area);
                                        if (validConnect)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (validConnect == true)
                                {
                                    xCorrect -= HORIZONTAL_BAR_INC;
                                    leftCornerBounds.TopLeft = new Vector2(leftCornerBounds.TopLeft.x, leftCornerBounds.TopLeft.y - HORIZONTAL_BAR_INC);
                                    leftCornerBounds.BottomRight = new Vector2(leftCornerBounds.BottomRight.x, leftCornerBounds.BottomRight.y - HORIZONTAL_BAR_INC);

                                    rightCornerBounds.TopLeft = new Vector2(rightCornerBounds.TopLeft.x, rightCornerBounds.TopLeft.y - HORIZONTAL_BAR_INC);
                                    rightCornerBounds.BottomRight = new Vector2(rightCornerBounds.BottomRight.x, rightCornerBounds.BottomRight.y - HORIZONTAL_BAR_INC);
                                }
                            }
                        }

                        leftCornerWin.Position = new Vector2(leftCornerWin.Position.x, leftCornerWin.Position.y + xCorrect);
                        rightCornerWin.Position = new Vector2(rightCornerWin.Position.x, rightCornerWin.Position.y + xCorrect);

                        // Add pixels to the x if this is not targeted against itself
                        Rect bounds = leftCornerWin.Area;
                        bounds.TopLeft = new Vector2(bounds.TopLeft.x + 1, bounds.TopLeft.y);
                        bounds.BottomRight = new Vector2(bounds.BottomRight.x + 1, bounds.BottomRight.y);
                        Rect leftBounds = new Rect();
                        leftBounds.TopLeft = new Vector2(left.TopLeft.x + 1, left.TopLeft.y);
                        leftBounds.BottomRight = new Vector2(left.BottomRight.x + 1, left.BottomRight.y);
                        // A vertical piece joins the left corner to the upper rectangle.
                        this.ConnectBoundsV(bounds, leftBounds, barColor);

                        // The right corner only needs its own vertical extension when the bar was
                        // raised away from its first position.
                        if (xCorrect != 0)
                        {
                            bounds = rightCornerWin.Area;
                            bounds.TopLeft = new Vector2(bounds.TopLeft.x + 5, bounds.TopLeft.y);
                            bounds.BottomRight = new Vector2(bounds.BottomRight.x + 5, bounds.BottomRight.y);
                            this.ConnectBoundsV(bounds, right, barColor);
                        }

                        Rect firstPoint = leftCornerWin.Area;
                        firstPoint.TopLeft = new Vector2(firstPoint.TopLeft.x, firstPoint.BottomRight.y);
                        Rect lastPoint = rightCornerWin.Area;
                        lastPoint.BottomRight = new Vector2(lastPoint.BottomRight.x, lastPoint.TopLeft.y);

                        // The real bar runs from the bottom of the left corner to the top of the
                        // right corner, and its area is recorded so later bars avoid it.
                        intersection = ConnectBoundsH(firstPoint, lastPoint, (left.TopLeft.x > right.TopLeft.x), false, barColor);

                        if (intersection != Rect.Empty)
                        {
                            this.mHorizontalConnectorAreas.Add(intersection);
                        }
                        return intersection;
                    }
                    else
                    {
                        return ConnectBoundsV(left, right, barColor);
                    }

                }
                else if (left.TopLeft.x > right.TopLeft.x)
                {
                    // Same row: arguments are swapped so left is the leftmost rectangle.
                    return ConnectBounds(right, left, above, barColor);
                }
                else
                {
                    //They are in the same Y level, this makes it easy. Check X
                    Window leftCornerWin = (above) ? this.LoadCornerPiece(CONNECTOR_IMAGE_CORNER_TOP_LEFT) : this.LoadCornerPiece(CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT);
                    Window rightCornerWin = (above) ? this.LoadCornerPiece(CONNECTOR_IMAGE_CORNER_TOP_RIGHT) : this.LoadCornerPiece(CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT);

                    leftCornerWin.ShadeColor = barColor;
                    rightCornerWin.ShadeColor = barColor;

                    // Above, the corners sit on top of the thumbnails with one pixel of overlap;
                    // below, they start one pixel inside the bottom edge.
                    float finalY = (above == true) ? left.TopLeft.y - leftCornerWin.Area.Height + 1 : left.BottomRight.y - 1;

                    float firstX = left.TopLeft.x + (left.Width - leftCornerWin.Area.Width) / 2 + 4;
                    float secondX = right.TopLeft.x + (right.Width - rightCornerWin.Area.Width) / 2 - 4;

                    leftCornerWin.Position = new Vector2(firstX, finalY);
                    rightCornerWin.Position = new Vector2(secondX, finalY);

                    this.mFamilyTopLevelWin.AddChild(leftCornerWin);
                    this.mFamilyTopLevelWin.AddChild(rightCornerWin);

                    Rect leftCornerBounds = leftCornerWin.Area;
                    {
                        Rect rightCornerBounds = rightCornerWin.Area;
                        // On overlap the corner test rectangles grow, upward when above and
                        // downward when below, by HORIZONTAL_BAR_INC, and xCorrect tracks the
                        // total move.
                        while (validConnect)
                        {
                            validConnect = false;
                            intersection = ConnectBoundsH(leftCornerBounds, rightCornerBounds, above, true, barColor);
                            if (intersection == Rect.Empty)
                            {
                                break;
                            }

                            {
                                foreach (Rect area in this.mHorizontalConnectorAreas)
                                {
                                    Rect overlap;
                                    validConnect = Rect.Intersect(out overlap, intersection, area);
                                    if (validConnect)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (validConnect)
                            {
                                if (above)
                                {
                                    xCorrect -= HORIZONTAL_BAR_INC;
                                    leftCornerBounds.TopLeft = new Vector2(leftCornerBounds.TopLeft.x, leftCornerBounds.TopLeft.y - HORIZONTAL_BAR_INC);
                                    rightCornerBounds.TopLeft = new Vector2(rightCornerBounds.TopLeft.x, rightCornerBounds.TopLeft.y - HORIZONTAL_BAR_INC);
                                }
                                else
                                {
                                    xCorrect += HORIZONTAL_BAR_INC;
                                    leftCornerBounds.BottomRight = new Vector2(leftCornerBounds.BottomRight.x, leftCornerBounds.BottomRight.y + HORIZONTAL_BAR_INC);
                                    rightCornerBounds.BottomRight = new Vector2(rightCornerBounds.BottomRight.x, rightCornerBounds.BottomRight.y + HORIZONTAL_BAR_INC);
                                }
                            }
                        }
                        // If the bar had to move, both corners are moved by xCorrect and vertical
                        // pieces fill the gap back to their original height.
                        if (leftCornerBounds != leftCornerWin.Area)
                        {
                            leftCornerWin.Position = new Vector2(firstX, finalY + xCorrect);
                            rightCornerWin.Position = new Vector2(secondX, finalY + xCorrect);

                            {
                                Rect bounds = leftCornerWin.Area;
                                bounds.TopLeft = new Vector2(bounds.TopLeft.x - 4, finalY);
                                bounds.BottomRight = new Vector2(bounds.BottomRight.x - 4, finalY);
                                ConnectBoundsV(bounds, leftCornerWin.Area, barColor);
                            }
                            {
                                Rect bounds = rightCornerWin.Area;
                                bounds.TopLeft = new Vector2(bounds.TopLeft.x + 5, finalY);
                                bounds.BottomRight = new Vector2(bounds.BottomRight.x + 5, finalY);
                                ConnectBoundsV(bounds, rightCornerWin.Area, barColor);
                            }
                        }

                        // The final bar spans the grown corner rectangles, aligned to their top or
                        // bottom edge.
                        intersection = ConnectBoundsH(leftCornerBounds, rightCornerBounds, above, false, barColor);
                    }

                    if (intersection != Rect.Empty)
                    {
                        this.mHorizontalConnectorAreas.Add(intersection);
                    }

                    return intersection;
                }
            }
            return Rect.Empty;
        }

        /// <summary>
        /// Draws one vertical piece between two rectangles. The copies are swapped so A is the
        /// upper one, and the piece is centered on A's width and runs from A's bottom to B's top.
        /// Returns its area, or Rect.Empty when the gap is not positive and nothing is added.
        /// </summary>
        private Rect ConnectBoundsV(Rect boundsAParam, Rect boundsBParam, Color barColor)
        {
            Rect boundsA;
            Rect boundsB;
            boundsA = new Rect(boundsAParam.TopLeft, boundsAParam.BottomRight);
            boundsB = new Rect(boundsBParam.TopLeft, boundsBParam.BottomRight);
            Rect lastWinBounds = Rect.Empty;
            if (mFamilyTopLevelWin != null)
            {
                if (boundsA.BottomRight.y > boundsB.TopLeft.y)
                {
                    boundsA.Set(boundsBParam.TopLeft.x, boundsBParam.TopLeft.y, boundsBParam.BottomRight.x, boundsBParam.BottomRight.y);
                    boundsB.Set(boundsAParam.TopLeft.x, boundsAParam.TopLeft.y, boundsAParam.BottomRight.x, boundsAParam.BottomRight.y);
                }

                Rect intersect;
                Rect.Intersect(out intersect, boundsA, boundsB);

                Window lastWin = LoadStraightPiece(CONNECTOR_IMAGE_VERTICAL);
                lastWin.ShadeColor = barColor;
                float x = boundsA.TopLeft.x + (boundsA.Width - lastWin.Area.Width) / 2;
                float y = boundsA.BottomRight.y;
                lastWin.Position = new Vector2(x, y);
                float height = boundsB.TopLeft.y - boundsA.BottomRight.y;

                if (height > 0)
                {
                    Rect windowBounds = lastWin.Area;
                    windowBounds.Height = height;
                    lastWin.Area = windowBounds;
                    mFamilyTopLevelWin.AddChild(lastWin);
                    lastWinBounds = lastWin.Area;
                }
            }
            return lastWinBounds;
        }
        // This function connects two bounds with the most efficient horizontal and vertical line connectors
        private Rect ConnectBoundsH(Rect boundsA, Rect boundsB, bool alignTop, bool test, Color barColor)
        {
            Rect lastWinBounds = Rect.Empty;
            if (mFamilyTopLevelWin != null)
            {
                if (boundsA.TopLeft.x > boundsB.TopLeft.x)
                {
                    return ConnectBoundsH(boundsB, boundsA, alignTop, test, barColor);
                }
                else
                {
                    Window lastWin = LoadStraightPiece(CONNECTOR_IMAGE_HORIZONTAL);
                    lastWin.ShadeColor = barColor;
                    float x = boundsA.BottomRight.x;
                    float y = (alignTop == true) ? boundsA.TopLeft.y + 1 : boundsA.BottomRight.y - lastWin.Area.Height - 1;

                    lastWin.Position = new Vector2(x, y);
                    float width = boundsB.TopLeft.x - boundsA.BottomRight.x;

                    if (width > 0)
                    {
                        Rect windowBounds = lastWin.Area;
                        windowBounds.Width = width + 2;
                        lastWin.Area = windowBounds;
                        lastWinBounds = lastWin.Area;

                        if (test == false)
                        {
                            mFamilyTopLevelWin.AddChild(lastWin);
                        }
                        else
                        {
                            lastWin.Dispose();
                        }
                    }
                }
            }
            return lastWinBounds;
        }

        /// <summary>
        /// Removes links that break IsValidRelationship for every household sim: a spouse, parents,
        /// children, and then siblings. The parent and child checks pass the relative first, so the
        /// relative takes the parent or child role named in the call.
        /// </summary>
        private void ValidateFamily()
        {
            foreach (ISimDescription desc in Responder.Instance.CASModel.GetSimsInHousehold())
            {
                if (desc.CASGenealogy.ISpouse != null && !IsValidRelationship(desc.CASGenealogy.ISpouse.IMiniSimDescription,
                                                                                desc, 
                                                                                RelationshipType.Spouse))
                {
                    desc.CASGenealogy.RemoveDirectRelation(desc.CASGenealogy.ISpouse);
                }

                foreach (IGenealogy info in desc.CASGenealogy.IParents)
                {
                    if (!IsValidRelationship(info.IMiniSimDescription, desc, RelationshipType.Parent))
                    {
                        desc.CASGenealogy.RemoveDirectRelation(info);
                    }
                }
                foreach (IGenealogy info in desc.CASGenealogy.IChildren)
                {
                    if (!IsValidRelationship(info.IMiniSimDescription, desc, RelationshipType.Child))
                    {
                        desc.CASGenealogy.RemoveDirectRelation(info);
                    }
                }
                foreach (IGenealogy info in desc.CASGenealogy.ISiblings)
                {
                    if (!IsValidRelationship(info.IMiniSimDescription, desc, RelationshipType.Sibling))
                    {
                        // For an invalid sibling that shares a parent with desc, desc's first
                        // parent decides the side: if that parent is not a valid parent of desc
                        // the link is removed from desc, otherwise it is removed from the
                        // sibling's side.
                        bool canChange = false;

                        foreach(IGenealogy parent in desc.CASGenealogy.IParents)
                        {
                            if (parent.IChildren.Contains(info))
                            {
                                canChange = true;
                                break;
                            }
                        }
                        if (canChange)
                        {
                            if (!IsValidRelationship(desc.CASGenealogy.IParents[0].IMiniSimDescription, 
                                                            desc, RelationshipType.Parent))
                            {
                                desc.CASGenealogy.RemoveDirectRelation(info);
                            }
                            else
                            {
                                info.RemoveDirectRelation(desc.CASGenealogy);
                            }
                        }
                        else
                        {
                            desc.CASGenealogy.RemoveDirectRelation(info);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears all thumbnails, connectors and records, then rebuilds the tree from the current
        /// genealogy.
        /// </summary>
        private void RefreshFamily()
        {
            this.mFamilyTopLevelWin.DestroyAllChildren();
            mHorizontalConnectorAreas.Clear();
            mFamilySims.Clear();

            foreach (ISimDescription desc in Responder.Instance.CASModel.GetSimsInHousehold())
            {
                mFamilySims.Add(new SimTreeInfo(desc));
            }

            // An empty household shows the no-sims instruction text and draws nothing.
            if (mFamilySims.Count == 0)
            {
                mInstructionsText.Caption = "(" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAF/InstructionsText:NoSims") + ")";
                return;
            }

            mInstructionsText.Caption = "(" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAF/InstructionsText:Sims") + ")";


            {
                // Orders the sims so each one is directly followed by its spouse; Contains
                // compares records by sim, so a spouse that was already queued is not added again.
                List<SimTreeInfo> marriedTable = new List<SimTreeInfo>();
                foreach (SimTreeInfo desc in mFamilySims)
                {
                    if (marriedTable.Contains(desc) == false)
                    {
                        marriedTable.Add(desc);
                        {
                            if (desc.mSimDescription.CASGenealogy.ISpouse != null)
                            {
                                marriedTable.Add(this.GetSimTreeInfo(desc.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription));
                            }
                        }
                    }
                }

                List<SimTreeInfo> layoutTable = new List<SimTreeInfo>();
                {
                    float x = 0;
                    {
                        float y = 0;
                        {
                            Rect bounds = new Rect(0, 0, 0, 0);
                            {
                                // Each pass takes the next root using the parent preference and,
                                // if it is undrawn, lays out its family to the right of everything
                                // drawn so far.
                                while (marriedTable.Count > 0)
                                {
                                    SimTreeInfo root = this.FindNextRoot(marriedTable);

                                    marriedTable.Remove(root);
                                    if (root.mbDrawn == false)
                                    {
                                        layoutTable.Add(root);

                                        // The starting row follows age: elders at row 0, young
                                        // adults and adults at row 1, younger sims at row 2.
                                        if (root.mSimDescription.Elder)
                                        {
                                            y = 0;
                                        }
                                        else if (root.mSimDescription.YoungAdultOrAbove)
                                        {
                                            y = Y_DIST_BETWEEN_THUMBS + mDragCursorThumb.Area.Height;
                                        }
                                        else
                                        {
                                            y = Y_DIST_BETWEEN_THUMBS + mDragCursorThumb.Area.Height;
                                            y *= 2;
                                        }

                                        List<SimTreeInfo> siblings = new List<SimTreeInfo>();
                                        siblings.Add(root);

                                        {
                                            Rect childReturnRect = RecurseLayoutDescendants(root, x, y);
                                            bounds = Rect.Union(bounds, childReturnRect);
                                        }
                                        // The next block starts where the last one ended, and
                                        // root's sibling group is laid out after it.
                                        x = bounds.BottomRight.x;
                                        List<IGenealogy> siblings1 = root.mSimDescription.CASGenealogy.ISiblings;
                                        if (siblings1.Count > 0)
                                        {
                                            {
                                                Rect childReturnRect = this.RecurseLayoutSiblings(x, y, siblings1);
                                                bounds = Rect.Union(bounds, childReturnRect);
                                            }
                                            x = bounds.BottomRight.x;
                                        }

                                        {
                                            foreach (IGenealogy gene in siblings1)
                                            {
                                                siblings.Add(GetSimTreeInfo(gene.IMiniSimDescription));
                                            }
                                        }

                                        List<SimTreeInfo> tmp = siblings;
                                        while (siblings.Count > 0)
                                        {
                                            SimTreeInfo info = siblings[0];
                                            siblings.RemoveAt(0);

                                            // With minX set to the sim's own left edge, the probe,
                                            // which starts one thumbnail width further left, can
                                            // only run when the sim's dependents reach left of it,
                                            // so this pass mainly pulls descendants toward their
                                            // parents.
                                            if (CompactLayout(info.mWin.Area.TopLeft.x, info))
                                            {
                                                siblings = tmp;
                                            }
                                        }

                                        // Bounds are recomputed over every drawn thumbnail, so the
                                        // next root starts right of everything placed so far.
                                        bounds = root.mWin.Area;
                                        {
                                            foreach (SimTreeInfo desc in mFamilySims)
                                            {
                                                if (desc.mWin != null)
                                                {
                                                    bounds = Rect.Union(bounds, desc.mWin.Area);
                                                }
                                            }
                                        }
                                        x = bounds.BottomRight.x;
                                    }
                                }
                            }

                            // Each root family from layoutTable is then slid left as far as free
                            // space allows.
                            List<SimTreeInfo> tmpList = layoutTable;
                            while (layoutTable.Count > 0)
                            {
                                SimTreeInfo curFamily = layoutTable[0];
                                layoutTable.RemoveAt(0);
                                if (CompactFamilies(curFamily))
                                {
                                    layoutTable = tmpList;
                                }
                            }

                            {
                                // Before the lines are drawn, both bounds are reset to the
                                // thumbnail area; sibling lines then set mTopBounds and marriage
                                // lines set mBottomBounds, which is why DrawChildLines, which
                                // reads both, runs last.
                                foreach (SimTreeInfo desc in mFamilySims)
                                {
                                    if (desc.mWin != null)
                                    {
                                        desc.mTopBounds = desc.mWin.Area;
                                        desc.mBottomBounds = desc.mWin.Area;
                                    }
                                }
                            }

                            DrawSiblingLines();
                            DrawMarriageLines();
                            DrawChildLines();
                            // The union of all child windows is measured, every window is shifted
                            // so that union starts at the origin, and then all of them are
                            // centered inside the family window together.
                            Rect offset = Rect.Empty;
                            {
                                uint ndx = 0;
                                {
                                    WindowBase win = mFamilyTopLevelWin.GetChildByIndex(ndx);
                                    while (win != null)
                                    {
                                        FindBounds(win, ref offset);
                                        win = mFamilyTopLevelWin.GetChildByIndex(++ndx);
                                    }
                                }

                                ndx = 0;
                                {
                                    WindowBase win = mFamilyTopLevelWin.GetChildByIndex(ndx);
                                    while (win != null)
                                    {
                                        win.Position = win.Area.TopLeft - offset.TopLeft;
                                        win = mFamilyTopLevelWin.GetChildByIndex(++ndx);
                                    }
                                }

                                ndx = 0;
                                {
                                    WindowBase win = mFamilyTopLevelWin.GetChildByIndex(ndx);
                                    while (win != null)
                                    {
                                        CenterAllChildren(mFamilyTopLevelWin, win, offset);
                                        win = mFamilyTopLevelWin.GetChildByIndex(++ndx);
                                    }
                                }

                            }



                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the dialog with the two sims and shows only the options valid for their ages,
        /// packed into buttons 1 to 4 in order. Housemates is preselected unless a button matches
        /// the current link. Example: two human young adults get Sibling, Spouse, Fiance and
        /// Boyfriend/Girlfriend on buttons 1 to 4.
        /// </summary>
        private void ShowAddRelationshipDialog(CAFThumb sim1Thumb, CAFThumb sim2Thumb)
        {
            mAddRelationshipSimThumb1.SimDescription = sim1Thumb.SimDescription;
            mAddRelationshipSimThumb2.SimDescription = sim2Thumb.SimDescription;
            Text txt1 = mAddRelationshipOther1Button.GetChildByID(1, false) as Text;
            Text txt2 = mAddRelationshipOther2Button.GetChildByID(1, false) as Text;
            Text txt3 = mAddRelationshipOther3Button.GetChildByID(1, false) as Text;
            Text txt4 = mAddRelationshipOther4Button.GetChildByID(1, false) as Text;
            RelationshipType currentRelationship = GetRelationship(sim1Thumb.SimDescription, sim2Thumb.SimDescription);
            mAddRelationshipOther1Button.Visible = false;
            mAddRelationshipOther2Button.Visible = false;
            mAddRelationshipOther3Button.Visible = false;
            mAddRelationshipOther4Button.Visible = false;
            mAddRelationshipHousematesButton.Selected = true;
            // Parent and Child exclude Sibling and Spouse, because each needs differing ages with
            // sim1 or sim2 an adult or elder, so the else-if chain does not hide a valid option.
            if (IsValidRelationship(sim1Thumb.SimDescription, sim2Thumb.SimDescription, RelationshipType.Parent))
            {
                mAddRelationshipOther1Button.Tag = RelationshipType.Parent;
                txt1.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:Parent");
                mAddRelationshipOther1Button.Visible = true;
                if (currentRelationship == RelationshipType.Parent)
                {
                    mAddRelationshipHousematesButton.Selected = false;
                    mAddRelationshipOther1Button.Selected = true;
                }
            }
            else if (IsValidRelationship(sim1Thumb.SimDescription, sim2Thumb.SimDescription, RelationshipType.Child))
            {
                mAddRelationshipOther1Button.Tag = RelationshipType.Child;
                txt1.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:Child");
                mAddRelationshipOther1Button.Visible = true;
                if (currentRelationship == RelationshipType.Child)
                {
                    mAddRelationshipHousematesButton.Selected = false;
                    mAddRelationshipOther1Button.Selected = true;
                }
            }
            else
            {
                // processNext records whether button 1 is taken by Sibling, which pushes the
                // partner options along to buttons 2 to 4.
                bool processNext = false;
                if (IsValidRelationship(sim1Thumb.SimDescription, sim2Thumb.SimDescription, RelationshipType.Sibling))
                {
                    mAddRelationshipOther1Button.Tag = RelationshipType.Sibling;
                    txt1.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:Sibling");
                    mAddRelationshipOther1Button.Visible = true;
                    if (currentRelationship == RelationshipType.Sibling)
                    {
                        mAddRelationshipHousematesButton.Selected = false;
                        mAddRelationshipOther1Button.Selected = true;
                    }
                    processNext = true;
                }
                if (IsValidRelationship(sim1Thumb.SimDescription, sim2Thumb.SimDescription, RelationshipType.Spouse))
                {
                    // Captions come from sim1's gender, and non-human pairs get the mate caption
                    // with no fiance or boyfriend/girlfriend options.
                    bool isHuman = sim1Thumb.SimDescription.IsHuman;
                    string tag = (isHuman) ? "Ui/Caption/CAF/AddRelationship:Spouse" : "Ui/Caption/CAF/AddRelationship:PetMate";
                    if (processNext)
                    {
                        mAddRelationshipOther2Button.Tag = RelationshipType.Spouse;
                        txt2.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, tag);
                        mAddRelationshipOther2Button.Visible = true;
                        if (currentRelationship == RelationshipType.Spouse)
                        {
                            mAddRelationshipHousematesButton.Selected = false;
                            mAddRelationshipOther2Button.Selected = true;
                        }

                        if (isHuman)
                        {
                            mAddRelationshipOther3Button.Tag = RelationshipType.Fiancee;
                            txt3.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:Fiance");
                            mAddRelationshipOther3Button.Visible = true;
                            if (currentRelationship == RelationshipType.Fiancee)
                            {
                                mAddRelationshipHousematesButton.Selected = false;
                                mAddRelationshipOther3Button.Selected = true;
                            }

                            mAddRelationshipOther4Button.Tag = RelationshipType.BGFriend;
                            txt4.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:BFriend");
                            mAddRelationshipOther4Button.Visible = true;
                            if (currentRelationship == RelationshipType.BGFriend)
                            {
                                mAddRelationshipHousematesButton.Selected = false;
                                mAddRelationshipOther4Button.Selected = true;
                            }
                        }
                    }
                    else
                    {
                        mAddRelationshipOther1Button.Tag = RelationshipType.Spouse;
                        txt1.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, tag);
                        mAddRelationshipOther1Button.Visible = true;
                        if (currentRelationship == RelationshipType.Spouse)
                        {
                            mAddRelationshipHousematesButton.Selected = false;
                            mAddRelationshipOther1Button.Selected = true;
                        }
                        if (isHuman)
                        {
                            mAddRelationshipOther2Button.Tag = RelationshipType.Fiancee;
                            txt2.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:Fiance");
                            mAddRelationshipOther2Button.Visible = true;

                            if (currentRelationship == RelationshipType.Fiancee)
                            {
                                mAddRelationshipHousematesButton.Selected = false;
                                mAddRelationshipOther2Button.Selected = true;
                            }

                            mAddRelationshipOther3Button.Tag = RelationshipType.BGFriend;
                            txt3.Caption = Responder.Instance.LocalizationModel.LocalizeString(sim1Thumb.SimDescription.IsFemale, "Ui/Caption/CAF/AddRelationship:BFriend");
                            mAddRelationshipOther3Button.Visible = true;
                            if (currentRelationship == RelationshipType.BGFriend)
                            {
                                mAddRelationshipHousematesButton.Selected = false;
                                mAddRelationshipOther3Button.Selected = true;
                            }
                        }
                    }
                }
            }

            mAddRelationshipDialogWin.Visible = true;

            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Hides the dialog and plays the close sound.
        /// </summary>
        private void HideAddRelationshipDialog()
        {
            mAddRelationshipDialogWin.Visible = false;
            Audio.StartSound("ui_hardwindow_close");
        }

        /// <summary>
        /// Deregisters the two drag cursors registered in Init before the base window is disposed.
        /// </summary>
        public override void Dispose()
        {
            UIManager.DeRegisterWindowCursor(kDragCursorID);
            UIManager.DeRegisterWindowCursor(kInvalidDragCursorID);

            base.Dispose();
        }
    }
}
