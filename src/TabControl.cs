/*
 * Five TabControl variants differ only in the named layout that Reload loads into the control.
 * Each Reload then binds mButton and mIconWindow by the same two child IDs, searched recursively,
 * so every one of those layouts needs children with those IDs.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	internal class VerticalTabControl : TabControl
	{
                public VerticalTabControl(uint winHandle)
			: base(winHandle)
		{
		}

		/// <summary>
		/// The layout is loaded into this window first and the lookups follow, because the button
		/// and icon children come from that layout.
		/// </summary>
		internal override void Reload()
		{
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("VerticalTabControl", 0);
            UIManager.LoadLayoutAndAddToWindow(resourceKey, this);

            // A lookup that finds nothing, or finds a different type, leaves the field null
            // because of the as cast.
            mButton = GetChildByID(0x05C27460, true) as Button;
            mIconWindow = GetChildByID(0x05C27461, true) as Window;
		}
	}

	/// <summary>
	/// Follows the same load-then-bind pattern with the FilterTabControl layout.
	/// </summary>
	internal class FilterTabControl : TabControl
	{
        public FilterTabControl(uint winHandle)
			: base(winHandle)
		{
		}

		internal override void Reload()
		{
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("FilterTabControl", 0);
            UIManager.LoadLayoutAndAddToWindow(resourceKey, this);

            mButton = GetChildByID(0x05C27460, true) as Button;
            mIconWindow = GetChildByID(0x05C27461, true) as Window;
		}
	}

    /// <summary>
    /// Follows the same load-then-bind pattern with the BrownFilterTabControl layout.
    /// </summary>
    internal class BrownFilterTabControl : TabControl
    {
        public BrownFilterTabControl(uint winHandle)
            : base(winHandle)
        {
        }

        internal override void Reload()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("BrownFilterTabControl", 0);
            UIManager.LoadLayoutAndAddToWindow(resourceKey, this);

            mButton = GetChildByID(0x05C27460, true) as Button;
            mIconWindow = GetChildByID(0x05C27461, true) as Window;
        }
    }

    /// <summary>
    /// Follows the same load-then-bind pattern with the StoreTabControl layout.
    /// </summary>
    internal class StoreTabControl : TabControl
    {
        public StoreTabControl(uint winHandle)
            : base(winHandle)
        {
        }

        internal override void Reload()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("StoreTabControl", 0);
            UIManager.LoadLayoutAndAddToWindow(resourceKey, this);

            mButton = GetChildByID(0x05C27460, true) as Button;
            mIconWindow = GetChildByID(0x05C27461, true) as Window;
        }
    }

    /// <summary>
    /// Follows the same load-then-bind pattern with the FutureThemeTabControl layout.
    /// </summary>
    internal class FutureThemeTabControl : TabControl
    {
        public FutureThemeTabControl(uint winHandle)
            : base(winHandle)
        {
        }

        internal override void Reload()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("FutureThemeTabControl", 0);
            UIManager.LoadLayoutAndAddToWindow(resourceKey, this);

            mButton = GetChildByID(0x05C27460, true) as Button;
            mIconWindow = GetChildByID(0x05C27461, true) as Window;
        }
    }
}
