/*
 * A tab control whose Reload loads the SkewerTabControl layout into itself, then looks up its
 * button and icon window among that layout's children by ID.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    #region Helper Classes
    class SkewerTabControl : TabControl
    {
        public SkewerTabControl(uint winHandle)
            : base(winHandle)
        {
        }

        internal override void Reload()
        {
            ResourceKey skewertabKey = ResourceKey.CreateUILayoutKey("SkewerTabControl", 0u);

            UIManager.LoadLayoutAndAddToWindow(skewertabKey, this);
            mButton = GetChildByID(0x5C27460, true) as Button;
            mIconWindow = GetChildByID(0x5C27461, true) as Window;
        }
    }
  #endregion
}
