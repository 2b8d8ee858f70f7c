/*
 * Shows a modal dialog for one life event (a memory) of the sim taken from the HUD model. The
 * player can rename it, edit its description, set its nature when it is new, delete it, and share
 * it to Facebook and/or Twitter. Show builds the single instance, runs it modally and reads Result
 * afterwards; the constructor stores the event and then calls Init to wire the controls. Edits are
 * written back to the life event only in OnEnd on accept, or just before a share. Confirmations
 * and sharing run as OneShotFunctionTask objects added to the Simulator, so they can still run
 * after the dialog has ended.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.UI.Dialogs
{
	/// <summary>
	/// Binds one ILifeEvent to the controls of the layout named by kLayoutName, reusing the name,
	/// description, thumbnail and sharing check-box handling of ShareImageDialogBase.
	/// </summary>
	public class LifeEventDialog : ShareImageDialogBase
	{
		/// <summary>
		/// Ids of children in the layout; the code below looks controls up by the same numbers
		/// written as literals, so a changed id must be changed in both places.
		/// </summary>
		private enum ControlId
		{
			ButtonAccept = 2,
			ButtonReject,
			ButtonRemove = 182539904,
			ButtonUpload = 182539936,
			ButtonShare = 182539937,
			TextName = 182539856,
			TextAge = 182539840,
			TextDescription = 182539824,
			ImageThumbnail = 182539872,
			ImageSharedTrophy = 184089792,
			RadioTypeNegative = 184776352,
			RadioTypeNeutral = 184776384,
			RadioTypePositive = 184776400,
			CheckBoxTypeTwitter = 214332784,
			CheckBoxTypeFacebook = 214332768,
			FacebookIcon = 4,
			TwitterIcon = 5,
			WindowBackground = 4
		}

		private const string kLayoutName = "LifeEventDialog";

		private const int kWinExportID = 2;

		/// <summary>
		/// UpdateBackground picks one of these three images from the life event's nature.
		/// </summary>
		private static readonly ResourceKey kBackgroundGoodKey = ResourceKey.CreatePNGKey("memory_detail_type_good", 0u);

		private static readonly ResourceKey kBackgroundBadKey = ResourceKey.CreatePNGKey("memory_detail_type_bad", 0u);

		private static readonly ResourceKey kBackgroundNeutralKey = ResourceKey.CreatePNGKey("memory_detail_type_neutral", 0u);

		/// <summary>
		/// The one open instance; while it is non-null, Show does nothing and returns false, so a
		/// second request during an open dialog is dropped.
		/// </summary>
		private static LifeEventDialog sDialog = null;

		private ILifeEvent mLifeEvent;

		private Sims3.UI.CAS.ISimDescription mActor;

		/// <summary>
		/// When true, the delete button is disabled and the three nature radio buttons are shown.
		/// </summary>
		private bool mIsNewMemory;

		/// <summary>
		/// The localized name and description first shown; UpdateNameAndDescription writes back
		/// only values that differ from these.
		/// </summary>
		private string mSavedName;

		private string mSavedDescription;

		private Button mRadioButtonNegative;

		private Button mRadioButtonNeutral;

		private Button mRadioButtonPositive;

		private Window mBackgroundWindow;

		private Window mWindowSharedTrophy;

		private Button mUploadButton;

		private Button mShareButton;

		private Button mFacebookbutton;

		private Button mTwitterbutton;

		private WindowBase mFacebookIcon;

		private WindowBase mTwitterIcon;

		/// <summary>
		/// Each of these flips on every click of its check box in OnClickCheckButton.
		/// </summary>
		private bool mFacebookbuttonChecked;

		private bool mTwitterbuttonChecked;

		/// <summary>
		/// Set once a share has run; while false, accepting the dialog asks whether to share.
		/// </summary>
		private bool mSharedMemoryAlready;

		/// <summary>
		/// Kept so the polling task can dispose of itself and clear this field when done.
		/// </summary>
		private OneShotFunctionTask mRequestOnlineInformationOneShot;

		/// <summary>
		/// True only when the dialog ended through the accept id 2.
		/// </summary>
		private bool mResult;

		protected override uint ControlIdButtonAccept => 2u;

		protected override uint ControlIdButtonCancel => 3u;

		protected override uint ControlIdFacebookCheck => 214332768u;

		protected override uint ControlIdTwitterCheck => 214332784u;

		protected override uint ControlIdNameText => 182539856u;

		protected override uint ControlIdDescriptionText => 182539824u;

		protected override uint ControlIdThumbnailImage => 182539872u;

		protected override uint ControlIdFacebookIcon => 4u;

		protected override uint ControlIdTwitterIcon => 5u;

		public bool Result => mResult;

		/// <summary>
		/// Result is read after StartModal returns and before the using block disposes the dialog;
		/// sDialog is then cleared so a later call can open a new one.
		/// </summary>
		public static bool Show(ILifeEvent lifeEvent, bool isNewMemory)
		{
			bool result = false;
			if (sDialog == null)
			{
				using (sDialog = new LifeEventDialog(lifeEvent, isNewMemory))
				{
					sDialog.StartModal();
					result = sDialog.Result;
				}
				sDialog = null;
			}
			return result;
		}

		/// <summary>
		/// If the base class made no window, no fields are set and Init is not run.
		/// </summary>
		private LifeEventDialog(ILifeEvent lifeEvent, bool isNewMemory)
			: base("LifeEventDialog", 2)
		{
			if (mModalDialogWindow != null)
			{
				mActor = HudController.Instance.Model.GetSimDescription();
				mLifeEvent = lifeEvent;
				mSharedMemoryAlready = false;
				mIsNewMemory = isNewMemory;
				Init();
			}
		}

		protected override void Init()
		{
			base.Init();
			Button deleteButton = mModalDialogWindow.GetChildByID(182539904u, true) as Button;
			if (deleteButton != null)
			{
				deleteButton.Click += OnClickDeleteButton;
				// A memory that is still new cannot be deleted from here.
				if (mIsNewMemory)
				{
					deleteButton.Enabled = false;
				}
			}
			mUploadButton = mModalDialogWindow.GetChildByID(182539936u, true) as Button;
			if (mUploadButton != null)
			{
				mUploadButton.Click += OnClickUploadButton;
				// Upload and share buttons keep their handlers but start hidden.
				mUploadButton.Visible = false;
			}
			mShareButton = mModalDialogWindow.GetChildByID(182539937u, true) as Button;
			if (mShareButton != null)
			{
				mShareButton.Click += OnClickShareButton;
				mShareButton.Visible = false;
			}
			mTwitterbutton = mModalDialogWindow.GetChildByID(214332784u, true) as Button;
			mTwitterIcon = mModalDialogWindow.GetChildByID(5u, true);
			if (mTwitterbutton != null)
			{
				UpdateButton(mTwitterbutton, mTwitterIcon, SharingService.Twitter);
				mTwitterbutton.Click += OnClickCheckButton;
			}
			mFacebookbutton = mModalDialogWindow.GetChildByID(214332768u, true) as Button;
			// The Facebook icon is looked up under the Twitter icon's parent, so it stays null
			// when the Twitter icon is missing.
			if (mTwitterIcon != null)
			{
				mFacebookIcon = mTwitterIcon.Parent.GetChildByID(4u, true);
			}
			if (mFacebookbutton != null)
			{
				UpdateButton(mFacebookbutton, mFacebookIcon, SharingService.Facebook);
				mFacebookbutton.Click += OnClickCheckButton;
			}
			// The shared container of both check boxes is hidden when neither of them is visible.
			if (!mFacebookbutton.Visible && !mTwitterbutton.Visible)
			{
				mFacebookbutton.Parent.Visible = false;
			}
			else
			{
				mFacebookbutton.Parent.Visible = true;
			}
			Text val2 = mModalDialogWindow.GetChildByID(182539840u, true) as Text;
			if (val2 != null)
			{
				val2.Caption = mLifeEvent.GetLocalizedAge();
			}
			mRadioButtonNegative = mModalDialogWindow.GetChildByID(184776352u, true) as Button;
			mRadioButtonNegative.Click += OnClickRadioButton;
			// Nature can only be picked for a new memory.
			mRadioButtonNegative.Visible = mIsNewMemory;
			mRadioButtonNeutral = mModalDialogWindow.GetChildByID(184776384u, true) as Button;
			mRadioButtonNeutral.Click += OnClickRadioButton;
			mRadioButtonNeutral.Visible = mIsNewMemory;
			mRadioButtonPositive = mModalDialogWindow.GetChildByID(184776400u, true) as Button;
			mRadioButtonPositive.Click += OnClickRadioButton;
			mRadioButtonPositive.Visible = mIsNewMemory;
			mBackgroundWindow = mModalDialogWindow.GetChildByID(4u, true) as Window;
			// UpdateBackground reads mBackgroundWindow and mLifeEvent, so both must be set before
			// this call.
			UpdateBackground();
			mWindowSharedTrophy = mModalDialogWindow.GetChildByID(184089792u, true) as Window;
			UpdateSharedTrophy();
			mModalDialogWindow.Visible = true;
		}

		protected override void InitNameText()
		{
			mSavedName = mLifeEvent.GetLocalizedName(mActor);
			TextEditName.Caption = mSavedName;
			TextEditName.CursorIndex = 0u;
		}

		protected override void InitDescriptionText()
		{
			mSavedDescription = mLifeEvent.GetLocalizedDescription(mActor);
			TextEditDescription.Caption = mSavedDescription;
			TextEditDescription.CursorIndex = 0u;
		}

		/// <summary>
		/// The snapshot becomes the thumbnail's normal-state image; clicking it opens the full
		/// snapshot.
		/// </summary>
		protected override void InitImageThumbnail()
		{
			((StdDrawable)ButtonImageThumbnail.Drawable)[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(mLifeEvent.Snapshot);
			ButtonImageThumbnail.Invalidate();
			ButtonImageThumbnail.Click += OnClickSnapshot;
		}

		/// <summary>
		/// Sims3Web and Facebook have their own localized text; Twitter and any other service get
		/// an empty string.
		/// </summary>
		private static string GetDisabledTooltipText(SharingService service)
		{
			switch (service)
			{
			case SharingService.Sims3Web:
				return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:UploadToSims3WebDisabled", new object[0]);
			case SharingService.Facebook:
				return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:UploadToFacebookDisabled", new object[0]);
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// The dialog ends at once; the share question is queued as a task and runs afterwards, and
		/// a yes leads to a login prompt and then ShareTask. Once a share has been done, no
		/// question is asked.
		/// </summary>
		protected override void OnClickAcceptButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (!mSharedMemoryAlready)
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(delegate
				{
					if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("SocialFeatures:ShareMemoryAreYouSureTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:Yes", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:No", new object[0])))
					{
						LoginDialog.PromptIfSuccessCall(new Function(ShareTask));
					}
				})));
			}
			EndDialog(sender.ID);
		}

		protected override void OnClickEndButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			EndDialog(sender.ID);
		}

		private void OnClickUploadButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			LoginDialog.PromptIfSuccessCall(new Function(ShareTask));
		}

		private void OnClickShareButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			LoginDialog.PromptIfSuccessCall(new Function(ShareTask));
		}

		/// <summary>
		/// The confirmation runs in a task; on confirm the actor forgets the event and the dialog
		/// ends with the delete button's id, which is not 2, so OnEnd saves no edits and Result
		/// stays false.
		/// </summary>
		private void OnClickDeleteButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(delegate
			{
				if (AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:DeleteConfirmation", new object[0])))
				{
					mLifeEvent.Forget(mActor);
					EndDialog(sender.ID);
				}
			})));
		}

		/// <summary>
		/// The nature is written to the life event at once, not deferred to accept, and the
		/// background follows it.
		/// </summary>
		private void OnClickRadioButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			switch (sender.ID)
			{
			case 184776352u:
				mLifeEvent.UpdateNature(LifeEventNature.Negative);
				break;
			case 184776384u:
				mLifeEvent.UpdateNature(LifeEventNature.Neutral);
				break;
			case 184776400u:
				mLifeEvent.UpdateNature(LifeEventNature.Positive);
				break;
			}
			UpdateBackground();
			eventArgs.Handled = true;
		}

		/// <summary>
		/// The local flag is toggled before the base handler runs, then the background is redrawn.
		/// </summary>
		protected override void OnClickCheckButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			switch (sender.ID)
			{
			case 214332768u:
				mFacebookbuttonChecked = !mFacebookbuttonChecked;
				break;
			case 214332784u:
				mTwitterbuttonChecked = !mTwitterbuttonChecked;
				break;
			}
			base.OnClickCheckButton(sender, eventArgs);
			UpdateBackground();
		}

		/// <summary>
		/// Nothing happens when the event has no snapshot; otherwise the viewer opens from a task.
		/// </summary>
		private void OnClickSnapshot(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mLifeEvent.HasSnapshot)
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(delegate
				{
					LifeEventSnapshotDialog.Show(mLifeEvent.Snapshot);
				})));
			}
		}

		/// <summary>
		/// Only the accept id saves edits and sets Result; for example, ending with cancel id 3
		/// discards the typed name and description.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			if (endID == 2)
			{
				UpdateNameAndDescription();
				mResult = true;
			}
			return base.OnEnd(endID);
		}

		/// <summary>
		/// Starts a task that asks for a status update and polls for it.
		/// </summary>
		private void RequestOnlineInformation()
		{
			mRequestOnlineInformationOneShot = new OneShotFunctionTask(new Function(RequestOnlineInformationOneShot));
			Simulator.AddObject(mRequestOnlineInformationOneShot);
		}

		/// <summary>
		/// Yields with Sleep(0) on each pass until the update completes or the dialog's window is
		/// gone; if the window goes first, UpdateOnlineInformation is skipped. The task then
		/// disposes of itself.
		/// </summary>
		private void RequestOnlineInformationOneShot()
		{
			OnlineFeatures.RequestStatusUpdate();
			while (mModalDialogWindow != null)
			{
				if (OnlineFeatures.IsStatusUpdateComplete())
				{
					UpdateOnlineInformation();
					break;
				}
				Simulator.Sleep(0u);
			}
			mRequestOnlineInformationOneShot.Dispose();
			mRequestOnlineInformationOneShot = null;
		}

		protected override void UpdateOnlineInformation()
		{
			base.UpdateOnlineInformation();
		}

		/// <summary>
		/// If the description still equals the custom-memory placeholder text, the default memory
		/// description replaces it; for example, an untouched placeholder is saved as the default
		/// text when that differs from mSavedDescription.
		/// </summary>
		private void UpdateNameAndDescription()
		{
			string caption = TextEditName.Caption;
			string description = TextEditDescription.Caption;
			if (caption != mSavedName)
			{
				mLifeEvent.UpdateName(caption);
			}
			if (description == Responder.Instance.LocalizationModel.LocalizeString("Gameplay/ActorSystems/LifeEventManager:CustomMemoryDescription", new object[0]))
			{
				description = Responder.Instance.LocalizationModel.LocalizeString("SocialFeatures:MemoryDefaultDesc", new object[0]);
			}
			if (description != mSavedDescription)
			{
				mLifeEvent.UpdateDescription(description);
			}
		}

		/// <summary>
		/// Any nature other than Negative or Positive gets the neutral image.
		/// </summary>
		private void UpdateBackground()
		{
			ResourceKey image;
			switch (mLifeEvent.Nature)
			{
			case LifeEventNature.Negative:
				image = kBackgroundBadKey;
				break;
			case LifeEventNature.Positive:
				image = kBackgroundGoodKey;
				break;
			default:
				image = kBackgroundNeutralKey;
				break;
			}
			((ImageDrawable)mBackgroundWindow.Drawable).Image = UIManager.LoadUIImage(image);
			mBackgroundWindow.Invalidate();
		}

		private void UpdateSharedTrophy()
		{
			mWindowSharedTrophy.Visible = mLifeEvent.IsShared;
		}

		/// <summary>
		/// Stops with a message when offline, does nothing when not logged in, and stops with a
		/// message when the account has no registered product. Flags then build up: 2 for a
		/// confirmed Facebook share and 8 for a confirmed Twitter share, so both give 10. Share is
		/// called even when the value stays 0.
		/// </summary>
		public void ShareTask()
		{
			if (!OnlineFeatures.IsConnectedToInternet())
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg", new object[0]));
				return;
			}
			bool flag = SocialFeaturesUIManager.IsLoggedIn();
			if (flag)
			{
				Sims3.SimIFace.SocialFeatures.Profile.RefreshProfile(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), 10u, 10u);
				bool flag2 = Sims3.SimIFace.SocialFeatures.Profile.HasRegisteredProduct(Sims3.SimIFace.SocialFeatures.Accounts.GetID());
				if (!flag2)
				{
					SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:NoRegisteredGames", new object[0]));
					return;
				}
				uint num = 0u;
				if (FacebookButtonChecked && AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:FacebookShareConfirmation", new object[0])))
				{
					// An invalid token leads to a credentials prompt; if that fails, Facebook is
					// left out of the flags.
					bool flag3 = Sims3.SimIFace.SocialFeatures.Profile.GetPrivacySettingsIsFbTokenValid(Sims3.SimIFace.SocialFeatures.Accounts.GetID()) == CR_PRIVACY_STATUS.Valid;
					if (!flag3)
					{
						flag3 = InGameBrowser.PromptForFacebookCredentialsIfNeeded();
					}
					if (flag3)
					{
						num |= 2;
					}
				}
				if (TwitterButtonChecked && AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:TwitterShareConfirmation", new object[0])))
				{
					// The Twitter token is checked the same way, and a failed prompt leaves
					// Twitter out.
					bool flag4 = Sims3.SimIFace.SocialFeatures.Profile.GetPrivacySettingsIsTwitterTokenValid(Sims3.SimIFace.SocialFeatures.Accounts.GetID()) == CR_PRIVACY_STATUS.Valid;
					if (!flag4)
					{
						flag4 = InGameBrowser.PromptForTwitterCredentialsIfNeeded();
					}
					if (flag4)
					{
						num |= 8;
					}
				}
				// Pending edits are saved before sharing so the shared memory carries the current
				// name and description, even if the dialog is later closed without accepting.
				// Once the dialog has ended its edits were already committed by OnEnd and its
				// windows are gone, so only the share itself is done.
				if (mModalDialogWindow != null)
				{
					UpdateNameAndDescription();
				}
				mLifeEvent.Share(num, mActor);
				if (mModalDialogWindow != null)
				{
					UpdateSharedTrophy();
				}
				// Set even when no service was added, so a later accept asks nothing.
				mSharedMemoryAlready = true;
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:ShareFBTwitterSuccessTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:ShareFBTwitterSuccessMsg", new object[0]));
			}
		}
	}
}
