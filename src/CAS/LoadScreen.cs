/*
 * Shows a full-window modal load screen while Create-a-Sim starts up, and closes it once the CAS
 * model has finished processing. Show queues Task on the simulator, and Task runs the whole life
 * of one instance: it constructs the dialog, blocks in StartModal, then disposes it. The
 * constructor picks the caption, icon and background from the current CAS mode. After
 * BeginWatchingSimState, a per-frame tick waits for processing to end, then hides the window and
 * switches to a second tick that stops the modal once the shade has faded. The static sDialog is
 * the state shared by all these calls.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.UI.CAS
{
	public class LoadScreen : ModalDialog
	{
		protected enum ControlID : uint
		{
			kMessageTextID = 0x00000001,
			kAnimHolder = 0x00000002,
			kImage = 0x00000003,
			kCABBackground = 0x0F86CCB0,
		}

		protected const string kLayoutName = "CASLoadScreen";
		private const int kWinExportID = 0x00000001;

		/// <summary>
		/// Set by Task before StartModal and cleared only in Dispose, so it is non-null for exactly
		/// the time the modal loop runs; every public static entry point checks it.
		/// </summary>
		private static LoadScreen sDialog;
		private Window mAnimHolder;

		public static void Show()
		{
			// A second Show while a screen exists, or while modal dialogs are disabled, does
			// nothing.
			if ((EnableModalDialogs && (sDialog == null)))
			{
				Simulator.AddObject(new OneShotFunctionTask(Task));
				// Sleeping zero ticks yields when the caller is in a yielding context, giving the
				// queued task a chance to start and create the dialog.
				if (Simulator.CheckYieldingContext(false))
				{
					Simulator.Sleep(0);
				}
			}
		}

		public static void BeginWatchingSimState()
		{
			if (sDialog != null)
			{
				sDialog.SetupTick();
			}
		}

		private static void Task()
		{
			sDialog = new LoadScreen();
			// StartModal blocks this task until StopModal or EndDialog ends the loop, so Dispose
			// runs only after the screen has closed.
			sDialog.StartModal();
			sDialog.Dispose();
		}

		public static void Close()
		{
			if (sDialog != null)
			{
				sDialog.EndDialog(0);
			}
		}

		public static bool Loading()
		{
			// True from construction until Dispose, which includes the fade-out phase.
			return !(sDialog == null);
		}

		public LoadScreen()
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseTask, null)
		{
			UIManager.SetOverrideCursor(4099u);
			mEnableBackgroundDarkening = false;
			if (this.mModalDialogWindow != null)
			{
				this.mModalDialogWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(this.OnEffectFinished);
				this.mAnimHolder = (this.mModalDialogWindow.GetChildByID((uint)ControlID.kAnimHolder, true) as Window);
				// Stretches the dialog over its parent's area, so the load screen covers the whole
				// parent rather than keeping its layout size.
				this.mModalDialogWindow.Area = this.mModalDialogWindow.Parent.Area;
				if (this.mAnimHolder != null)
				{
					UIManager.WinAttachToCycle(this.mAnimHolder, 1f / 36f);
				}

				Text message = this.mModalDialogWindow.GetChildByID((uint)ControlID.kMessageTextID, true) as Text;
				// The mode decides the caption; the default branch keeps the layout's own caption
				// and only may swap the icon.
				switch (Responder.Instance.CASModel.CASMode)
				{
					case CASMode.CreateABot:
					case CASMode.EditABot:
						message.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Loadscreen:CABCaption");
						Window icon = this.mModalDialogWindow.GetChildByID((uint)ControlID.kImage, true) as Window;
						if (icon != null)
						{
							ImageDrawable image = icon.Drawable as ImageDrawable;
							if (image != null)
							{
								ResourceKey key = ResourceKey.CreatePNGKey("miniLoadCASB_icon", 0);
								image.Image = UIManager.LoadUIImage(key);
								icon.Invalidate();
							}
						}

						WindowBase newCAB = this.mModalDialogWindow.GetChildByID((uint)ControlID.kCABBackground, true);
						newCAB.Visible = true;

						break;

					case CASMode.Stylist:

						if (Responder.Instance.CASModel.IsEditingUniform)
						{
							message.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Loadscreen:EditUniform");
						}
						else
						{
							message.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Loadscreen:StylingCaption");
						}

						break;
					case CASMode.Tattoo:
						message.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Loadscreen:TattooCaption");
						break;
					case CASMode.PlasticSurgeryBody:
					case CASMode.PlasticSurgeryFace:
						message.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Loadscreen:PlasticSurgery");
						break;
					case CASMode.Mermaid:
						message.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Loadscreen:Mermaid");
						break;
					default:

						// The CASP icon is swapped in only when this product version is installed;
						// otherwise the layout's image stays.
						if (GameUtils.IsInstalled(ProductVersion.EP6))
						{
							Window icon2 = this.mModalDialogWindow.GetChildByID((uint)ControlID.kImage, true) as Window;
							if (icon2 != null)
							{
								ImageDrawable image = icon2.Drawable as ImageDrawable;
								if (image != null)
								{
									ResourceKey key = ResourceKey.CreatePNGKey("miniLoadCASP_icon", 0);
									image.Image = UIManager.LoadUIImage(key);
									icon2.Invalidate();
								}
							}
						}

						break;
				}

				// Clears the default button and both sounds; the enter sound is played instead by
				// OnWaitTick when loading ends.
				SelectedID = 0;
				OpenSound = null;
				CloseSound = null;
			}
		}

		private void SetupTick()
		{
			// Nothing watches the CAS model until this is called, so without it the screen stays
			// up until Close is called.
			this.mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(this.OnWaitTick);
		}

		private void OnWaitTick(WindowBase sender, UIEventArgs args)
		{
			ICASModel model = Responder.Instance.CASModel;
			// While the model is still processing, each tick returns without doing anything.
			if (!model.IsProcessing())
			{
				this.mModalDialogWindow.Visible = false;
				// The handler swap happens once: the wait tick removes itself and adds the fade
				// tick, so the two never both run.
				this.mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(this.OnWaitTick);
				this.mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(this.OnFadeTick);
				Audio.StartSound("ui_cas_enter");
			}
		}

		private void OnFadeTick(WindowBase sender, UIEventArgs args)
		{
			// The modal ends only when the shade alpha has reached exactly 0 after the window was
			// hidden.
			if (this.mModalDialogWindow.ShadeColor.Alpha == 0)
			{
				this.StopModal();
			}
		}

		private void Dispose()
		{
			UIManager.WinDetachFromCycle(this.mAnimHolder);
			// Both tick handlers are removed because the dialog may end in either phase, through
			// Close or through the fade.
			this.mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(this.OnFadeTick);
			this.mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(this.OnWaitTick);
			// Clearing the static before base disposal lets a later Show create a new screen.
			sDialog = null;
			UIManager.SetOverrideCursor(0u);
			base.Dispose();
		}

		private void OnEffectFinished(WindowBase sender, UIHandledEventArgs args)
		{
			// Marks every effect-finished event handled on this window.
			args.Handled = true;
		}

		/// <summary>
		/// OK and Cancel triggers are empty, so the screen ends only through the fade path or
		/// Close.
		/// </summary>
		public override void OnTriggerOk()
		{
		}

		public override void OnTriggerCancel()
		{
		}
	}
}
