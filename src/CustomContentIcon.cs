/*
 * Shows a badge for where a piece of content comes from. PreInit loads the CustomContentIcon
 * layout into this window and keeps three icon sets (large, small, tiny). Within each set, it
 * shows the children whose IDs are kControlKey OR-ed with the category's custom-content or
 * expansion-pack value. ContentType, Localuser and Ep5AsBase change what is shown by hiding every
 * badge and re-showing the matching ones. Area changes pick which size set is visible from the
 * hotspot's offset in the holder.
 */
namespace Sims3.UI
{
    public class CustomContentIcon : Window
    {
        protected enum ControlID : int
        {
            Local = 0x000004,
            LargeIcons = 0x6749601,
            SmallIcons = 0x6749602,
            TinyIcons = 0x6749603,
            Hotspot = 0x6749600,
        }

        protected enum Sizes : int
        {
            Large = 0,
            Small,
            Tiny,
            Count
        }

        /// <summary>
        /// Each badge window's ID is this value OR-ed with a control or category value; for
        /// example, the local badge is kControlKey | Local.
        /// </summary>
        static uint kControlKey = 0x6749500;
        /// <summary>
        /// Thresholds on the hotspot's y offset: 21 or more uses large icons, 13 up to 21 uses
        /// small, and below 13 uses tiny.
        /// </summary>
        static float kCutoffHeight = 21.0f;
        static float kTinyCutoffHeight = 13.0f;

        private Sims3.SimIFace.CustomContent.ResourceKeyContentCategory mCategory;
        private WindowBase mHotspot;
        private WindowBase mHolder;
        private bool mLocalUser;
        /// <summary>
        /// Per-size arrays indexed by Sizes; mLocalWindows[i] is the local badge inside
        /// mIconSizes[i].
        /// </summary>
        private WindowBase[] mLocalWindows = new WindowBase[(int)Sizes.Count];
        private WindowBase[] mIconSizes = new WindowBase[(int)Sizes.Count];

        private bool mTreatEP5AsBase;
        public bool Ep5AsBase
        {
            set
            {
                if (mTreatEP5AsBase != value)
                {
                    mTreatEP5AsBase = value;
                    if (mCategory != Sims3.SimIFace.CustomContent.ResourceKeyContentCategory.None)
                        UpdateAllWindows();
                }
            }
        }

        public bool Localuser
        {
            // True when set explicitly or when the category itself is local-user content. The
            // setter refreshes only when the stored flag changes.
            get { return mLocalUser || UIUtils.ExtractCustomContentType(mCategory) == Sims3.SimIFace.CustomContent.ResourceKeyContentCategory.Localuser; }
            set
            {
                if (mLocalUser != value)
                {
                    mLocalUser = value;
                    UpdateAllWindows();
                }
            }
        }

        public Sims3.SimIFace.CustomContent.ResourceKeyContentCategory ContentType
        {
            get { return mCategory; }
            // While mLocalUser is set, a new category is stored but the badges are not refreshed
            // until UpdateAllWindows runs.
            set
            {
                if (mCategory != value)
                {
                    mCategory = value;
                    if (!mLocalUser)
                    {
                        HideAll();
                        foreach (WindowBase window in mIconSizes)
                        {
                            if(window != null)
                            {
                                WindowBase w = window.GetChildByID(kControlKey | (uint)UIUtils.ExtractCustomContentType(mCategory), false);
                                if (w != null)
                                    w.Visible = true;

                                ShowEPContentWindow(window);
                            }
                        }
                    }
                }
            }
        }

        public bool IsCustomContent
        {
            get { return mLocalUser || UIUtils.IsCustomFiltered(mCategory); }
        }

        public CustomContentIcon(uint winHandle)
            : base(winHandle)
        {
            mCategory = Sims3.SimIFace.CustomContent.ResourceKeyContentCategory.None;
            mLocalUser = false;
        }

        /// <summary>
        /// Finds the holder, hotspot and the three size sets in the loaded layout and shows the
        /// badges for the current category and local flag. It sizes once now and again on every
        /// area change.
        /// </summary>
        public override void PreInit()
        {
            Sims3.SimIFace.ResourceKey layoutKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("CustomContentIcon", 0);
            Sims3.UI.UIManager.LoadLayoutAndAddToWindow(layoutKey, this);
            mHolder = GetChildByIndex(0);
            mHotspot = mHolder.GetChildByID((uint)ControlID.Hotspot, false);

            mIconSizes[(int)Sizes.Large] = mHolder.GetChildByID((uint)ControlID.LargeIcons, false);
            mIconSizes[(int)Sizes.Small] = mHolder.GetChildByID((uint)ControlID.SmallIcons, false);
            mIconSizes[(int)Sizes.Tiny] = mHolder.GetChildByID((uint)ControlID.TinyIcons, false);

            int i = 0;
            foreach (WindowBase window in mIconSizes)
            {
                mLocalWindows[i] = window.GetChildByID(kControlKey | (uint)ControlID.Local, false);
                if (mLocalUser)
                {
                    mLocalWindows[i].Visible = true;

                    WindowBase w = window.GetChildByID(kControlKey | (uint)UIUtils.ExtractEPContentType(mCategory), false);
                    if (w != null)
                        w.Visible = true;
                }
                else
                {
                    WindowBase w = window.GetChildByID(kControlKey | (uint)UIUtils.ExtractCustomContentType(mCategory), false);
                    if (w != null)
                        w.Visible = true;

                    ShowEPContentWindow(window);
                }

                i++;
            }

            this.AreaChange += new UIEventHandler<UIAreaChangeEventArgs>(OnAreaChange);
            UpdateSize();
        }

        /// <summary>
        /// Hides children by index until GetChildByIndex returns null, which includes each set's
        /// local badge.
        /// </summary>
        private void HideAll()
        {
            foreach (WindowBase window in mIconSizes)
            {
                uint i=0;
                if (window != null)
                {
                    WindowBase w = window.GetChildByIndex(i);
                    while (w != null)
                    {
                        w.Visible = false;
                        w = window.GetChildByIndex(++i);
                    }
                }
            }
        }

        private void ShowEPContentWindow(WindowBase window)
        {
            uint epControlId = (uint)UIUtils.ExtractEPContentType(mCategory);

            // EP5 is treated as base content in this case so don't show 
            // the window since it doesn't exist (no need to have an EP5 icon)
            if (!(mTreatEP5AsBase && epControlId == (uint)Sims3.SimIFace.CustomContent.ResourceKeyContentCategory.ExpansionPack5Content))
            {
                WindowBase w = window.GetChildByID(kControlKey | epControlId, false);
                if (w != null)
                    w.Visible = true;
            }
        }

        /// <summary>
        /// Handles local-user content too, unlike the ContentType setter. For local users it shows
        /// the local badge and the expansion-pack badge but not the custom-content badge. A set
        /// whose local badge is missing is left fully hidden.
        /// </summary>
        private void UpdateAllWindows()
        {
            HideAll();
            int i = 0;
            foreach (WindowBase window in mIconSizes)
            {
                if (window != null && mLocalWindows[i] != null)
                {
                    if (mLocalUser)
                    {
                        mLocalWindows[i].Visible = true;

                        ShowEPContentWindow(window);
                    }
                    else
                    {
                        WindowBase w = window.GetChildByID(kControlKey | (uint)UIUtils.ExtractCustomContentType(mCategory), false);
                        if (w != null)
                            w.Visible = true;

                        ShowEPContentWindow(window);
                    }
                }
                i++;
            }
        }

        void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs args)
        {
            UpdateSize();
        }

        /// <summary>
        /// Height is the y position of the hotspot's origin inside the holder, found through screen
        /// coordinates. A value of 15 shows only the small set. A value of 0 or below leaves the
        /// current visibility unchanged.
        /// </summary>
        private void UpdateSize()
        {
            float height = mHolder.ScreenToWindow(mHotspot.WindowToScreen(new Sims3.SimIFace.Vector2(0, 0))).y;
            if (height > 0)
            {
                mIconSizes[(int)Sizes.Large].Visible = (height >= kCutoffHeight);
                mIconSizes[(int)Sizes.Small].Visible = (height < kCutoffHeight && height >= kTinyCutoffHeight);
                mIconSizes[(int)Sizes.Tiny].Visible = (height < kTinyCutoffHeight);
            }
        }
    }
}
