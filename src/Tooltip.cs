using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Owns a loaded layout and the window found in it by export ID. Both stay null if the layout
    /// fails to load.
    /// </summary>
    [Persistable(false)]
    public abstract class Tooltip
    {
        // Main layout file
        protected WindowBase mTooltipWindow = null;
        private Layout mLayout = null;
        
        public Tooltip(String layoutName, int tooltipWindowExportID)
            : this( layoutName, tooltipWindowExportID, false )
        { }


        public Tooltip(String layoutName, int tooltipWindowExportID, bool debug)
        {          
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey( layoutName, 0 );
            
            // Load the tooltip's layout.
            mLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, debug ? UICategory.DebugTooltips : UICategory.Tooltips);

            if (mLayout != null)
            {
                mTooltipWindow = mLayout.GetWindowByExportID(tooltipWindowExportID);
            }
        }

        /// <summary>
        /// Passes true, so the finalizer path skips SuppressFinalize.
        /// </summary>
        ~Tooltip()
        {
            Dispose(true);
        }

        /// <summary>
        /// Our explicit class cleanup.
        /// For some things we need SimIFace to unload our dynamic bframe libs, so we have
        /// to have a well defined clean-up. That's mostly checked in the destructor, but we have this 
        /// method in case that unloading things early is a good idea.
        ///
        /// If we are checked-in and being cleaned-up by the GC, we DO NOT want to call 
        /// UIManager.UnloadLayoutFromWindow() since the UIManager may already be unloaded (it seems that it is)
        /// and that actually raises an unhandled Microsoft exception since the GC thread fails.
        /// </summary>
        protected virtual void Dispose(bool fromDtor)
        {
            // If the window was shown to the player, then the UIManager provides the last ref.
            if (mLayout != null)
            {
                // Clearing mLayout makes any later Dispose skip Shutdown.
                mTooltipWindow = null;
                mLayout.Shutdown();
                mLayout = null;
            }
            
            if (!fromDtor)
            {
                // Only an explicit Dispose suppresses finalization.
                GC.SuppressFinalize( this );
            }
        }

        // Release our layout: b/c this method is invoked from the UIManager, we
        // can make safe vm calls directly if we need to take any action.
        public virtual void Dispose()
        {
            // Same cleanup as the finalizer, plus suppressing finalization.
            Dispose( false );
        }

        public WindowBase TooltipWindow
        {
            get { return mTooltipWindow; }
        }

        public Layout MainLayout
        {
            get { return mLayout; }
        }
    }
}
