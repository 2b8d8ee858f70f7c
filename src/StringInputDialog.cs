/*
 * Shows a modal text-entry dialog and returns what the player typed. Every Show overload fills in
 * defaults and ends up in the eleven-argument Show, which builds a StringInputDialog, runs
 * StartModal and reads Result; with modal dialogs disabled and not forced it returns the default
 * text instead. The constructor loads a layout, grows it to fit the title and prompt, wires one
 * TextValidate handler per Validation mode to enable or disable OK, and decides whether Cancel is
 * allowed. Button clicks and controller triggers end the dialog through EndDialog, and OnEnd
 * copies the edit box text into Result only for the OK id.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI
{
	public class StringInputDialog : ModalDialog
	{
		/// <summary>
		/// Thumbnail variant with no prompt text; position (-1,-1) makes the constructor centre the
		/// dialog.
		/// </summary>
		public static string Show(string titleText, ThumbnailKey thumbnail, string defaultEntryText, int maxLength, StringInputDialog.Validation validation)
		{
			return StringInputDialog.Show(titleText, string.Empty, defaultEntryText, maxLength, thumbnail, new Vector2(-1f, -1f), validation, false, ModalDialog.PauseMode.PauseSimulator, false, false);
		}

		/// <summary>
		/// numbersOnly maps to Validation.Number, otherwise None; maxLength -1 leaves the layout's
		/// own text limit in place.
		/// </summary>
		public static string Show(string titleText, string promptText, string defaultEntryText, bool numbersOnly)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), ((numbersOnly) ? StringInputDialog.Validation.Number : StringInputDialog.Validation.None), false, ModalDialog.PauseMode.PauseSimulator, false, false);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText, bool numbersOnly, bool multiLine)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), ((numbersOnly) ? StringInputDialog.Validation.Number : StringInputDialog.Validation.None), multiLine, ModalDialog.PauseMode.PauseSimulator, false, false);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText, bool numbersOnly, int maxLength)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, maxLength, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), ((numbersOnly) ? StringInputDialog.Validation.Number : StringInputDialog.Validation.None), false, ModalDialog.PauseMode.PauseSimulator, false, false);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText, bool numbersOnly, ModalDialog.PauseMode pauseMode)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), ((numbersOnly) ? StringInputDialog.Validation.Number : StringInputDialog.Validation.None), false, pauseMode, false, false);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), StringInputDialog.Validation.None, false, ModalDialog.PauseMode.PauseSimulator, false, false);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText, StringInputDialog.Validation validation)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), validation, false, ModalDialog.PauseMode.PauseSimulator, false, false);
		}

		/// <summary>
		/// Routes through the positioned overload, which supplies the invalid thumbnail and false
		/// for both forceShowDialog and nullOnCancel.
		/// </summary>
		public static string Show(string titleText, string promptText, string defaultEntryText, int maxLength, StringInputDialog.Validation validation)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, maxLength, new Vector2(-1f, -1f), validation, false, ModalDialog.PauseMode.PauseSimulator);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText, int maxLength, Vector2 position, StringInputDialog.Validation validation, bool multiLine, ModalDialog.PauseMode pauseMode)
		{
			return StringInputDialog.Show(titleText, promptText, defaultEntryText, maxLength, ThumbnailKey.kInvalidThumbnailKey, position, validation, multiLine, pauseMode, false, false);
		}

		public static string Show(string titleText, string promptText, string defaultEntryText, int maxLength, ThumbnailKey thumbnail, Vector2 position, StringInputDialog.Validation validation, bool multiLine, ModalDialog.PauseMode pauseMode, bool forceShowDialog, bool nullOnCancel)
		{
			string result;
			// With dialogs disabled and not forced, no UI appears and the caller gets the default
			// text, or "###" when that is null or empty, so this path never returns an empty
			// string.
			if (ModalDialog.EnableModalDialogs || forceShowDialog)
			{
				// The using block disposes the dialog once StartModal returns; by then Result
				// holds whatever OnEnd stored.
				using (StringInputDialog stringInputDialog = new StringInputDialog(titleText, promptText, defaultEntryText, maxLength, thumbnail, position, validation, multiLine, pauseMode, nullOnCancel, string.Empty))
				{
					stringInputDialog.StartModal();
					result = stringInputDialog.Result;
					return result;
				}
			}
			if (string.IsNullOrEmpty(defaultEntryText))
			{
				defaultEntryText = "###";
			}
			result = defaultEntryText;
			return result;
		}

		/// <summary>
		/// Last validity seen by TextValidateFilename, so the OK tooltip is re-localized only when
		/// validity flips.
		/// </summary>
		private bool mWasValid = true;

		/// <summary>
		/// Starts empty, so a cancelled dialog yields "" unless nullOnCancel turns it into null.
		/// </summary>
		private string mResult = "";

		/// <summary>
		/// An empty layoutName picks the single- or multi-line layout, and 4096 equals
		/// kWinExportID. All setup below is skipped when the base produced no window, leaving
		/// Result empty.
		/// </summary>
		public StringInputDialog(string titleText, string promptText, string defaultEntryText, int maxLength, ThumbnailKey thumbnail, Vector2 position, StringInputDialog.Validation validation, bool multiLine, ModalDialog.PauseMode pauseMode, bool nullOnCancel, string layoutName) : base((layoutName.Length > 0) ? layoutName : (multiLine ? "MultiLineStringInputDialog" : "StringInputDialog"), 4096, true, pauseMode, null)
		{
			if (base.mModalDialogWindow != null)
			{
				this.mNullOnCancel = nullOnCancel;
				// Holds each control's height before AutoSize so any growth can be measured
				// against it.
				float height = 0f;
				Rect area = base.mModalDialogWindow.Area;
				Text titleControl = base.mModalDialogWindow.GetChildByID(5U, true) as Text;
				if (titleControl != null)
				{
					Rect area2 = titleControl.Area;
					height = area2.Height;
					titleControl.Caption = titleText;
					titleControl.AutoSize(true);
					Rect area3 = titleControl.Area;
					// If the title grew, control 7 (kInputAreaBG) moves down by the growth and the
					// window grows by the same amount; for example, a title going from 20 to 44
					// high moves it down 24 and adds 24 to the dialog height.
					if (area3.Height > height)
					{
						WindowBase childByID = base.mModalDialogWindow.GetChildByID(7U, true);
						if (childByID != null)
						{
							Rect area4 = childByID.Area;
							// Only the top-left y changes; the bottom-right corner is kept.
							Rect area5 = new Rect(new Vector2(area4.TopLeft.x, childByID.Area.TopLeft.y + (titleControl.Area.Height - height)), childByID.Area.BottomRight);
							childByID.Area = area5;
						}
						// area is reused later for positioning, so it must carry the enlarged
						// height.
						area.Height += titleControl.Area.Height - height;
						base.mModalDialogWindow.Area = area;
					}
				}
				// The prompt is control 1 (kPromptTextID).
				WindowBase windowBase = base.mModalDialogWindow.GetChildByID(1U, true) as Text;
				if (windowBase != null)
				{
					Rect area6 = windowBase.Area;
					height = area6.Height;
					(windowBase as Text).Caption = promptText;
					(windowBase as Text).AutoSize(true);
					Rect area7 = windowBase.Area;
					// A taller prompt grows the window; otherwise the prompt's original height is
					// restored, undoing any shrink from AutoSize.
					if (area7.Height > height)
					{
						// Re-read because the title step may already have enlarged the window.
						area = base.mModalDialogWindow.Area;
						area.Height += windowBase.Area.Height - height;
						base.mModalDialogWindow.Area = area;
					}
					else
					{
						windowBase.Area = new Rect(windowBase.Area.TopLeft, new Vector2(windowBase.Area.BottomRight.x, windowBase.Area.TopLeft.y + height));
					}
				}
				// A valid thumbnail replaces the prompt: image window 8 is shown and the prompt
				// hidden, but only when that window's drawable is an ImageDrawable.
				if (thumbnail != ThumbnailKey.kInvalidThumbnailKey)
				{
					Window window = base.mModalDialogWindow.GetChildByID(8U, true) as Window;
					if (window != null)
					{
						ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
						if (imageDrawable != null)
						{
							imageDrawable.Image = UIManager.GetThumbnailImage(thumbnail);
							window.Visible = true;
							window.Invalidate();
							if (windowBase != null)
							{
								windowBase.Visible = false;
							}
						}
					}
				}
				TextEdit textEdit = base.mModalDialogWindow.GetChildByID(2U, true) as TextEdit;
				// Filename and SaveGameName impose fixed limits of 60 and 23, the
				// kMaxFilenameLength and kMaxSavegamenameLength values, which override maxLength;
				// otherwise only a positive maxLength changes the limit.
				if (validation == StringInputDialog.Validation.Filename)
				{
					textEdit.MaxTextLength = 60U;
				}
				else if (validation == StringInputDialog.Validation.SaveGameName)
				{
					textEdit.MaxTextLength = 23U;
				}
				else if (maxLength > 0)
				{
					textEdit.MaxTextLength = (uint)maxLength;
				}
				if (textEdit != null)
				{
					// With default text, the entry style is applied at once and the text kept,
					// because null event args skip the clearing branch. With no default, the first
					// click or first keystroke applies the style and removes both one-shot
					// handlers.
					if (defaultEntryText != "")
					{
						textEdit.Caption = defaultEntryText;
						// Together with OnTick, which later puts the cursor at the end, this
						// anchors a selection spanning the whole default text.
						textEdit.AnchorIndex = 0U;
						this.OnTextEditFirstMouseDown(textEdit, null);
					}
					else
					{
						textEdit.MouseDown += this.OnTextEditFirstMouseDown;
						textEdit.TextChange += this.OnTextChange;
					}
				}
				// Each mode gets at most one TextValidate handler: Filename, SaveGameName and
				// ForceSaveGame share the filename check, both SimName modes share the name check,
				// NoneAllowEmptyOK gets none, and None falls to the basic non-empty check.
				switch (validation)
				{
				case StringInputDialog.Validation.Number:
					textEdit.TextValidate += this.TextValidateNumeric;
					break;
				case StringInputDialog.Validation.Filename:
					textEdit.TextValidate += this.TextValidateFilename;
					break;
				case StringInputDialog.Validation.SaveGameName:
					textEdit.TextValidate += this.TextValidateFilename;
					break;
				case StringInputDialog.Validation.SimNameText:
				case StringInputDialog.Validation.SimNameTextAllowCancel:
					textEdit.TextValidate += this.TextValidateSimNameText;
					break;
				case StringInputDialog.Validation.ObjectRequireName:
					textEdit.TextValidate += this.TextValidateObjectRequireName;
					break;
				case StringInputDialog.Validation.TextOnly:
					textEdit.TextValidate += this.TextValidateTextOnly;
					break;
				case StringInputDialog.Validation.FloatNumber:
					textEdit.TextValidate += this.TextValidateFloat;
					break;
				case StringInputDialog.Validation.ForceSaveGame:
					textEdit.TextValidate += this.TextValidateFilename;
					break;
				case StringInputDialog.Validation.NoneAllowEmptyOK:
					break;
				default:
					textEdit.TextValidate += this.TextValidateBasic;
					break;
				}
				// Both coordinates must be negative to centre, so a position of (-1, 200) places
				// the dialog at x = -1.
				if (position.x < 0f && position.y < 0f)
				{
					base.mModalDialogWindow.CenterInParent();
				}
				else
				{
					// Keeps the possibly enlarged size and moves the top-left to position; for
					// example, a 400x200 area at (100,50) becomes (100,50)-(500,250).
					float dialogWidth = area.BottomRight.x - area.TopLeft.x;
					float dialogHeight = area.BottomRight.y - area.TopLeft.y;
					float left = position.x;
					float top = position.y;
					area.Set(left, top, left + dialogWidth, top + dialogHeight);
					base.mModalDialogWindow.Area = area;
				}
				// OK and Cancel are looked up among direct children only, unlike the recursive
				// lookups used for the other controls.
				this.mOkButton = (base.mModalDialogWindow.GetChildByID(3U, false) as Button);
				ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
				if (this.mOkButton != null)
				{
					this.mOkButton.Click += this.OnButtonClick;
					// Sets the initial OK state for these modes, matching what their validators
					// would decide, so the button is right before the first edit; other modes keep
					// the layout's default.
					switch (validation)
					{
					case StringInputDialog.Validation.SaveGameName:
						this.mOkButton.Enabled = GameUtils.IsValidFilename(defaultEntryText);
						break;
					case StringInputDialog.Validation.SimNameText:
					case StringInputDialog.Validation.SimNameTextAllowCancel:
						// Stored for TextValidateSimNameText, which reuses it for its invalid-name
						// tooltip.
						this.mInvalidNameHash = ResourceUtils.HashString64("Ui/Caption/Global:InvalidNameCharacter");
						defaultEntryText = defaultEntryText.Trim();
						if (defaultEntryText.Length <= 0)
						{
							this.mOkButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Global:NeedName", new object[0]);
							this.mOkButton.Enabled = false;
						}
						else if (CASController.IsNameValid(defaultEntryText))
						{
							this.mOkButton.TooltipText = localizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
							this.mOkButton.Enabled = true;
						}
						else
						{
							this.mOkButton.TooltipText = localizationModel.LocalizeString(this.mInvalidNameHash);
							this.mOkButton.Enabled = false;
						}
						break;
					case StringInputDialog.Validation.ObjectRequireName:
						defaultEntryText = defaultEntryText.Trim();
						if (defaultEntryText.Length > 0)
						{
							this.mOkButton.TooltipText = localizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
							this.mOkButton.Enabled = true;
						}
						else
						{
							this.mOkButton.TooltipText = localizationModel.LocalizeString("Ui/Caption/Global:NotEmpty", new object[0]);
							this.mOkButton.Enabled = false;
						}
						break;
					// No validator runs in this mode, so OK is enabled up front and stays enabled
					// even for empty text.
					case StringInputDialog.Validation.NoneAllowEmptyOK:
						this.mOkButton.Enabled = true;
						break;
					}
				}
				this.mCancelButton = (base.mModalDialogWindow.GetChildByID(4U, false) as Button);
				if (this.mCancelButton != null)
				{
					this.mCancelButton.Click += this.OnButtonClick;
				}
				base.mModalDialogWindow.CloseButtonPressed += this.OnCloseButtonClick;
				// These modes cannot be cancelled: CancelID becomes kBadControlID and the Cancel
				// button is disabled with an explanatory tooltip; every other mode,
				// SimNameTextAllowCancel included, keeps Cancel as id 4.
				if (validation == StringInputDialog.Validation.SimNameText || validation == StringInputDialog.Validation.ObjectRequireName || validation == StringInputDialog.Validation.ForceSaveGame)
				{
					base.CancelID = StringInputDialog.kBadControlID;
					this.mCancelButton.Enabled = false;
					this.mCancelButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/Global:CancelDisabled", new object[0]);
				}
				else
				{
					base.CancelID = 4U;
				}
				// OnTick runs on the next window tick to focus the edit box, then unsubscribes
				// itself.
				base.mModalDialogWindow.Tick += this.OnTick;
				// OK is id 3; SelectedID 2 starts controller focus on the edit box.
				base.OkayID = 3U;
				base.SelectedID = 2U;
			}
		}

		private void OnTextChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			// Handles the first keystroke into an initially empty box: it applies the entry style
			// and removes both one-shot handlers so later clicks no longer clear the text.
			TextEdit textEdit = sender as TextEdit;
			if (textEdit != null)
			{
				textEdit.TextStyle = 103722243U;
				textEdit.MouseDown -= this.OnTextEditFirstMouseDown;
				textEdit.TextChange -= this.OnTextChange;
			}
		}

		private void TextValidateNumeric(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			int value;
			// Non-empty text that fails int.TryParse is rejected, so "12a" or a lone "-" is
			// refused; empty text is allowed but turns OK off.
			if (eventArgs.TextChange.Length != 0 && !int.TryParse(eventArgs.TextChange, out value))
			{
				eventArgs.TextValidated = false;
			}
			this.mOkButton.Enabled = (eventArgs.TextChange.Length != 0);
		}

		private void TextValidateFloat(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			float value;
			// Same rule using float.TryParse, which follows the current culture's number format.
			if (eventArgs.TextChange.Length != 0 && !float.TryParse(eventArgs.TextChange, out value))
			{
				eventArgs.TextValidated = false;
			}
			this.mOkButton.Enabled = (eventArgs.TextChange.Length != 0);
		}

		private void TextValidateFilename(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			// This check never rejects a keystroke; it only drives OK and its tooltip. The tooltip
			// changes only when validity differs from mWasValid, and empty text disables OK,
			// resets the tooltip to Accept and marks the state valid.
			if (eventArgs.TextChange.Length > 0)
			{
				bool isValid = GameUtils.IsValidFilename(eventArgs.TextChange);
				this.mOkButton.Enabled = isValid;
				if (isValid != this.mWasValid)
				{
					if (isValid)
					{
						this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
					}
					else
					{
						this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global:InvalidFilename", new object[0]);
					}
					this.mWasValid = isValid;
				}
			}
			else
			{
				this.mOkButton.Enabled = false;
				this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
				this.mWasValid = true;
			}
			eventArgs.TextValidated = true;
		}

		private void TextValidateBasic(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			// Accepts any text and enables OK for any non-empty text, whitespace alone included.
			this.mOkButton.Enabled = (eventArgs.TextChange.Length != 0);
		}

		private void TextValidateSimNameText(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			// Trims first, so "  " counts as empty and shows the need-name tooltip; a non-empty
			// name goes to CASController.IsNameValid, whose result picks the Accept tooltip or the
			// invalid-character one.
			int length = eventArgs.TextChange.Length;
			if (length > 0)
			{
				string name = eventArgs.TextChange;
				name = name.Trim();
				if (name.Length > 0)
				{
					if (CASController.IsNameValid(name))
					{
						this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
						this.mOkButton.Enabled = true;
						return;
					}
					this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(this.mInvalidNameHash);
					this.mOkButton.Enabled = false;
					return;
				}
				else
				{
					this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:NeedName", new object[0]);
					this.mOkButton.Enabled = false;
				}
			}
			else
			{
				this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:NeedName", new object[0]);
				this.mOkButton.Enabled = false;
			}
		}

		private void TextValidateObjectRequireName(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			// Like the Sim name check without the character test: any text containing a
			// non-whitespace character enables OK.
			int length = eventArgs.TextChange.Length;
			if (length > 0)
			{
				string name = eventArgs.TextChange;
				name = name.Trim();
				if (name.Length > 0)
				{
					this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
					this.mOkButton.Enabled = true;
					return;
				}
				this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:NotEmpty", new object[0]);
				this.mOkButton.Enabled = false;
				return;
			}
			else
			{
				this.mOkButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:NotEmpty", new object[0]);
				this.mOkButton.Enabled = false;
			}
		}

		private void TextValidateTextOnly(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			// Rejects text containing anything other than letters and spaces, such as "Ann 2"; OK
			// follows only whether the proposed text is non-empty.
			if (eventArgs.TextChange.Length > 0)
			{
				string textChange = eventArgs.TextChange;
				for (int i = 0; i < textChange.Length; i++)
				{
					char c = textChange[i];
					if (!char.IsLetter(c) && c != ' ')
					{
						eventArgs.TextValidated = false;
					}
				}
			}
			this.mOkButton.Enabled = (eventArgs.TextChange.Length > 0);
		}

		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			// Selects all the text by anchoring at 0 with the cursor at the end, gives the box
			// keyboard focus, then unsubscribes so this runs once.
			TextEdit textEdit = base.mModalDialogWindow.GetChildByID(2U, true) as TextEdit;
			if (textEdit != null)
			{
				uint length = (uint)textEdit.Caption.Length;
				textEdit.AnchorIndex = 0U;
				textEdit.CursorIndex = length;
				UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
				textEdit.HideCaret = false;
			}
			base.mModalDialogWindow.Tick -= this.OnTick;
		}

		private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// The constructor calls this with null args to style pre-filled text without clearing
			// it; on a real first click it clears the box, takes focus and unhooks both one-shot
			// handlers.
			TextEdit textEdit = sender as TextEdit;
			if (textEdit != null)
			{
				textEdit.Enabled = true;
				textEdit.TextStyle = 103722243U;
				if (eventArgs != null)
				{
					textEdit.TextChange -= this.OnTextChange;
					textEdit.Caption = string.Empty;
					UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
					textEdit.MouseDown -= this.OnTextEditFirstMouseDown;
				}
			}
		}

		public string Result
		{
			get
			{
				return this.mResult;
			}
		}

		private void OnCloseButtonClick(WindowBase sender, UIDialogFinishedEventArgs eventArgs)
		{
			// The window's close button ends the dialog with the Cancel id 4, so OnEnd treats it
			// as a cancel.
			eventArgs.Handled = true;
			base.EndDialog(4U);
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			// Ends with the clicked button's id, 3 for OK or 4 for Cancel, which OnEnd then
			// inspects.
			base.EndDialog(sender.ID);
		}

		public override void OnTriggerForward()
		{
			// Forward focus cycles edit box, OK, Cancel, then back to the edit box; any other
			// selected id leaves focus unchanged.
			StringInputDialog.ControlID selectedID = (StringInputDialog.ControlID)base.SelectedID;
			switch (selectedID)
			{
			case StringInputDialog.ControlID.kOKButtonID:
				base.SelectedID = 4U;
				return;
			case StringInputDialog.ControlID.kCancelButtonID:
				base.SelectedID = 2U;
				return;
			case StringInputDialog.ControlID.kInputTextEditID:
				base.SelectedID = 3U;
				return;
			}
		}

		public override void OnTriggerBackward()
		{
			// Backward focus runs the reverse cycle: edit box, Cancel, OK, then the edit box
			// again.
			StringInputDialog.ControlID selectedID = (StringInputDialog.ControlID)base.SelectedID;
			switch (selectedID)
			{
			case StringInputDialog.ControlID.kOKButtonID:
				base.SelectedID = 2U;
				return;
			case StringInputDialog.ControlID.kCancelButtonID:
				base.SelectedID = 3U;
				return;
			case StringInputDialog.ControlID.kInputTextEditID:
				base.SelectedID = 4U;
				return;
			}
		}

		public override void OnTriggerControl(uint controlID)
		{
			// Triggering the edit box submits as OK, but only while the validator has OK enabled.
			if (controlID == 2U && this.mOkButton.Enabled)
			{
				base.EndDialog(3U);
			}
		}

		protected override bool OnEnd(uint buttonID)
		{
			// Only OK stores the text, and only from an enabled edit box; any other id keeps "" or
			// sets null when mNullOnCancel is true. The method always returns true.
			if (buttonID == 3U)
			{
				TextEdit textEdit = base.mModalDialogWindow.GetChildByID(2U, true) as TextEdit;
				if (textEdit != null && textEdit.Enabled)
				{
					this.mResult = textEdit.Caption;
				}
			}
			else if (this.mNullOnCancel)
			{
				this.mResult = null;
			}
			return true;
		}

		/// <summary>
		/// Same values as the literals the constructor applies for Filename and SaveGameName.
		/// </summary>
		private const uint kMaxFilenameLength = 60U;

		private const uint kMaxSavegamenameLength = 23U;

		protected const int kUseDefaultMax = -1;

		private const string kLayoutName = "StringInputDialog";

		private const string kMultiLayoutName = "MultiLineStringInputDialog";

		private const int kWinExportID = 4096;

		private const float kMessageTextEntryBorder = 3f;

		private const float kDialogHeightBuffer = 64f;

		private Button mOkButton;

		private Button mCancelButton;

		/// <summary>
		/// Set only in the Sim name modes and read by TextValidateSimNameText.
		/// </summary>
		private ulong mInvalidNameHash;

		/// <summary>
		/// When true, any ending other than OK sets Result to null instead of leaving it empty.
		/// </summary>
		private bool mNullOnCancel;

		/// <summary>
		/// Layout child ids 1 to 8; kInputTextEditID=2, kOKButtonID=3 and kCancelButtonID=4 match
		/// the literals used throughout.
		/// </summary>
		private enum ControlID : uint
		{
			kPromptTextID = 1U,
			kInputTextEditID,
			kOKButtonID,
			kCancelButtonID,
			kTitleTextID,
			kInputTextBGID,
			kInputAreaBG,
			kThumbnailID
		}

		/// <summary>
		/// Chooses both the TextValidate handler and the initial OK and Cancel state in the
		/// constructor.
		/// </summary>
		public enum Validation
		{
			None,
			Number,
			Filename,
			SaveGameName,
			SimNameText,
			SimNameTextAllowCancel,
			ObjectRequireName,
			TextOnly,
			FloatNumber,
			ForceSaveGame,
			NoneAllowEmptyOK
		}
	}
}
