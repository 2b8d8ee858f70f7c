/*
 * Event arguments that carry a build/buy restriction mode, plus a subclass that also holds a
 * performer inventory. The subclass always passes RestrictionEp6Performance to the base
 * constructor, so a handler can check RestrictionMode before casting to read PerformerInventory.
 */
using System;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public class Ep6PerformanceBuyRestrictionEventArgs : BuildBuyRestrictionEventArgs
    {
        private readonly IInventory mPerformerInventory;

        public Ep6PerformanceBuyRestrictionEventArgs(IInventory performerInventory)
            : base(eRestrictionMode.RestrictionEp6Performance)
        {
            mPerformerInventory = performerInventory;
        }

        public IInventory PerformerInventory
        {
            get { return mPerformerInventory; }
        }
    }

    public class BuildBuyRestrictionEventArgs : EventArgs
    {
        private readonly eRestrictionMode mRestrictionMode;

        public BuildBuyRestrictionEventArgs(eRestrictionMode restrictionMode)
        {
            mRestrictionMode = restrictionMode;
        }

        public eRestrictionMode RestrictionMode
        {
            get { return mRestrictionMode; }
        }

        public enum eRestrictionMode : int
        {
            RestrictionNone,
            RestrictionEp6Performance
        }
    }
}
