/*
 * Shows a modal forecast dialog for the current world and pauses the simulator while it is open.
 * Show builds the dialog and blocks in StartModal until a button ends it. The constructor wires
 * both buttons to OnButtonClick, titles the dialog with the world name, puts the first day into
 * the separate today window and adds each later day to the grid. PopulateWeatherWindow fills one
 * day window using the child IDs listed in ControlIDs.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class CheckWeatherDialog : ModalDialog
	{
		public static void Show(List<CheckWeatherDialog.CheckWeatherDayInfo> weatherInfos)
		{
			// When modal dialogs are disabled, the call returns at once and no dialog is built.
			if (!ModalDialog.EnableModalDialogs)
			{
				return;
			}
			// StartModal blocks until EndDialog runs; the using block then disposes the dialog.
			using (CheckWeatherDialog checkWeatherDialog = new CheckWeatherDialog(weatherInfos))
			{
				checkWeatherDialog.StartModal();
			}
		}

		/// <summary>
		/// The layout name and export ID passed to the base match kLayoutName and kWinExportID.
		/// </summary>
		protected CheckWeatherDialog(List<CheckWeatherDialog.CheckWeatherDayInfo> weatherInfos) : base("CheckWeatherDialog", 1, true, ModalDialog.PauseMode.PauseSimulator, null)
		{
			// If the layout window failed to load, every step below is skipped.
			if (this.mModalDialogWindow != null)
			{
				// OK and Cancel share one handler, so the ID of the pressed button is what ends
				// the dialog.
				Button button = this.mModalDialogWindow.GetChildByID(231268352U, false) as Button;
				if (button != null)
				{
					button.Click += this.OnButtonClick;
				}
				button = (this.mModalDialogWindow.GetChildByID(231268353U, false) as Button);
				if (button != null)
				{
					button.Click += this.OnButtonClick;
				}
				Text titleText = this.mModalDialogWindow.GetChildByID(231268354U, true) as Text;
				ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
				string worldNameKey = World.GetWorldNameKey();
				string worldName;
				// A world without a name key falls back to its file name, so "Sample.world"
				// becomes "Sample".
				if (!string.IsNullOrEmpty(worldNameKey))
				{
					worldName = localizationModel.LocalizeString(worldNameKey, new object[0]);
				}
				else
				{
					worldName = World.GetWorldFileName().Replace(".world", "");
				}
				titleText.Caption = localizationModel.LocalizeString("Ui/Caption/CheckWeatherDialog:Title", new object[]
				{
					worldName
				});
				// With an empty list, only the title is set and both day areas keep what the
				// layout gave them.
				if (weatherInfos.Count > 0)
				{
					WindowBase childByID = this.mModalDialogWindow.GetChildByID(231268356U, true);
					this.PopulateWeatherWindow(childByID, weatherInfos[0]);
					ItemGrid itemGrid = this.mModalDialogWindow.GetChildByID(231268355U, true) as ItemGrid;
					ResourceKey key = ResourceKey.CreateUILayoutKey("ChangeWeatherDialogDayElement", 0U);
					// The today window takes entry 0, so the grid receives at most VisibleColumns
					// entries. With seven days and four visible columns, entryCount is 5 and
					// entries 1 to 4 go into the grid.
					int entryCount = (int)Math.Min((long)weatherInfos.Count, (long)((ulong)(itemGrid.VisibleColumns + 1U)));
					for (int i = 1; i < entryCount; i++)
					{
						// Each day loads a new layout instance. If its export window is missing,
						// that day is skipped and the later days close the gap.
						WindowBase windowByExportID = UIManager.LoadLayout(key).GetWindowByExportID(1U);
						if (windowByExportID != null)
						{
							this.PopulateWeatherWindow(windowByExportID, weatherInfos[i]);
							itemGrid.AddItem(new ItemGridCellItem(windowByExportID, null));
						}
					}
				}
				this.mModalDialogWindow.CenterInParent();
				// These IDs tie the base dialog's okay, cancel and selected control to the two
				// buttons wired above.
				base.OkayID = 231268352U;
				base.CancelID = 231268353U;
				base.SelectedID = 231268352U;
			}
		}

		private void PopulateWeatherWindow(WindowBase baseWindow, CheckWeatherDialog.CheckWeatherDayInfo dayInfo)
		{
			Text fieldText = baseWindow.GetChildByID(231268608U, true) as Text;
			fieldText.Caption = dayInfo.LocalizedDayName;
			fieldText = (baseWindow.GetChildByID(231268614U, true) as Text);
			fieldText.Caption = dayInfo.LocalizedWeatherDescription;
			Window weatherIcon = baseWindow.GetChildByID(231268609U, true) as Window;
			StdDrawable stdDrawable = weatherIcon.Drawable as StdDrawable;
			if (stdDrawable != null)
			{
				UIImage image = UIManager.LoadUIImage(dayInfo.ImageKey);
				stdDrawable[DrawableBase.ControlStates.kNormal] = image;
			}
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			fieldText = (baseWindow.GetChildByID(231268610U, true) as Text);
			// The high and low values are passed unchanged as format arguments to the same
			// temperature string.
			fieldText.Caption = localizationModel.LocalizeString("Ui/Caption/CheckWeatherDialog:Temperature", new object[]
			{
				dayInfo.HighTemp
			});
			fieldText.AutoSize(false);
			fieldText = (baseWindow.GetChildByID(231268612U, true) as Text);
			fieldText.Caption = localizationModel.LocalizeString("Ui/Caption/CheckWeatherDialog:Temperature", new object[]
			{
				dayInfo.LowTemp
			});
			fieldText.AutoSize(false);
			// Only the Celsius option changes the degree labels; otherwise they keep the caption
			// the layout gives them.
			if (Responder.Instance.OptionsModel.IsCelcius)
			{
				fieldText = (baseWindow.GetChildByID(231268611U, true) as Text);
				fieldText.Caption = localizationModel.LocalizeString("Ui/Caption/CheckWeatherDialog:DegreesC", new object[0]);
				fieldText = (baseWindow.GetChildByID(231268613U, true) as Text);
				fieldText.Caption = localizationModel.LocalizeString("Ui/Caption/CheckWeatherDialog:DegreesC", new object[0]);
			}
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The click is marked handled, then the dialog ends with the clicked button's ID as
			// its result.
			eventArgs.Handled = true;
			base.EndDialog(eventArgs.ButtonID);
		}

		/// <summary>
		/// Returns true for every control ID without acting on it.
		/// </summary>
		protected override bool OnEnd(uint controlID)
		{
			return true;
		}

		private const string kLayoutName = "CheckWeatherDialog";

		private const int kWinExportID = 1;

		/// <summary>
		/// One forecast day: the strings are already localized, and the temperatures are whole
		/// numbers shown as given.
		/// </summary>
		public struct CheckWeatherDayInfo
		{
			public CheckWeatherDayInfo(string localizedDayName, string localizedWeatherDescription, int highTemp, int lowTemp, ResourceKey imageKey)
			{
				this.LocalizedDayName = localizedDayName;
				this.LocalizedWeatherDescription = localizedWeatherDescription;
				this.HighTemp = highTemp;
				this.LowTemp = lowTemp;
				this.ImageKey = imageKey;
			}

			public string LocalizedDayName;

			public string LocalizedWeatherDescription;

			public int HighTemp;

			public int LowTemp;

			public ResourceKey ImageKey;
		}

		/// <summary>
		/// Each member without a value counts up by one from the previous one. So ButtonCancelID is
		/// 231268353 and DayDescription is 231268614, the same values used as literals above.
		/// </summary>
		private enum ControlIDs : int
		{
			ButtonOkID = 231268352,
			ButtonCancelID,
			TitleText,
			DaysGrid,
			TodayWindow,
			DayText = 231268608,
			WeatherIcon,
			HighTempText,
			HighTempDegree,
			LowTempText,
			LowTempDegree,
			DayDescription
		}
	}
}
