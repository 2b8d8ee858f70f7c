/*
 * Implements one column header of a TableContainer. PreInit loads the header layout and looks up
 * the header button, sort arrows and image child. Init hooks the button's click and wheel events,
 * and InitColumn, run on InitComplete, applies the localized caption, tooltip and sortable state.
 * When the column's area or layout name changes, the parent table's grid size or content type is
 * marked dirty. Header clicks go to the parent's sort delegate or its built-in Sort, keyed by
 * ColumnNumber. Sort and NoSort toggle the arrows, while ColumnNumber and Center pick the header
 * background image.
 */
using System;
using Sims3.UI;

using Sims3.SimIFace;

namespace Sims3.UI
{
    public class ColumnControl : Window
    {
        /// <summary>
        /// Name of the UI layout PreInit loads into this window; a subclass can override it to load
        /// a different header layout.
        /// </summary>
        protected virtual string ColumControlLayoutName
        {
            get { return ("ColumnControl"); }
        }
        
        private enum ControlIDs : int
        {
            HeaderButton = 0x05D16481,
            SortDown     = 0x05D16482,
            SortUp       = 0x05D16483,
            Image        = 0x05D16484,
        }
     
        
        // Fields
        //
        private Button mHeaderButton;
        /// <summary>
        /// Arrow windows driven by Sort: mSortDown shows for true, mSortUp for false, and NoSort
        /// hides both.
        /// </summary>
        private Window mSortUp;
        private Window mSortDown;

	    private Button mImage;
	    
        /// <summary>
        /// Backing value of Sortable; the header button is enabled only while it is true.
        /// </summary>
        private bool mbSortable;
        
        /// <summary>
        /// Optional header background keys; any left equal to ResourceKey.kInvalidResourceKey makes
        /// ColumnNumber and Center fall back to the built-in sortbar PNGs.
        /// </summary>
        public ResourceKey WholeImageResourceKeyOverride;
        public ResourceKey MiddleImageResourceKeyOverride;
        public ResourceKey LeftImageResourceKeyOverride;
        public ResourceKey RightImageResourceKeyOverride;

        private string mLayoutName;
        private string mImageName = null;
        private string mHeaderCaptionId;
        private string mHeaderTooltipTextId;

        /// <summary>
        /// Stays -1 until assigned, and OnSort ignores clicks while the number is negative.
        /// </summary>
        private int mColumnNumber = -1;
        /// <summary>
        /// Last area size seen by OnAreaChange, so the parent grid is flagged only on a real size
        /// change.
        /// </summary>
        private float mWidth;
        private float mHeight;

        // Methods
        //
        public ColumnControl(uint winHandle)
            : base(winHandle)
        {
        }
         
        public override void PreInit()
        {
            // PreInit has to run before Init and the property setters, because they all
            // dereference the children looked up here.
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(ColumControlLayoutName, 0);
            UIManager.LoadLayoutAndAddToWindow(layoutKey, this);

            mHeaderButton = GetChildByID((uint)ControlIDs.HeaderButton, true) as Button;
            mSortDown = GetChildByID((uint)ControlIDs.SortDown, true) as Window;
            mSortUp = GetChildByID((uint)ControlIDs.SortUp, true) as Window;
		    mImage = GetChildByID((uint)ControlIDs.Image, true) as Button;
		    // An empty name means no image has been loaded; the ImageName setter never loads
		    // anything for an empty value.
		    mImageName = "";     
        }


        public override void Init()
        {
            // In the designer, the click and InitComplete handlers are removed first so a repeated
            // Init does not attach them twice; removing a handler that was never attached has no
            // effect.
            if (UIManager.IsRunningDesigner)
            {
                mHeaderButton.Click -= OnSort;
                InitComplete -= InitColumn;
            }
            mHeaderButton.Click += OnSort;
            mHeaderButton.MouseWheel += OnMouseWheel;
            InitComplete += InitColumn;
        }

        private void InitColumn()
        {
            // Init from designer values 
            mHeaderButton.Caption = Localize(HeaderCaptionId);
            mHeaderButton.TooltipText = Localize(HeaderTooltipTextId);
            // A non-sortable column gets a disabled header button, so OnSort cannot fire for it.
            mHeaderButton.Enabled = Sortable;

            // In the designer, the handler is run once directly so the current size is recorded
            // and the parent grid flagged without waiting for an area change.
            if(UIManager.IsRunningDesigner)
            {
                AreaChange -= OnAreaChange;
                OnAreaChange(this, null);
            }
            AreaChange += OnAreaChange;
        }

        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            // Only a TableContainer parent is told about resizes; with any other parent the cached
            // size is not updated. For example, growing from 100 to 120 wide sets GridSizeDirty
            // once, and a later event still at 120 does nothing.
            TableContainer parent = Parent as TableContainer;
            if (parent != null)
            {
                if ((mWidth != this.Area.Width) || (mHeight != this.Area.Height))
                {
                    parent.GridSizeDirty = true;

                    mWidth = this.Area.Width;
                    mHeight = this.Area.Height;
                }
            }
        }

        [DesignerEditable(0x05D16473)]
        public string HeaderCaptionId
        {
            get
            {
                return (mHeaderCaptionId);
            }
            
            set
            {
                if (mHeaderCaptionId != value)
                {
                    // "none" clears the caption and stores an empty id instead of being localized.
                    if(value=="none")
					{
						mHeaderButton.Caption = "";
						mHeaderCaptionId = "";
						return;
					}
                    mHeaderButton.Caption = Localize(value);
                    mHeaderCaptionId = value;
                }
            }
        }

        [DesignerEditable(0x05D16474)]
        public string HeaderTooltipTextId
        {
            get
            {
                return (mHeaderTooltipTextId);
            }
            
            set
            {
                if (mHeaderTooltipTextId!= value)
                {
                    mHeaderButton.TooltipText = Localize(value);
                    mHeaderTooltipTextId = value;
                }
            }
        }
        
        [DesignerEditable(0x05D16472)]
        public string LayoutName
        {
            get
            {
                return (mLayoutName);
            }
            
            set
            {
                // A new layout name marks the parent table's content type dirty; setting the same
                // name again does nothing.
                if (mLayoutName != value)
                {
		            mLayoutName = value;
                    TableContainer tableParent = Parent as TableContainer;
                    if (tableParent != null)
                    {
                        tableParent.GridContentTypeDirty = true;
                    }
                }
            }
        }        

        [DesignerEditable(0x05D16475)]
        public bool Sortable
        {
            get
            {
                return (mbSortable);
            }
            
            set
            {
                if (mbSortable != value)
                {
                    mHeaderButton.Enabled = value;   
                }
                mbSortable = value;
            }
        }
               
        [DesignerEditable(0x05D16476)]
        public string ImageName
        {
		    get
		    {
			    return (mImageName); 
		    }
		    set
            {

			    if (mImageName != value)
			    {
				    // An empty name leaves the image already drawn in place but is still stored as
				    // the current name.
				    if(value != "")
				    {
					    StdDrawable sd = mImage.Drawable as StdDrawable;
					    // Loads the PNG named by value into the normal state of the image button's
					    // drawable, then invalidates the button so it redraws.
					    sd[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(value, 0));
					    mImage.Invalidate();
				    }
			    }
			    mImageName = value;
		    }
        }

        public int ColumnNumber
        {
            get { return mColumnNumber; }
            set
            {
                mColumnNumber = value;
                StdDrawable drawable = mHeaderButton.Drawable as StdDrawable;
                if (drawable != null)
                {
                    ResourceKey headerKey;
                    // Column 0 gets the whole-bar image and every other column gets the right-edge
                    // image, each taken from its override when one is set.
                    if (value == 0)
                    {
                        headerKey = (WholeImageResourceKeyOverride == ResourceKey.kInvalidResourceKey) ? ResourceKey.CreatePNGKey("glb_sortbar_whole_r2", 0) : WholeImageResourceKeyOverride;
                    }
                    else
                    {
                        headerKey = (RightImageResourceKeyOverride == ResourceKey.kInvalidResourceKey) ? ResourceKey.CreatePNGKey("glb_sortbar_right_r2", 0) : RightImageResourceKeyOverride;
                    }
                    drawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(headerKey);
                }
            }
        }
        /// <summary>
        /// Only true changes anything: column 0 then gets the left-edge image and other columns the
        /// middle image. Because this reads ColumnNumber and the ColumnNumber setter replaces the
        /// image, Center has to be set after ColumnNumber.
        /// </summary>
        public bool Center
        {
            set
            {
                if(value)
                {
                    StdDrawable drawable = mHeaderButton.Drawable as StdDrawable;
                    if (drawable != null)
                    {
                        ResourceKey headerKey;
                        if (ColumnNumber == 0)
                        {
                            headerKey = (LeftImageResourceKeyOverride == ResourceKey.kInvalidResourceKey) ? ResourceKey.CreatePNGKey("glb_sortbar_left_r2", 0) : LeftImageResourceKeyOverride;
                        }
                        else
                        {
                            headerKey = (MiddleImageResourceKeyOverride == ResourceKey.kInvalidResourceKey) ? ResourceKey.CreatePNGKey("glb_sortbar_middle_r2", 0) : MiddleImageResourceKeyOverride;
                        }
                        drawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(headerKey);
                    }
                }
            }
        }

        /// <summary>
        /// With a Responder, a null id becomes empty and any other id goes through its localization
        /// model. Without one, the id is looked up in a new LocalizedStringService, and the raw id
        /// is returned when the lookup yields null or empty text; a null id stays null.
        /// </summary>
        private string Localize(string instring)
        {
            if (Responder.Instance != null)
            {
                return ((instring == null) ? "" : Responder.Instance.LocalizationModel.LocalizeString(instring));
            }
            else
            {
                if (instring != null)
                {
                    LocalizedStringService lss = new LocalizedStringService();
                    string s = null;
                    if (lss != null)
                    {
                        s = lss.GetLocalizedString(instring);
                        if (s != null && s.Length > 0) return s;
                    }
                }
                return instring;
            }
        }

        public bool Sort
        {
            set
            {
                if (!Sortable)
                {
                    NoSort();
                    return;
                }

                // A non-sortable column shows neither arrow, whatever value is passed.
                mSortUp.Visible = !value;
                mSortDown.Visible = value;
            }
        }

        public void NoSort()
        {
            mSortUp.Visible = false;
            mSortDown.Visible = false;
        }

        private void OnSort(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // A negative number means the column has not been numbered yet, so the click is
            // ignored.
            if (ColumnNumber >= 0)
            {
                TableContainer parent = Parent as TableContainer;
                if (parent != null)
                {
                    // With no custom delegate, the table is made sortable and sorts itself by this
                    // column; otherwise the delegate receives the column number and does the
                    // sorting.
                    if (parent.mSortDelegate == null)
                    {
                        parent.Sortable = true;
                        parent.Sort(ColumnNumber);
                    }
                    else
                    {
                        parent.mSortDelegate(ColumnNumber);
                    }
                }
            }
        }

        private void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Wheel events over the header are passed on to the parent table, so scrolling works
            // there too.
            TableContainer parent = Parent as TableContainer;
            if (parent != null)
            {
                parent.OnMouseWheelExternal(sender, eventArgs);
            }
        }
    }
}
