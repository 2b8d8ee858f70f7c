using Sims3.SimIFace;

namespace Sims3.UI.CAS;

/// <summary>
/// Sheet window that owns the mermaid entry button and hosts CASMermaid as its active child; only
/// one instance exists, reached through gSingleton.
/// </summary>
public class CASMermaidSheet : CASSheetWindow, ICASUINode
{
    private enum ControlIDs : uint
    {
        MermaidButton = 0x778000u,
        MermaidFButton = 0x778007u,
        MermaidText = 0x778010u
    }

    private static Layout sMermaidSheetLayout = null;

    internal static CASMermaidSheet gSingleton = null;

    /// <summary>
    /// ButtonStart and ButtonEnd are the same ID, so the sheet has exactly one primary button,
    /// mButtons[0]; 7827456 is 0x778000, the MermaidButton control.
    /// </summary>
    protected override uint ButtonStart => 7827456u;

    protected override uint ButtonEnd => 7827456u;

    protected override uint CaptionStart => 7827472u;

    protected override uint CaptionEnd => 7827472u;

    /// <summary>
    /// 7827463 is 0x778007, the MermaidFButton control, used in place of mButtons[0] when that
    /// button is hidden.
    /// </summary>
    protected override uint SecondaryButton => 7827463u;

    protected override CASTopState TopState => CASTopState.Mermaid;

    public event UINodeShutdownCallback UINodeShutdown;

    internal static void Load()
    {
        ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CASMermaidSheet", 0u);
        sMermaidSheetLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);
        // gSingleton stays null if export 1 of the layout is not a CASMermaidSheet, and later
        // calls through it would then throw.
        gSingleton = sMermaidSheetLayout.GetWindowByExportID(1u) as CASMermaidSheet;
    }

    private static void Unload()
    {
        // The singleton is cleared before the layout is shut down, so a later Load builds a fresh
        // instance rather than reusing a disposed window.
        gSingleton = null;
        if (sMermaidSheetLayout != null)
        {
            sMermaidSheetLayout.Shutdown();
            sMermaidSheetLayout.Dispose();
            sMermaidSheetLayout = null;
        }
    }

    protected override void InternalUnload()
    {
        Unload();
    }

    protected override void SetStateFromID(uint id)
    {
        // Both the primary and the secondary button lead to the same state; FacialDetailsSummary
        // makes CASMermaid pick the last used tail or top view itself.
        if (id == 7827456 || id == 7827463u)
        {
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mermaid, CASMidState.Mermaid, CASPhysicalState.FacialDetailsSummary,
                CASClothingState.None));
        }
    }

    public CASMermaidSheet(uint winHandle)
        : base(winHandle)
    {
    }

    public void SetButtonsAndState(CASState state)
    {
        Button button = null;
        switch (state.mMidState)
        {
            case CASMidState.Mermaid:
                // When the primary button is hidden, the secondary button is selected and clicked
                // instead, so both paths reach SetStateFromID.
                button = (mButtons[0].Visible ? mButtons[0] : mSecondaryButton);
                break;
        }

        if (button != null)
        {
            button.Selected = true;
            OnNavigationButtonClick(button, new UIButtonClickEventArgs());
        }
    }

    public void SetState(CASState state)
    {
        // The child is cleared first so that Activate never forwards to a panel from an earlier
        // state that this call unloads or replaces.
        mActiveChild = null;
        if (state.mTopState == CASTopState.None)
        {
            if (this.UINodeShutdown != null)
            {
                this.UINodeShutdown(state);
            }
            Unload();
        }
        else
        {
            // Leaving for the designer hides the skewer but keeps Sims visible; the shutdown
            // listeners are told before this sheet unloads itself.
            if (state.mTopState == CASTopState.Designer)
            {
                Responder.Instance.CASModel.SimsVisible(value: true);
                CASPuck.Instance.ShowSkewer(visible: false);
                if (this.UINodeShutdown != null)
                {
                    this.UINodeShutdown(state);
                }
                Unload();
                return;
            }

            if (state.mTopState == CASTopState.LoadSim)
            {
                if (this.UINodeShutdown != null)
                {
                    this.UINodeShutdown(state);
                }
                Unload();
                return;
            }

            Responder.Instance.CASModel.SimsVisible(value: true);
            CASPuck.gSingleton.Visible = true;
            CASController.Singleton.SimSelectionModeEnabled = true;
            // AutoVisible is read once and then reset to true, so a caller that clears it
            // suppresses showing the sheet for this one state change only.
            if (CASSheetWindow.AutoVisible)
            {
                gSingleton.Visible = true;
            }

            CASSheetWindow.AutoVisible = true;
            CASPuck.Instance.ShowSkewer(visible: true);
            switch (state.mMidState)
            {
                case CASMidState.None:
                    if (this.UINodeShutdown != null)
                    {
                        this.UINodeShutdown(state);
                    }
                    Unload();
                    break;
                case CASMidState.Summary:
                    CASController.Singleton.mCurrUINode = this;
                    CASController.Singleton.SetFullbodyCam(value: true);
                    ActivateButton(null);
                    UpdateButtonInfo();
                    break;
                case CASMidState.Mermaid:
                    // The child panel is loaded once and hooked back to this SetState, so its own
                    // shutdown passes the target state up through this sheet.
                    ActivateButton(mButtons[0]);
                    if (CASMermaid.gSingleton == null)
                    {
                        CASMermaid.Load();
                        CASMermaid.gSingleton.UINodeShutdown += SetState;
                    }

                    mActiveChild = CASMermaid.gSingleton;
                    CASMermaid.gSingleton.SetState(state);
                    break;
            }
        }
    }

    public void Activate(bool fastTransition)
    {
        DoTransition(fastTransition);
        // On a fast transition the child is activated too, so it skips its fade along with the
        // sheet.
        if (fastTransition && mActiveChild != null)
        {
            mActiveChild.Activate(fastTransition: true);
        }

        // The sheet stays hidden while the load-Sim screen exists.
        if (CASLoadSim.gSingleton == null)
        {
            Visible = true;
        }

        CASPuck.Instance.UiBusy = false;
    }
}
