/*
 * Holds a tree of menu items. Each MenuItem keeps its ordered children and a link to its parent,
 * while the owning MenuTree keeps a flat list of every item registered through AddChild or
 * PushChild. Adding a child registers it with the tree and popping one unregisters it, so
 * enumerating the tree visits items in registration order whatever their depth. Items also carry
 * display data and object-picker settings.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
	public class MenuItem : IEnumerable
	{
		public enum IconStyle
		{
			None,
			Immediate,
			Opportunity,
			Posture,
			Trait,
			CustomThumbnail,
			Online
		}

        public enum Style
        {
            Disabled = 0,
            Normal = 1,
            More = 2,
            Split = 3,
            Count
        }

		/// <summary>
		/// Must be set before AddChild or PushChild, which both call into it. The root gets it from
		/// the MenuTree constructor.
		/// </summary>
		public MenuTree mTree;
		public string mName;
		public string mToolTip;
        public Style mStyle = Style.Normal;
		public IconStyle mIconStyle;
		public ResourceKey mIconKey = ResourceKey.kInvalidResourceKey;
		public ThumbnailKey mIconThumbnailKey = ThumbnailKey.kInvalidThumbnailKey;
		public object mTag; // user defined data

		public List<ObjectPicker.TabInfo> mListObjs;
		public List<ObjectPicker.HeaderInfo> mHeaders;
		public int mNumSelectableRows;
		public List<ObjectPicker.RowInfo> mPickedObjects;
		public ObjectPickerTitleDelegate mTitleDelegate;
		public PickerTestDelegate mPickerTestDelegate;

		public delegate void ObjectPickerTitleDelegate(List<ObjectPicker.RowInfo> selectedRows, ref string caption, ref string toolTip);
		public delegate bool PickerTestDelegate(List<object> selectedObjects, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

		public List<MenuItem> mChildren = new List<MenuItem>();
		public MenuItem mParent;
		
		public MenuItem this[int i]
		{
			get { return mChildren[i]; }
		}

		/// <summary>
		/// Adding an Opportunity child marks this item as Opportunity too. Ancestors already linked
		/// above this item are not updated, and the style is never reset.
		/// </summary>
		public void AddChild(MenuItem item)
		{
			// Propagate opp status up to parent items
			if (item.mIconStyle == MenuItem.IconStyle.Opportunity) mIconStyle = MenuItem.IconStyle.Opportunity;
			mChildren.Add(item);
			item.mParent = this;
			mTree.AddItem(item);
		}

		public void PushChild(MenuItem item)
		{
			mChildren.Insert(0, item);
			item.mParent = this;
			mTree.AddItem(item);
		}

		/// <summary>
		/// Removes and returns the first child. There must be at least one child, because indexing
		/// an empty list throws.
		/// </summary>
		public MenuItem PopChild()
		{
			MenuItem i = mChildren[0];
			mChildren.RemoveAt(0);
			if (i != null)
			{
				i.mParent = null;
				mTree.RemoveItem(i);
				return i;
			}
			else
				return null;
		}
		
		/// <summary>
		/// Returns the first direct child whose name matches exactly, or null. Grandchildren are
		/// not searched.
		/// </summary>
		public MenuItem FindChild(string name)
		{
			foreach (MenuItem child in mChildren)
			{
				if (child.mName == name) return child;
			}
			return null;
		}

		public int ChildCount
		{
			get { return mChildren.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return mChildren.GetEnumerator();
		}
	}

	public class MenuTree : IEnumerable
	{
		public MenuItem mRoot;
		/// <summary>
		/// Flat list of the items registered through AddItem. The root itself is not in it.
		/// </summary>
		List<MenuItem> mItems = new List<MenuItem>();

		public MenuTree()
		{
			mRoot = new MenuItem();
			mRoot.mTree = this;
		}

		internal void AddItem(MenuItem item)
		{
			mItems.Add(item);
			item.mTree = this;
		}

		internal void RemoveItem(MenuItem item)
		{
			mItems.Remove(item);
			item.mTree = null;
		}

		public IEnumerator GetEnumerator()
		{
			return mItems.GetEnumerator();
		}
	}
}
