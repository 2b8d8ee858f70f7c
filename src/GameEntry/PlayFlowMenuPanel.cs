/*
 * Main play-flow menu window with three choices: go to CAS, start the in-world flow, or start the
 * import flow. Load builds the layout, takes its window exported as ID 1 as the shared gSingleton
 * and hides it. Init then finds the child buttons and wires their click and focus events, and
 * Dispose removes them again. The controller shows the panel through Startup and hides it through
 * Shutdown, and focus changes swap the instruction text between per-button hints and the welcome
 * message.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.GameEntry
{
	public class PlayFlowMenuPanel : Window, PlayFlowController.IFlow
	{
		/// <summary>
		/// Starts hidden; Startup makes it visible when the controller activates this flow.
		/// </summary>
		public PlayFlowMenuPanel(uint winHandle)
			: base(winHandle)
		{
			Visible = false;
		}

		#region Overrides

		public override void Init()
		{
			// Lookups search child windows recursively, and the results are used without null
			// checks, so every ID used here must exist in the layout.
			mMenuPanel = GetChildByID((uint)ControlIDs.MenuPanel, true) as Window;

			// With EP9 installed, the CAS button caption becomes the localized create-household
			// string; otherwise the layout's own caption stays.
			if (GameUtils.IsInstalled(ProductVersion.EP9))
			{
				Text text = GetChildByID((uint)ControlIDs.CAStext, true) as Text;
				text.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTownLibraryPanel:CreateHousehold");
			}

			mCASButton = GetChildByID((uint)ControlIDs.CASButton, true) as Button;
			mInWorldButton = GetChildByID((uint)ControlIDs.InWorldButton, true) as Button;
			mImportButton = GetChildByID((uint)ControlIDs.ImportButton, true) as Button;

			// All three buttons share one click handler and one focus handler, which tell them
			// apart by comparing sender.
			mCASButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMenuButtonClick);
			mInWorldButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMenuButtonClick);
			mImportButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMenuButtonClick);

			mCASButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnMenuButtonChangeFocus);
			mInWorldButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnMenuButtonChangeFocus);
			mImportButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnMenuButtonChangeFocus);

			// Losing focus on the whole panel restores the welcome instruction and undoes any
			// per-button hint.
			mMenuPanel.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnPanelLostFocus);
		}

		public override void Dispose()
		{
			base.Dispose();

			// Removing a freshly created delegate works because C# matches delegates by target and
			// method, not by instance.
			mCASButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnMenuButtonClick);
			mInWorldButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnMenuButtonClick);
			mImportButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnMenuButtonClick);

			mCASButton.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnMenuButtonChangeFocus);
			mInWorldButton.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnMenuButtonChangeFocus);
			mImportButton.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnMenuButtonChangeFocus);

			mMenuPanel.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(OnPanelLostFocus);
		}
		#endregion

		internal static PlayFlowMenuPanel Load()
		{
			// The panel must be the window exported under ID 1 in this layout; otherwise the as
			// cast gives null and setting Visible throws.
			ResourceKey playFlowMenuPanelLayoutKey = ResourceKey.CreateUILayoutKey("PlayFlowMenuPanel", 0);
			sPlayFlowMenuPanelLayout = UIManager.LoadLayoutAndAddToWindow(playFlowMenuPanelLayoutKey, UICategory.GameEntry);

			WindowBase win = sPlayFlowMenuPanelLayout.GetWindowByExportID(1);
			gSingleton = win as PlayFlowMenuPanel;
			gSingleton.Visible = false;

			return gSingleton;
		}

		internal static void Unload()
		{
			// Each step checks for null first, so calling Unload twice, or before Load, does
			// nothing more.
			if (gSingleton != null)
			{
				gSingleton.Visible = false;
				gSingleton = null;
			}

			if (sPlayFlowMenuPanelLayout != null)
			{
				// The layout is shut down before it is disposed, and the static field is cleared
				// so the next Load builds a fresh layout.
				sPlayFlowMenuPanelLayout.Shutdown();
				sPlayFlowMenuPanelLayout.Dispose();
				sPlayFlowMenuPanelLayout = null;
			}
		}

		/// <summary>
		/// CAS is entered through the play-flow model, while the other two buttons hand control to
		/// another IFlow through the controller.
		/// </summary>
		private void OnMenuButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (sender == mCASButton)
			{
				Model.GotoCAS();
			}
			else if (sender == mInWorldButton)
			{
				PlayFlowController.Singleton.ActivateFlow(PlayFlowController.Singleton.InWorldFlow);
			}
			else if (sender == mImportButton)
			{
				PlayFlowController.Singleton.ActivateFlow(PlayFlowController.Singleton.ImportFlow);
			}
		}

		private void OnMenuButtonChangeFocus(WindowBase sender, UIFocusChangeEventArgs args)
		{
			// Only gaining focus changes the text; losing focus is handled by OnPanelLostFocus on
			// the panel.
			if (args.FocusAcquired)
			{
				if (sender == mCASButton)
				{
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.CASButtonTooltip);
				}
				else if (sender == mInWorldButton)
				{
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.InWorldButtonTooltip);
				}
				else if (sender == mImportButton)
				{
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ImportButtonTooltip);
				}
			}
		}

		private void OnPanelLostFocus(WindowBase sender, UIFocusChangeEventArgs args)
		{
			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.Welcome);
		}

		#region IFlow

		public void Startup()
		{
			Visible = true;
			// No nav buttons are shown while the menu is up, so its own buttons are the only way
			// forward.
			PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.None);
			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.Welcome);
		}

		public void Shutdown()
		{
			Visible = false;
			// Blanks the instruction area so that the next flow starts with no message.
			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.None);
		}

		/// <summary>
		/// The menu reacts only to its own buttons; controller navigation, maptag and bin events
		/// change nothing here.
		/// </summary>
		public void OnNavigation(PlayFlowController.NavigationType navType)
		{

		}

		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{

		}

		public void BinSelection(IExportBinContents binItem)
		{
		}

		#endregion

		/// <summary>
		/// Read on every use rather than cached, so it follows whatever PlayFlowModel the Responder
		/// currently holds.
		/// </summary>
		private IPlayFlowModel Model
		{
			get
			{
				return Responder.Instance.PlayFlowModel;
			}
		}

		private enum ControlIDs : uint
		{
			MenuPanel = 0xAB000,
			CASButton = 0xAB001,
			InWorldButton = 0xAB002,
			ImportButton = 0xAB003,
			CAStext = 0xAB004
		}

		private Window mMenuPanel;
		private Button mCASButton;
		private Button mInWorldButton;
		private Button mImportButton;

		private static Layout sPlayFlowMenuPanelLayout;
		/// <summary>
		/// Set by Load and cleared by Unload; null while the layout is not loaded.
		/// </summary>
		internal static PlayFlowMenuPanel gSingleton = null;
	}
}
