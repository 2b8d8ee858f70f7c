using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Wraps a native combo box window. Entry strings live in the native control. Per-entry tags
    /// live in a managed list stored in the base Tag, where slot 0 belongs to the whole control and
    /// slot i+1 to entry i.
    /// </summary>
    public class ComboBox : WindowBase
    {
        new internal const uint ClassId = 2941594699u;

        // Combo box events
        public event UIEventHandler<UISelectionChangeEventArgs> SelectionChange
        {
            add { UIManager.RegisterEvent<UISelectionChangeEventArgs>(this, (uint)ComboBoxEvents.kEventComboBoxSelectionChange, value); }
            remove { UIManager.DeRegisterEvent<UISelectionChangeEventArgs>(this, (uint)ComboBoxEvents.kEventComboBoxSelectionChange, value); }
        }

        public event UIEventHandler<UIComboBoxOpenedEventArgs> Opened
        {
            add { UIManager.RegisterEvent<UIComboBoxOpenedEventArgs>(this, (uint)ComboBoxEvents.kEventComboBoxListBoxOpened, value); }
            remove { UIManager.DeRegisterEvent<UIComboBoxOpenedEventArgs>(this, (uint)ComboBoxEvents.kEventComboBoxListBoxOpened, value); }
        }

        /// <summary>
        /// Event that's generated when the tooltip needs to update which is the item under the cursor.
        /// This event is *only* generated when the combobox's list is open and the 
        /// mouse is over any of the combobox entries (the items under the cursor).
        /// Note that the highlighting for the item under the cursor is *not* the tooltip-generated high-lighting.
        /// </summary>
        public event UIEventHandler<UISelectionChangeEventArgs> TooltipSelectionChange
        {
            add { UIManager.RegisterEvent<UISelectionChangeEventArgs>(this, (uint)ComboBoxEvents.kEventComboBoxListBoxMouseFocusIndexChanged, value); }
            remove { UIManager.DeRegisterEvent<UISelectionChangeEventArgs>(this, (uint)ComboBoxEvents.kEventComboBoxListBoxMouseFocusIndexChanged, value); }
        }

        #region Declarations
        protected enum ComboBoxFlags : uint
        {
            kMaskComboBoxFlagsShowBorder = 1u,
        }

        // Defines the drawable that can be associated to this window object
        public class ComboBoxDrawable : DrawableBase
        {
            new internal const uint ClassId = 794111182u;

            public ComboBoxDrawable(uint drawableHandle)
                : base(drawableHandle)
            {
            }

            protected enum PropertyID : uint
            {
                kPropComboBoxDrawableImages = 794369587u
            }

            public UIImage this[ComboBoxComponents componentID]
            {
                get { return UIManager.GetImageProperty(DrawableHandle, (uint)PropertyID.kPropComboBoxDrawableImages, (uint)componentID); }
                set { 
                    UIManager.SetImageProperty(DrawableHandle, (uint)PropertyID.kPropComboBoxDrawableImages, (uint)componentID, value); 
                }
            }
        }

        public enum ComboBoxEvents : uint
        {
            kEventComboBoxSelectionChange = 0x4F13B7E8,
            kEventComboBoxListBoxOpened = 0x4F13B7E9,

            /// <summary>
            /// Event that's generated when the tooltip needs to update which is the item under the cursor.
            /// This event is *only* generated when the combobox's list is open and the 
            /// mouse is over any of the combobox entries (the items under the cursor).
            /// Note that the highlighting for the item under the cursor is *not* the tooltip-generated high-lighting.
            /// </summary>
            kEventComboBoxListBoxMouseFocusIndexChanged = 0x4F13B7EA
        };

        // List of property IDs
        protected enum PropertyID : uint
        {
            kPropComboBoxValueList = 2941843409u,
            kPropComboBoxDrawable = 4005670919u,
            kPropComboBoxAlignment = 2941843411u,
            kPropComboBoxVisibleCount = 2941843413u,
            kPropComboBoxFlags = 2941843414u,
            kPropComboBoxScrollbarDrawable = 2941843415u,
            kWinComboBoxPropPullDownDrawable = 2941843417u
        }

        // Defines ComboBox can have two and only two text alignment schemes
        public enum ComboBoxAlignment
        {
            Left,
            Right
        }

        // Generic IDs that map to corresponding implementations
        internal enum ComboBoxGenericID
        {
            kComboBoxAdd,
            kComboBoxInsert,
            kComboBoxRemove,
            kComboBoxRemoveAll,
            kComboBoxSetValue,
            kComboBoxHasValue,
            kComboBoxCount,
            kComboBoxGetSelection,
            kComboBoxSetSelection
            ,
            kComboBoxCalcWidth,
            kComboBoxIsComboBoxOpen
        }

        /// <summary>
        /// These are the required childIDs for a drawable created in the 
        /// UI editor.  Be sure to set the child ID of the image to the 
        /// correct value when adding it to a drop down drawable component.
        /// </summary>
        public enum ComboBoxComponents
        {
            Background,
            SelectionBackground,
            PullDownButton
        }
        #endregion

        protected internal ComboBox(uint winHandle)
            : base(winHandle)
        {
            mComboBoxValueList = new ComboBoxValueList(this);
            mEntryTags = new EntryTag(this);

            // Revive repeats this same remove-then-add pair on a rebound handle. The handlers are
            // static, so each delegate created here refers to the same method and captures no
            // instance state.
            this.SelectionChange -= new UIEventHandler<UISelectionChangeEventArgs>(OnSelected);
            this.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnSelected);
            this.Opened -= new UIEventHandler<UIComboBoxOpenedEventArgs>(OnOpened);
            this.Opened += new UIEventHandler<UIComboBoxOpenedEventArgs>(OnOpened);
        }

        internal static ComboBox Create(uint winHandle)
        {
            return new ComboBox(winHandle);
        }

        /// <summary>
        /// Rebinding to a new handle reattaches the sound handlers and rebuilds both wrappers so
        /// they refer to this instance.
        /// </summary>
        internal override void Revive(uint winHandle)
        {
            base.Revive(winHandle);

            this.SelectionChange -= new UIEventHandler<UISelectionChangeEventArgs>(OnSelected);
            this.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnSelected);
            this.Opened -= new UIEventHandler<UIComboBoxOpenedEventArgs>(OnOpened);
            this.Opened += new UIEventHandler<UIComboBoxOpenedEventArgs>(OnOpened);

            mComboBoxValueList = new ComboBoxValueList(this);
            mEntryTags = new EntryTag(this);
        }

        /// <summary>
        /// Shared by every combo box, not kept per instance. A selection in one box silences the
        /// next open sound in whichever box opens next.
        /// </summary>
        private static bool mSelected = false;

        private static void OnSelected(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Plays on every selection change, whatever the SoundGroup.
            Audio.StartSound("ui_tertiary_button");

            // Store the fact that the combobox was selected so we know in the OnOpened not to play the sound.
            mSelected = true;
        }

        /// <summary>
        /// The open sound plays only for SoundGroup 1, and only when no selection happened since
        /// the last open. The flag is cleared on every open, so one selection silences at most one
        /// open.
        /// </summary>
        private static void OnOpened(WindowBase sender, UIComboBoxOpenedEventArgs args)
        {
            // Avoid playing the sound if we've already been selected.
            if ((!mSelected) && (sender.SoundGroup == 1u))
            {
                Audio.StartSound("ui_secondary_button");
            }

            mSelected = false;
        }

        public float CalcWidth()
        {
            return UIManager.ComboBoxGeneric(this, ComboBoxGenericID.kComboBoxCalcWidth, 0, string.Empty);
        }

        // UIValue method  
        public ComboBoxAlignment Alignment
        {
            get { return (ComboBoxAlignment)UIManager.GetUInt32Property(WinHandle, (uint)ComboBox.PropertyID.kPropComboBoxAlignment); }
        }

        // UIValue method
        public uint VisibleValuesCount
        {
            get { return UIManager.GetUInt32Property(WinHandle, (uint)ComboBox.PropertyID.kPropComboBoxVisibleCount); }
            set { UIManager.SetUInt32Property(WinHandle, (uint)ComboBox.PropertyID.kPropComboBoxVisibleCount, value); }
        }

        // UIValue method
        public bool ShowBorder
        {
            get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropComboBoxFlags, (uint)ComboBoxFlags.kMaskComboBoxFlagsShowBorder); }
            set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropComboBoxFlags, (uint)ComboBoxFlags.kMaskComboBoxFlagsShowBorder, value); }
        }

        public uint CurrentSelection
        {
            get
            {
                
                // The native result is an int, and the unchecked cast turns -1 into 4294967295.
                return (uint)UIManager.ComboBoxGeneric(this, ComboBox.ComboBoxGenericID.kComboBoxGetSelection, 0, "");
            }

            set
            {
                // Values above int.MaxValue reach the native call as negative numbers.
                UIManager.ComboBoxGeneric(this, ComboBox.ComboBoxGenericID.kComboBoxSetSelection, (int)value, "");
            }
        }

        public bool IsComboBoxOpen
        {
            get
            {
                // Only a native result of exactly 1 counts as open.
                return (UIManager.ComboBoxGeneric(this, ComboBox.ComboBoxGenericID.kComboBoxIsComboBoxOpen, 0, "") == 1);
            }
        }

        /// <summary>
        /// The first entry in the list is for the entire combobox and the rest are for each entry in the combobox.
        /// </summary>
        #region Combobox Tags
        public class EntryTag
        {
            private ComboBox mCB;

            public EntryTag(ComboBox cb)
            {
                mCB = cb;
            }

            /// <summary>
            /// Offset by one, so index -1 reaches slot 0 (the whole-control tag used by Tag) and
            /// entry i lives in slot i+1.
            /// </summary>
            public object this[int index]
            {
                get
                {
                    index += 1;
                    List<object> tags = mCB.BaseTag as List<object>;
                    if (tags != null)
                    {
                        // Reading past the end, or before any tag was set, yields null rather than
                        // throwing.
                        if (index < tags.Count)
                        {
                            return tags[index];
                        }
                    }
                    return null;
                }

                set
                {
                    index += 1;
                    List<object> tags = mCB.BaseTag as List<object>;
                    if (tags == null)
                    {
                        // Created lazily with one null slot per current entry plus slot 0. For
                        // example, 3 entries give 4 slots. Capacity equals the requested size
                        // here, so the loop fills exactly that many.
                        tags = new List<object>(mCB.ValueList.Count + 1);
                        for (int i = 0; i < tags.Capacity; i++)
                        {
                            tags.Add(null);
                        }
                        mCB.BaseTag = tags;
                    }

                    // The list never grows here. An entry index at or beyond the entry count
                    // throws ArgumentOutOfRangeException.
                    tags[index] = value;
                }
            }
        }
        #endregion

        // UIValue method
        public override object Tag
        {
            // The whole-control tag sits in slot 0. base.Tag holds the list itself, not the
            // caller's value.
            get { return EntryTags[-1]; }
            set { EntryTags[-1] = value; }
        }

        /// <summary>
        /// Reaches the list in base.Tag, which the Tag override hides.
        /// </summary>
        private object BaseTag
        {
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        #region UIValue methods.

        /// <summary>
        /// List of tags for each entry
        /// </summary>
        private EntryTag mEntryTags = null;
        public EntryTag EntryTags
        {
            get { return mEntryTags; }
        }

        private ComboBoxValueList mComboBoxValueList = null;
        /// <summary>
        /// List of values in the combo box
        /// </summary>
        public ComboBoxValueList ValueList
        {
            get { return mComboBoxValueList; }
        }

        #endregion

        public DrawableBase Drawable
        {
            get { return UIManager.GetDrawableProperty(WinHandle, (uint)PropertyID.kPropComboBoxDrawable, 0u); }
        }

        public DrawableBase ScrollbarDrawable
        {
            get { return UIManager.GetDrawableProperty(WinHandle, (uint)PropertyID.kPropComboBoxScrollbarDrawable, 0u); }
        }

        public DrawableBase PullDownDrawable
        {
            get { return UIManager.GetDrawableProperty(WinHandle, (uint)PropertyID.kWinComboBoxPropPullDownDrawable, 0u); }
        }

        #region ValueList classes
        /// <summary>
        /// This class provides manipulation of values in the
        /// ComboBox's list of values.
        /// </summary>
        public class ComboBoxValueList : IList, ICollection, IEnumerable, IEnumerator
        {
            /// <summary>
            /// Strings live in the native control. Each mutation edits the tag list first, keeping
            /// slot i+1 aligned with entry i.
            /// </summary>
            private ComboBox mComboBox;

            /// <summary>
            /// The list is its own enumerator, so all enumerations share this one cursor. MoveNext
            /// returning false puts it back before the first entry.
            /// </summary>
            private int curIndex = -1;

            internal ComboBoxValueList(ComboBox cBox)
            {
                mComboBox = cBox;
            }

            /// <summary>
            /// Gets the list of tags associated with this combo box's values.
            /// </summary>
            /// <returns>The list of tags</returns>
            /// <remarks>
            /// If there are no tags this function will auto-create a tag list of the right size
            /// and set it as the tag in the combo box.
            /// </remarks>
            private List<object> GetTags()
            {
                // Same lazy creation as the EntryTag setter: Count+1 null slots, stored back into
                // the combo box.
                List<object> tags = mComboBox.BaseTag as List<object>;
                if (tags == null)
                {
                    tags = new List<object>(Count + 1);
                    for (int i = 0; i < tags.Capacity; i++)
                    {
                        tags.Add(null);
                    }
                    mComboBox.BaseTag = tags;
                }

                return tags;
            }

            #region IList Members

            /// <summary>
            /// Adds the specified string to the end of the combo box.
            /// </summary>
            /// <param name="value">The string to add.</param>
            /// <returns></returns>
            public int Add(object value)
            {
                // A non-string value reaches the native call as null.
                return Add(value as string, null);
            }

            /// <summary>
            /// Adds the specified string to the end of the combo box.
            /// </summary>
            /// <param name="value">The string to add.</param>
            /// <param name="tag">An optional tag to associate with the string.</param>
            /// <returns></returns>
            public int Add(string value, object tag)
            {
                // A list created here already covers the existing entries, then gains one more
                // slot. For example, 2 entries with no list give 3 slots, then 4 after the add,
                // matching 3 native entries plus slot 0.
                GetTags().Add(tag);

                return UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxAdd, 0, value);
            }

            /// <summary>
            /// Removes all items in the combo box.
            /// </summary>
            public void Clear()
            {
                List<object> tags = GetTags();
                // Slot 0, the whole-control tag, survives a clear.
                tags.RemoveRange(1, tags.Count - 1);

                UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxRemoveAll, 0, "");
            }

            /// <summary>
            /// Determines whether the combo box contains a specific value.
            /// </summary>
            /// <param name="value">The object to locate in the combo box.</param>
            /// <returns>
            /// true if the Object is found in the combo box; otherwise, false.
            /// </returns>
            public bool Contains(object value)
            {
                // The native lookup returns the entry index, or -1 when absent.
                return (UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxHasValue, 0, value as string) != -1);
            }

            /// <summary>
            /// Determines the index of a specific item in the combo box.
            /// </summary>
            /// <param name="value">The object to locate in the combo box.</param>
            /// <returns>
            /// The index of value if found in the combo box; otherwise, -1.
            /// </returns>
            public int IndexOf(object value)
            {
                return UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxHasValue, 0, value as string);
            }

            /// <summary>
            /// Inserts an item to the combo box at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index at which value should be inserted.</param>
            /// <param name="value">The object to insert into the combo box.</param>
            /// <remarks>
            /// If index is equal to Count, value is added to the end of the combo box.  That is the same
            /// as calling Add instead.
            /// </remarks>
            public void Insert(int index, object value)
            {
                Insert(index, value as string, null);
            }

            /// <summary>
            /// Inserts an item to the combo box at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index at which value should be inserted.</param>
            /// <param name="value">The object to insert into the combo box.</param>
            /// <param name="tag">An optional tag to associate with the string.</param>
            /// <remarks>
            /// If index is equal to Count, value is added to the end of the combo box.  That is the same
            /// as calling Add instead.
            /// </remarks>
            public void Insert(int index, string value, object tag)
            {
                // Offset by one to skip slot 0. An index past the end throws from the list before
                // the native insert runs.
                GetTags().Insert(index + 1, tag);

                UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxInsert, index, value);
            }

            /// <summary>
            /// true if the IList has a fixed size; otherwise, false.
            /// </summary>
            public bool IsFixedSize
            {
                get { return false; }
            }

            /// <summary>
            /// true if the IList is read-only; otherwise, false.
            /// </summary>
            public bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// Removes the first occurrence of a specific object from the combo box.
            /// </summary>
            /// <param name="value">The object to remove from the combo box.</param>
            public void Remove(object value)
            {
                // Only the first match reported by the native lookup is removed.
                int pos = IndexOf(value);
                if (pos != -1)
                {
                    RemoveAt(pos);
                }
            }

            /// <summary>
            /// Removes the item at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index of the item to remove.</param>
            public void RemoveAt(int index)
            {
                // An out-of-range index throws here, before the native remove, so entries and tags
                // stay in step.
                GetTags().RemoveAt(index + 1);
                
                UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxRemove, index, "");
            }

            /// <summary>
            /// Gets or sets the element at the specified index.
            /// </summary>
            public object this[int index]
            {
                // Reads and writes strings only. Setting a value leaves its tag in place.
                get { return UIManager.ComboBoxGetValue(mComboBox, index); }
                set { UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxSetValue, index, value as string); }
            }

            #endregion

            #region ICollection Members

            /// <summary>
            /// Copies the elements of the combo box to an array, starting at a particular Array index.
            /// </summary>
            /// <param name="array">The one-dimensional Array that is the destination of the elements copied from the combo box. The Array must have zero-based indexing.</param>
            /// <param name="index">The zero-based index in array at which copying begins.</param>
            /// <remarks>Only the strings are copied into the array and not the tags associated with them.</remarks>
            public void CopyTo(Array array, int index)
            {
                int pos = index;
                foreach (string value in this)
                {
                    // The array must have room from index onward, or SetValue throws once pos
                    // passes its end.
                    array.SetValue(value, pos);
                    pos++;
                }
            }

            /// <summary>
            /// Gets the number of entries contained in the combo box.
            /// </summary>
            public int Count
            {
                // Queried from the native control on every call, including each MoveNext step.
                get { return UIManager.ComboBoxGeneric(mComboBox, ComboBoxGenericID.kComboBoxCount, 0, ""); }
            }

            /// <summary>
            /// true if access to the ICollection is synchronized (thread safe); otherwise, false.
            /// </summary>
            public bool IsSynchronized
            {
                get { return false; }
            }

            /// <summary>
            /// Gets an object that can be used to synchronize access to the ICollection.
            /// </summary>
            public object SyncRoot
            {
                get { return null; }
            }

            #endregion

            #region IEnumerable Members

            /// <summary>
            /// Returns an enumerator that can iterate through the combo box.
            /// </summary>
            /// <returns>The enumerator used.</returns>
            public IEnumerator GetEnumerator()
            {
                Reset();
                return this;
            }

            #endregion

            #region IEnumerator Members

            public object Current
            {
                // Reads the native entry at the cursor. It is only meaningful after MoveNext
                // returned true.
                get { return this[curIndex]; }
            }

            public bool MoveNext()
            {
                ++curIndex;
                if (curIndex < Count)
                {
                    return true;
                }

                curIndex = -1; // Reset so it's back to pointing before the first item. 
                return false;
            }

            // Resets to position zero for an enumeration.
            public void Reset()
            {
                curIndex = -1;
            }

            #endregion
        }
        #endregion
    }
}
