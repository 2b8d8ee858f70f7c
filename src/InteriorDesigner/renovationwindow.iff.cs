/*
 * Shows a panel that tracks progress toward an Interior Designer challenge. It reads label text,
 * known trait icons and a requirement checklist from the build model's interior designer model and
 * copies them into child controls. Init gets the model, hides a lot value control on the parent,
 * hooks the model, design mode and scene mouse events, and then fills the form. Each ModelUpdated
 * event fills the form again through DataToForm. Mouse movement over the panel, its rows or the
 * scene is reported back to the model, and the turn in button calls TurnIn and leaves build or buy
 * mode.
 */
namespace Sims3.UI.InteriorDesigner
{
    using System;
    using System.Collections.Generic;
    using Sims3.SimIFace;

    /// <summary>
    ///  Panel used to keep track of progress toward completing an Interior Designer challenge threshold
    /// </summary>
    public class RenovationWindow : Window
    {
        /// <summary>
        /// Trait icons and requirement rows use consecutive control IDs, so entry N maps to its
        /// first ID plus N, up to the five-control limits below.
        /// </summary>
        private const uint LotValueControlId = 0x91BE560u;
        private const uint AutoSizeBaseControllerId = 0x99101B0u;
        private const uint NoKnownTraitsLabel = 0x9B5F510u;
        private const uint TurnInButton = 0x9B5F511u;
        private const uint FirstTraitIconId = 0x91BFD30u;
        private const uint FirstRequirementRowId = 0x91CCF10u;
        private const uint MaxTraitIcons = 5u;
        private const uint MaxRequirementRows = 5u;

        private IRenovationModel Model;
        private WindowCache<Labels, Text> Labels;
        private WindowCache<uint, Window> Windows;
        private bool mbExternalEventsRegistered;

        public RenovationWindow(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// Initialize the window
        /// </summary>
        public override void Init()
        {
            base.Init();
            Model = Responder.Instance.BuildModel.InteriorDesignerModel;
            // With no model, Init returns before the caches or any event handlers are set up.
            if (Model == null)
            {
                return;
            }

            MouseMove += RenovationWindow_MouseMove;

            Visible = true;

            Labels = new WindowCache<Labels, Text>(this);
            Windows = new WindowCache<uint, Window>(this);

            // The lot value control belongs to the parent rather than this panel, so it is found
            // and hidden through Parent.
            WindowBase childByID = Parent.GetChildByID(LotValueControlId, true);
            if (childByID != null)
            {
                childByID.Visible = false;
            }

            AddRemoveExternalEvents(true);

            // Fills the form once now; later refreshes come from the ModelUpdated handler hooked
            // above.
            DataToForm();
        }

        public override void Dispose()
        {
            AddRemoveExternalEvents(false);

            base.Dispose();
        }

        /// <summary>
        /// Removal runs only when the flag shows an earlier registration, so Dispose after an early
        /// Init return unhooks nothing.
        /// </summary>
        private void AddRemoveExternalEvents(bool add)
        {
            if (add && !mbExternalEventsRegistered)
            {
                Model.ModelUpdated += DataToForm;
                BuildController.EnterDesignMode += OnEnterDesignMode;
                BuildController.ExitDesignMode += OnExitDesignMode;
                BuyController.EnterDesignMode += OnEnterDesignMode;
                BuyController.ExitDesignMode += OnExitDesignMode;
                UIManager.GetSceneWindow().MouseMove += SceneWindow_MouseMove;
                mbExternalEventsRegistered = true;
            }
            else if (mbExternalEventsRegistered)
            {
                Model.ModelUpdated -= DataToForm;
                BuildController.EnterDesignMode -= OnEnterDesignMode;
                BuildController.ExitDesignMode -= OnExitDesignMode;
                BuyController.EnterDesignMode -= OnEnterDesignMode;
                BuyController.ExitDesignMode -= OnExitDesignMode;
                // The scene window is checked for null before its handler is removed.
                if (UIManager.GetSceneWindow() != null)
                {
                    UIManager.GetSceneWindow().MouseMove -= SceneWindow_MouseMove;
                }
                mbExternalEventsRegistered = false;
            }
        }

        /// <summary>
        /// The panel hides while either build or buy design mode is active and shows again when
        /// that mode exits.
        /// </summary>
        private void OnEnterDesignMode()
        {
            Visible = false;
        }

        private void OnExitDesignMode()
        {
            Visible = true;
        }

        /// <summary>
        /// Rebuilds the whole form from the model on each call, so every control is set on every
        /// refresh rather than only the ones that changed.
        /// </summary>
        private void DataToForm()
        {
            // Each value of the Labels enum is resolved by the cache to the child whose ID equals
            // that value's number.
            foreach (InteriorDesigner.Labels index in Labels.EnumValues)
            {
                Labels[index].Caption = Model.GetLabelText(index);
            }

            // For example, two known traits fill the icons at FirstTraitIconId and
            // FirstTraitIconId + 1 and leave iconControl at +2, so the later loop hides +2 through
            // +4.
            uint iconControl = FirstTraitIconId;
            foreach (ITraitEntryInfo entry in Model.GetKnownTraits())
            {
                Window iconWindow = Windows[iconControl];
                iconWindow.Visible = true;
                (iconWindow.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(entry.IconKey);
                iconWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(entry.TraitNameInfo, new object[0]);
                iconWindow.Enabled = true;
                iconWindow.Invalidate();

                // Removing the handler before adding it keeps exactly one handler per icon, even
                // though this method runs many times.
                iconWindow.MouseMove -= RenovationWindow_MouseMove;
                iconWindow.MouseMove += RenovationWindow_MouseMove;

                iconControl++;
            }

            // An unchanged iconControl means the model returned no known traits.
            if (iconControl == FirstTraitIconId)
            {
                Text noTraitsText = GetChildByID(NoKnownTraitsLabel, true) as Text;
                if (noTraitsText != null)
                {
                    noTraitsText.Visible = true;
                }
            }

            for (; iconControl < (FirstTraitIconId + MaxTraitIcons); iconControl++)
            {
                Window iconWindow = GetChildByID(iconControl, true) as Window;
                iconWindow.Visible = false;
            }

            // allSatisfied starts true, so an empty requirement list leaves the turn in button
            // enabled.
            uint rowControl = FirstRequirementRowId;
            bool allSatisfied = true;
            foreach (IRequirementModel requirement in Model.GetRequirements())
            {
                Window rowWindow = Windows[rowControl];
                // Inside each row, child 0 is the checkbox and child 1 is the label; both are
                // looked up directly under the row, not recursively.
                Window checkbox = rowWindow.GetChildByID(0, false) as Window;
                Text label = rowWindow.GetChildByID(1, false) as Text;
                rowWindow.Visible = true;
                // The Tag holds the requirement so that RequirementRow_MouseMove can report which
                // row the mouse is over.
                rowWindow.Tag = requirement;
                rowWindow.MouseMove -= RequirementRow_MouseMove;
                rowWindow.MouseMove += RequirementRow_MouseMove;

                bool satisfied = requirement.Satisfied;
                // DrawState follows Satisfied: 1 when the requirement is met and 0 when it is not.
                checkbox.DrawState = (uint)(satisfied ? 1 : 0);
                if (!satisfied)
                {
                    allSatisfied = false;
                }

                label.Caption = requirement.Label;

                rowControl++;
            }

            for (; rowControl < (FirstRequirementRowId + MaxRequirementRows); rowControl++)
            {
                Window rowWindow = Windows[rowControl];
                rowWindow.Visible = false;
            }

            Button turnInButton = GetChildByID(TurnInButton, true) as Button;
            turnInButton.Click -= OnTurnInClick;
            turnInButton.Click += OnTurnInClick;
            turnInButton.MouseMove -= RenovationWindow_MouseMove;
            turnInButton.MouseMove += RenovationWindow_MouseMove;
            // Turning in is possible only when every listed requirement is satisfied; otherwise
            // the tooltip gives the localized reason.
            turnInButton.Enabled = allSatisfied;
            if (allSatisfied)
            {
                turnInButton.TooltipText = "";
            }
            else
            {
                turnInButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/ToolTip/BuildBuy/InteriorDesigner:TurnInIncomplete", new object[0]);
            }

            // Autosizing runs last, after all captions and visibility changes are in place.
            AutosizeBaseController autosizeController = GetChildByID(AutoSizeBaseControllerId, true) as AutosizeBaseController;
            autosizeController.AutosizeFields();
        }

        private void RenovationWindow_MouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            Model.UserMousedOverRenovationWindow();
        }

        private void RequirementRow_MouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // A row whose Tag is not a requirement is ignored.
            IRequirementModel requirement = sender.Tag as IRequirementModel;
            if (requirement == null)
            {
                return;
            }

            Model.UserMousedOverRequirementRow(requirement);
        }

        private void OnTurnInClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            Model.TurnIn();

            // After turning in, leaves whichever of build or buy mode is active; build mode is
            // checked first.
            if (BuildController.Active)
            {
                Responder.Instance.BuildModel.ExitBuildMode();
            }
            else if (BuyController.Active)
            {
                Responder.Instance.BuyModel.ExitBuyMode();
            }

            args.Handled = true;
        }

        private void SceneWindow_MouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            Model.UserMousedOverSceneWindow();
        }
    }

    /// <summary>
    /// Looks up child windows of one parent by key, converting the key to a uint control ID. Each
    /// key's first lookup is stored and reused, including a null result.
    /// </summary>
    public class WindowCache<KeyType, ValueType> where KeyType : IConvertible where ValueType : WindowBase
    {
        private WindowBase mParent;
        private Dictionary<KeyType, ValueType> mCache = new Dictionary<KeyType, ValueType>();

        public WindowCache(WindowBase parent)
        {
            mParent = parent;
        }

        public ValueType this[KeyType key]
        {
            get
            {
                ValueType value;
                if (mCache.TryGetValue(key, out value))
                {
                    return value;
                }

                // For enum keys, ToUInt32 yields the enum's numeric value, which is used as the
                // control ID for a recursive search.
                value = mParent.GetChildByID(key.ToUInt32(null), true) as ValueType;
                mCache[key] = value;
                return value;
            }
        }

        /// <summary>
        /// Lists every value of KeyType; Enum.GetValues throws if KeyType is not an enum.
        /// </summary>
        public System.Collections.IEnumerable EnumValues
        {
            get
            {
                return Enum.GetValues(typeof(KeyType));
            }
        }
    }
}
