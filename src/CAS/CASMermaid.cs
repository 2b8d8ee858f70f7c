/*
 * Controls the mermaid tail and top editing window in Create-a-Sim, sitting between the mermaid
 * sheet above and the scales editor below. SetState takes a CAS state from the parent, records a
 * tail or body selection in a static field, and hands that state to CASScales, loading it on first
 * use. States outside that range close the window: UINodeShutdown is raised with the new state,
 * the window fades out, and its layout is unloaded. The fade duration recorded in Init is zeroed
 * for fast activations and restored when the fade-in ends.
 */
using Sims3.SimIFace;

namespace Sims3.UI.CAS;

public class CASMermaid : Window, ICASUINode
{
    private enum ControlIDs : uint
    {
        DoneButton = 0xF503440u,
        ScalesButton = 0xF503450u,
        TopButton = 0xF503451u
    }

    /// <summary>
    /// Kept so Unload can release the layout; null whenever the window is not loaded.
    /// </summary>
    private static Layout sMermaidLayout = null;

    /// <summary>
    /// Null until Load runs and again after Unload; parents check it before loading.
    /// </summary>
    internal static CASMermaid gSingleton = null;

    private Button mDoneButton;

    private Button mScalesButton;

    private Button mTopButton;

    private ICASUINode mActiveNode;

    /// <summary>
    /// Taken from the window's effect list in Init; may stay null, which SetState and Activate both
    /// check.
    /// </summary>
    private FadeEffect mFadeEffect;

    private float mFadeTime = 0f;

    private CASState mTargetState;

    /// <summary>
    /// Shared across instances and kept through unloads; defaults to Tail for the first visit.
    /// </summary>
    public static CASPhysicalState sLastMermaidState = CASPhysicalState.Tail;

    private GlideEffect mGlideEffect;

    public event UINodeShutdownCallback UINodeShutdown;

    internal static void Load()
    {
        ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CASMermaid", 0u);
        sMermaidLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);
        // Takes the window exported with ID 1 from the layout; null if that window is another
        // type.
        gSingleton = sMermaidLayout.GetWindowByExportID(1u) as CASMermaid;
    }

    private static void Unload()
    {
        gSingleton = null;
        if (sMermaidLayout != null)
        {
            sMermaidLayout.Shutdown();
            sMermaidLayout.Dispose();
            sMermaidLayout = null;
        }
    }

    public CASMermaid(uint winHandle)
        : base(winHandle)
    {
    }

    public override void Init()
    {
        foreach (object effect in EffectList)
        {
            mFadeEffect = effect as FadeEffect;
            if (mFadeEffect != null)
            {
                mFadeTime = mFadeEffect.Duration;
                break;
            }
        }

        // Fade completions come back through OnFadeFinished, which both ends a close and restores
        // the fade time.
        FadeTransitionFinished += OnFadeFinished;
        mDoneButton = GetChildByID(256914496u, true) as Button;
        mScalesButton = GetChildByID(256914512u, true) as Button;
        mTopButton = GetChildByID(256914513u, true) as Button;
        ISimDescription currentSimDescription = Responder.Instance.CASModel.CurrentSimDescription;
        // The top button is offered only to female sims older than child; otherwise the scales
        // button is moved into its slot.
        if (!currentSimDescription.IsFemale || currentSimDescription.ChildOrBelow)
        {
            mTopButton.Visible = false;
            mScalesButton.Area = mTopButton.Area;
        }

        mDoneButton.Click += OnDoneButtonClick;
        mScalesButton.Click += OnNavigationButtonClick;
        mTopButton.Click += OnNavigationButtonClick;
        // Stops at the first GlideEffect; if there is none, mGlideEffect ends null.
        foreach (object effect2 in EffectList)
        {
            mGlideEffect = effect2 as GlideEffect;
            if (mGlideEffect != null)
            {
                break;
            }
        }
    }

    private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        // A state with no physical sub-state, which SetState handles as leaving this window.
        CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mermaid, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
        eventArgs.Handled = true;
    }

    private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        CASPhysicalState physicalState = CASPhysicalState.None;
        // The cases are ScalesButton and TopButton written in decimal; an unknown sender requests
        // the None sub-state.
        switch (sender.ID)
        {
            case 256914512u:
                physicalState = CASPhysicalState.Tail;
                break;
            case 256914513u:
                physicalState = CASPhysicalState.Body;
                break;
        }

        CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mermaid, CASMidState.Mermaid, physicalState, CASClothingState.None));
        // The controller is reactivated with a fast transition.
        CASController.Singleton.Activate(fastTransition: true);
        eventArgs.Handled = true;
    }

    private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
    {
        // A hidden window means a fade-out just ended, so the close that SetState began is
        // completed using mTargetState.
        if (!Visible)
        {
            if (this.UINodeShutdown != null)
            {
                this.UINodeShutdown(mTargetState);
            }

            // A Dresser target is the only one that does not reactivate the controller here.
            if (mTargetState.mTopState != CASTopState.Dresser)
            {
                CASController.Singleton.Activate(fastTransition: false);
            }

            // Unloading is queued as a one-shot simulator task rather than done within this
            // handler.
            Simulator.AddObject(new OneShotFunctionTask(Unload));
        }
        else
        {
            // Visible after a fade means a fade-in ended; the real duration replaces the 0 that a
            // fast Activate may have set.
            mFadeEffect.Duration = mFadeTime;
        }

        args.Handled = true;
    }

    public void Glide(bool glideOut)
    {
        mGlideEffect.TriggerEffect(glideOut);
    }

    /// <summary>
    /// Lets a child report its sub-state; the two buttons are cleared, then only the one for Tail
    /// or Body is selected again.
    /// </summary>
    public void SetStateFromChild(CASPhysicalState newPhysicalState)
    {
        sLastMermaidState = newPhysicalState;
        Button scalesButton = GetChildByID(256914512u, true) as Button;
        scalesButton.Selected = false;
        Button topButton = GetChildByID(256914513u, true) as Button;
        topButton.Selected = false;
        switch (sLastMermaidState)
        {
            case CASPhysicalState.Tail:
                scalesButton.Selected = true;
                break;
            case CASPhysicalState.Body:
                topButton.Selected = true;
                break;
        }
    }

    public void SetState(CASState state)
    {
        mActiveNode = null;
        // The zero state and FacialDetailsSummary are not stored; every other sub-state becomes
        // the remembered one and its button is selected.
        if (state.mPhysicalState != 0 && state.mPhysicalState != CASPhysicalState.FacialDetailsSummary)
        {
            sLastMermaidState = state.mPhysicalState;
            ControlIDs controlIDs = ControlIDs.ScalesButton;
            CASPhysicalState cASPhysicalState = sLastMermaidState;
            if (cASPhysicalState == CASPhysicalState.Tail)
            {
                controlIDs = ControlIDs.ScalesButton;
            }
            else if (cASPhysicalState == CASPhysicalState.Body)
            {
                controlIDs = ControlIDs.TopButton;
            }

            // If the button is not found the cast gives null and no selection is made.
            Button button = GetChildByID((uint)controlIDs, recurse: true) as Button;
            if (button != null)
            {
                button.Selected = true;
            }
        }

        switch (state.mPhysicalState)
        {
            // This state opens the window from the sheet: it makes this window the controller's
            // current node and requests the remembered sub-state.
            case CASPhysicalState.FacialDetailsSummary:
            {
                CASController.Singleton.mCurrUINode = this;
                CASController.Singleton.SetFullbodyCam(value: true);
                ISimDescription currentSimDescription = Responder.Instance.CASModel.CurrentSimDescription;
                // Mirrors Init: a sim without the top button cannot reopen on Body, so it falls
                // back to Tail.
                if (!currentSimDescription.IsFemale || currentSimDescription.ChildOrBelow)
                {
                    if (sLastMermaidState == CASPhysicalState.Body)
                    {
                        sLastMermaidState = CASPhysicalState.Tail;
                    }
                }

                CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mermaid, CASMidState.Mermaid, sLastMermaidState, CASClothingState.None));
                break;
            }
            case CASPhysicalState.Tail:
            case CASPhysicalState.Body:
                // Loads the scales node once and subscribes this SetState to its shutdown, so the
                // state it exits with comes back here.
                if (CASScales.gSingleton == null)
                {
                    CASScales.Load();
                    CASScales.gSingleton.UINodeShutdown += SetState;
                }

                mActiveNode = CASScales.gSingleton;
                CASScales.gSingleton.SetState(state);
                break;
            // Every other sub-state closes the window; mTargetState is stored for OnFadeFinished
            // to use later.
            default:
                Audio.StartSound("ui_hardwindow_close");
                mTargetState = state;
                // No fade effect, or an already hidden window, means nothing to wait for, so the
                // close finishes immediately.
                if (mFadeEffect == null || !Visible)
                {
                    if (this.UINodeShutdown != null)
                    {
                        this.UINodeShutdown(state);
                    }

                    CASController.Singleton.Activate(fastTransition: false);
                    CASController.Singleton.SetFullbodyCam(value: true);
                    Unload();
                }
                else
                {
                    // Starts the fade-out; OnFadeFinished runs when it ends.
                    Visible = false;
                }

                break;
        }
    }

    public void Activate(bool fastTransition)
    {
        if (!Visible)
        {
            // A fast activation shows the window without a fade; the duration is restored in
            // OnFadeFinished.
            if (fastTransition && mFadeEffect != null)
            {
                mFadeEffect.Duration = 0f;
            }

            Visible = true;
        }

        // Forwards only while the scales node is active; SetState clears mActiveNode first on
        // every call.
        mActiveNode?.Activate(fastTransition);
        Audio.StartSound("ui_hardwindow_open");
    }
}
