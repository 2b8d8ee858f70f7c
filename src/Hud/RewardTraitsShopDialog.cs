/*
 * Runs a modal store in which the selected sim spends lifetime points on reward traits. Show
 * creates one dialog at a time, starts background music and runs it with StartModal inside a using
 * block. The constructor loads every reward and the sim's owned rewards from the HUD model, fills
 * the category filter, populates the table and centers the window. Selection and double-click
 * handlers track the chosen row in mRewardToBuy. When the model's AddRewardTraits accepts a
 * purchase, CompletePurchase deducts the points and flies the reward's icon to where the reward
 * went. OnEnd stops the music and detaches the button handlers.
 */
using System;
using System.Collections.Generic;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
	public class RewardTraitsShopDialog : ModalDialog
	{

        private const string kLayoutName = "HUDRewardTraitsShopDialog";
        private const int kWinExportID = 1;

		/// <summary>
		/// Non-null only while the dialog created by Show is running, so a second Show during that
		/// time does nothing.
		/// </summary>
		private static RewardTraitsShopDialog mDialog = null;

		static public void Show()
		{
			if (mDialog == null)
			{
				using (mDialog = new RewardTraitsShopDialog())
				{
                   // The handle is stored in a static field so that OnEnd can stop the music.
                   mBackgroundMusicHandle = Audio.StartSound("music_mode_map");
				   mDialog.StartModal();
				}
				mDialog = null; 
			}

		}

		static string Localize(string instring)
		{
			return Responder.Instance.LocalizationModel.LocalizeString(instring, new object[0]);
		}

		IHudModel mHudModel = null;

		private Button mCloseButton = null;
		private TableContainer mTraitInventoryTable = null;
		private Button mAcceptListButton = null;
		private Text mTotalFundsText = null;
		private ComboBox mFiltersDropdown = null;

		/// <summary>
		/// Static copies of the model's lists, replaced by each new dialog's constructor.
		/// RepopulateGrid reads only the dictionary's lists of rewards, never its keys.
		/// </summary>
		private static Dictionary<string, List<IUIRewardTrait>> mStoreItemDictionary = null;
		private static List<IUIRewardTrait> mCurrentInventory = null;
		private static uint mBackgroundMusicHandle = 0;

        private enum ControlID : uint
        {
			CloseButton           = 0x03E4E800, 
			TraitInventoryTable   = 0x03E4E810, 
			SimBust               = 0x03E4E813, 
        
			AcceptListButton      = 0x03E4E822, 
			ClearListButton       = 0x03E4E823, 
			TotalFundsText        = 0x03E4E825, 
			FiltersDropdown       = 0x03E4E827, 
		};

		/// <summary>
		/// Row index of the current table selection, or -1 when nothing is selected or the table
		/// has changed.
		/// </summary>
		private int mRewardToBuy = -1;
		/// <summary>
		/// Set after a double-click purchase attempt, so the next mouse-up on the grid closes the
		/// dialog.
		/// </summary>
		private bool mbQuiting = false;

		/// <summary>
		/// Pauses the simulator while the dialog is open. All setup is skipped if the dialog's
		/// window was not created.
		/// </summary>
		public RewardTraitsShopDialog() : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				mHudModel = HudController.Instance.Model;
				mStoreItemDictionary = mHudModel.AllAvailableRewardTraits;
				mCurrentInventory = mHudModel.CurrentSimsRewardTraits;

				mTraitInventoryTable = mModalDialogWindow.GetChildByID((uint)ControlID.TraitInventoryTable, true) as TableContainer;
				mTraitInventoryTable.SelectedItem = -1;  //this needs to be set before the events get hooked up to prevent premature tableChanged callbacks
				mTraitInventoryTable.InternalGrid.MouseUp += this.OnMouseUp;
				mTraitInventoryTable.TableChanged += OnTableChanged;
				mTraitInventoryTable.SelectionChanged += OnSelectionChanged;
				mTraitInventoryTable.ItemDoubleClicked += OnItemDoubleClicked;
				mTraitInventoryTable.ToolTipUseDefault = false;
				mTraitInventoryTable.ToolTipStartTime = 0.1f;

				mTotalFundsText = mModalDialogWindow.GetChildByID((uint)ControlID.TotalFundsText, true) as Text;
				UpdateFunds(mHudModel.CurrentLifetimePoints);

				mAcceptListButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptListButton, true) as Button;
				mAcceptListButton.Click += OnAcceptClick;
       
				mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;
				mCloseButton.Click += OnClose;

				mFiltersDropdown = mModalDialogWindow.GetChildByID((uint)ControlID.FiltersDropdown, true) as ComboBox;
				mFiltersDropdown.ValueList.Clear();

				// isSimChildOrAbove is false only when the current sim is a pet; in that case
				// Cash, Discounts and WorkAndSchool are left out of the filter list.
				bool isSimChildOrAbove = true;
				SimInfo info = mHudModel.GetCurrentSimInfo();
				if (info != null)
				{
					if (info.mIsPet)
					{
						isSimChildOrAbove = false;
					}
				}

				// Each entry is tagged with its category. RepopulateGrid treats FilterBy like All
				// and lists every category for it.
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:FilterBy", new object[0]), LifetimeRewardCategories.FilterBy);
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:All", new object[0]), LifetimeRewardCategories.All);
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:BodyAndPersonality", new object[0]), LifetimeRewardCategories.BodyAndPersonality);
				if (isSimChildOrAbove)
				{
					mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:Cash", new object[0]), LifetimeRewardCategories.Cash);
					mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:Discounts", new object[0]), LifetimeRewardCategories.Discounts);
				}
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:MotivesAndMoodlets", new object[0]), LifetimeRewardCategories.MotivesAndMoodlets);
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:Objects", new object[0]), LifetimeRewardCategories.Objects);
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:Other", new object[0]), LifetimeRewardCategories.Other);
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:Skills", new object[0]), LifetimeRewardCategories.Skills);
				mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:Social", new object[0]), LifetimeRewardCategories.Social);
				if (isSimChildOrAbove)
				{
					mFiltersDropdown.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/traits/LifetimeRewardCategories:WorkAndSchool", new object[0]), LifetimeRewardCategories.WorkAndSchool);
				}
       
				// From here on, every filter change rebuilds the table through OnFilterChanged.
				mFiltersDropdown.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnFilterChanged);

				RepopulateGrid();

				// Centers the dialog in its parent and then raises it by 50. For example, a
				// 600x400 dialog in a 1280x720 parent gets left 340 and top 160 - 50 = 110.
				Rect rect = mModalDialogWindow.Area;

				float dialogWidth = rect.BottomRight.x - rect.TopLeft.x;
				float dialogHeight = rect.BottomRight.y - rect.TopLeft.y;

				Rect rect2 = mModalDialogWindow.Parent.Area;
				float parentWidth = rect2.BottomRight.x - rect2.TopLeft.x;
				float parentHeight = rect2.BottomRight.y - rect2.TopLeft.y;

				float left   = (float)System.Math.Round((parentWidth - dialogWidth) / 2);
				float top    = (float)System.Math.Round((parentHeight - dialogHeight) / 2) - 50;
				float right  = left + dialogWidth;
				float bottom = top + dialogHeight;
				rect.Set(left, top, right, bottom);
				mModalDialogWindow.Area = rect;

				mTraitInventoryTable.Sort(1);
				
				mModalDialogWindow.Visible = true;
			}
		}

		protected override bool OnEnd(uint controlID)
		{
			if (mBackgroundMusicHandle != 0)
            {
				Audio.StopSound(mBackgroundMusicHandle);
            }

			mCloseButton.Click -= this.OnClose;
			mAcceptListButton.Click -= this.OnAcceptClick;
			
			return true; // true to close dialog
		}

		/// <summary>
		/// Rows with a price of 0 are never listed, and Hidden rewards are skipped. Disabled
		/// rewards are shown greyed out, and a disabled reward that reports a required chip gets a
		/// missing-chip tooltip on every cell of its row.
		/// </summary>
		private void RepopulateGrid()
		{
			//Repopulate:
			mTraitInventoryTable.Clear();
			mTraitInventoryTable.Flush();

			// All and FilterBy show every category; any other tag shows only rewards in
			// exactly that category.
			LifetimeRewardCategories filterType = (LifetimeRewardCategories)mFiltersDropdown.EntryTags[(int)mFiltersDropdown.CurrentSelection];

			foreach (List<IUIRewardTrait> rewardList in mStoreItemDictionary.Values)
			{
				foreach (IUIRewardTrait rewardItem in rewardList)
				{
					if (rewardItem.Price != 0)
					{
						if ((filterType == LifetimeRewardCategories.All) || (filterType == LifetimeRewardCategories.FilterBy) || (filterType == rewardItem.LifetimeRewardCategory))
						{
							RewardAvailabilityState disableStatus = IsTraitDisabled(rewardItem);

							if (disableStatus != RewardAvailabilityState.Hidden)
							{
								TableRow row = mTraitInventoryTable.CreateRow();
								RewardTraitStoreInventoryRowController controller = new RewardTraitStoreInventoryRowController(row, mTraitInventoryTable, rewardItem);
								row.RowController = controller;
								mTraitInventoryTable.AddRow(row);

								//Disable after adding it to the table or the cells don't condsider him "disabled"
								controller.Disabled = (disableStatus == RewardAvailabilityState.Disabled);

                                if (controller.Disabled)
                                {
                                    string chipName;

                                    // HasRequiredChip supplies the chip name that the tooltip
                                    // inserts.
                                    if( rewardItem.HasRequiredChip(out chipName) )
                                    {
                                        List<WindowBase> cellWindowBaseList = row.CellWindows;

                                        foreach (WindowBase cellWinBase in cellWindowBaseList)
                                        {
                                            cellWinBase.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/RewardTraitsShopDialog:MissingChip", new object[] { chipName });
                                        }
                                    }
                                }
							}
						}
					}
				}
			}
		}
        
		/// <summary>
		/// Formats the amount as the only argument of the localized caption. It is called with the
		/// model's points at startup and with the reduced total after a purchase.
		/// </summary>
		private void UpdateFunds(int funds)
		{
		    mTotalFundsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/RewardTraitsShopDialog:Available", new object[] { funds });
		}

		/// <summary>
		/// Checks in this order: the trait's own disabled flag (Hidden if HideIfDisabled is set,
		/// otherwise Disabled), a price above the current points, and ownership through IsSameAs
		/// against the sim's current rewards. Only a trait that passes all three checks is
		/// Available; for example, a price of 5000 against 4000 points gives Disabled.
		/// </summary>
		private RewardAvailabilityState IsTraitDisabled(IUIRewardTrait trait)
		{
			if (trait.IsTraitDisabled())
			{
				if (trait.HideIfDisabled == true)
				{
					return RewardAvailabilityState.Hidden;
				}
				else
				{
					return RewardAvailabilityState.Disabled;
				}
			}
            
            if (trait.Price > mHudModel.CurrentLifetimePoints)
			{
				return RewardAvailabilityState.Disabled;
			}

			foreach (IUIRewardTrait tr in mCurrentInventory)
			{
				if (tr.IsSameAs(trait))
				{
					return RewardAvailabilityState.Disabled;
				}
			}
			return RewardAvailabilityState.Available;
		}

		/// <summary>
		/// Deducts sum from the model's lifetime points and updates the caption first, so the
		/// balance changes even when no animation plays. The icon animation runs only if the
		/// rewards panel exists and the result asks for animation. Its end point depends on where
		/// the reward went, and any other result returns without an animation.
		/// </summary>
		private void CompletePurchase(int sum, RewardTraitStoreInventoryRowController row, RewardTraitAdditionResult result)
		{
			int newAmount = mHudModel.CurrentLifetimePoints - sum;
			UpdateFunds(newAmount);
			mHudModel.CurrentLifetimePoints = newAmount;

			if ((RewardTraitsPanel.Instance != null) && result != RewardTraitAdditionResult.AddWithoutAnimation)
			{
				Vector2 zoopStart = mTraitInventoryTable.WindowToScreen(row.IconLocation);
				Vector2 zoopEnd = Vector2.Invalid;

				switch (result)
				{
					case RewardTraitAdditionResult.InFamilyHousehold:
						{
							zoopEnd = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.Relationships);
							zoopEnd.x += 10;//to center the icon
							break;
						}
					case RewardTraitAdditionResult.InFamilyInventory:
						{
							//gotta get puck inven button here:
							zoopEnd = Puck.Instance.GetChildByID(0x8FEFFA03, true).WindowToScreen(Vector2.Zero);
							break;
						}
					case RewardTraitAdditionResult.InSimInventory:
						{
							zoopEnd = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.Inventory);
							zoopEnd.x += 10;//to center the icon
							break;
						}
					case RewardTraitAdditionResult.InRewardTraitsDialog:
						{
							zoopEnd = RewardTraitsPanel.Instance.GetGlobalPositionForLastFilledRewardSlot();
							break;
						}
					default:
					{
						return;
					}
				}

				// The icon flies from the row's icon, in screen space, to the chosen target, and
				// the panel's OnZoopFinished is called when it lands.
				IconZoop.Zoop(null, UIManager.LoadUIImage(row.ShopItem.ImageKey), zoopStart, zoopEnd, false, row.ShopItem.Name, new FunctionWithParam(RewardTraitsPanel.Instance.OnZoopFinished), false, 0.8f);      
			}
		}

		/// <summary>
		/// Buys the double-clicked row directly and requires a current selection (mRewardToBuy
		/// &gt;= 0). A disabled trait leaves sum at 0, so nothing is bought. If the model adds the
		/// reward, the purchase completes; if the model refuses it, the dialog closes at once. In
		/// both cases mbQuiting is set, so the next mouse-up closes the dialog.
		/// </summary>
		private void OnItemDoubleClicked(TableContainer sender, TableRow row)
		{
			int sum = 0;
			IUIRewardTrait shopItem = null;
			RewardTraitStoreInventoryRowController controller = null;

			if (mRewardToBuy >= 0 && row != null)
			{
				controller = row.RowController as RewardTraitStoreInventoryRowController;
				if (controller != null)
				{
					shopItem = controller.ShopItem;
					if (shopItem.IsTraitDisabled())
					{
						shopItem = null;
					}
					else
					{
						sum = controller.PriceEach;
					}
				}
			}

			// '\0' is the char zero, so this compares sum to 0; a free, disabled or unresolved row
			// buys nothing.
			if('\0' != sum)
			{
				if( (sum <= mHudModel.CurrentLifetimePoints) && (shopItem != null) )
				{
					RewardTraitAdditionResult result = mHudModel.AddRewardTraits(shopItem, sum);
					if (result != RewardTraitAdditionResult.NotAdded)
					{
                        CompletePurchase(sum, controller, result);
					}
					else
					{
				        this.CloseSound = "ui_lifetime_reward_buy";
						EndDialog(0);
					}

					mbQuiting = true;
				}
			}
		}

		/// <summary>
		/// Closes with the purchase sound only after a double-click purchase has set mbQuiting, and
		/// marks the event as handled.
		/// </summary>
		private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (mbQuiting)
			{
		        this.CloseSound = "ui_lifetime_reward_buy";
				EndDialog(0);

				eventArgs.Handled = true;
			}
		}

		/// <summary>
		/// Any change to the table drops the selection and disables Accept.
		/// </summary>
		private void OnTableChanged()
		{
			mRewardToBuy = -1;
			mAcceptListButton.Enabled = false;
		}

		/// <summary>
		/// Stores the new selection and enables Accept only when the row has a nonzero price the
		/// sim can afford and its trait is not disabled. For example, a 3000-point reward with 2500
		/// points leaves Accept disabled.
		/// </summary>
		private void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			int sum = 0;
			bool isDisabled = false;
		    
			this.mRewardToBuy = this.mTraitInventoryTable.SelectedItem;

			if(this.mRewardToBuy >= 0)
			{
				TableRow row = mTraitInventoryTable.GetRow(this.mRewardToBuy);
				if(row != null)
				{
					RewardTraitStoreInventoryRowController  controller = row.RowController as RewardTraitStoreInventoryRowController;
					if(null != controller)
					{
						sum = controller.PriceEach;

						IUIRewardTrait shopItem = controller.ShopItem;
						if (shopItem.IsTraitDisabled())
						{
							isDisabled = true;
						}
					}
				}
			}

            // The click sound plays on every selection change, including a change to no selection.
            Audio.StartSound("ui_tertiary_button");

			if ((sum > mHudModel.CurrentLifetimePoints) || ('\0' == sum) || isDisabled)
			{
				mAcceptListButton.Enabled = false;
			}
			else
			{
				mAcceptListButton.Enabled = true;
			}
		}

		/// <summary>
		/// Buys the selected row's reward at its PriceEach, and CompletePurchase runs only when the
		/// model reports the reward was added. The dialog then closes with the purchase sound
		/// whether or not anything was bought.
		/// </summary>
		private void OnAcceptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			int sum = 0;
			IUIRewardTrait chosen = null;
			RewardTraitStoreInventoryRowController controller = null;
			
			if (mRewardToBuy >= 0)
			{
				TableRow row = mTraitInventoryTable.GetRow(this.mRewardToBuy);
				if(row != null)
				{
					controller = row.RowController as RewardTraitStoreInventoryRowController;
					if(null != controller)
					{
						chosen = controller.ShopItem;

						sum = controller.PriceEach;
					}
				}
			}
			if( null != chosen)
			{
				RewardTraitAdditionResult result = mHudModel.AddRewardTraits(chosen, sum);
				if (result != RewardTraitAdditionResult.NotAdded)
				{
                    CompletePurchase(sum, controller, result);
				}
			}

		    this.CloseSound = "ui_lifetime_reward_buy";
			EndDialog(0);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Closes without setting a CloseSound.
		/// </summary>
		private void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			EndDialog(0);
			eventArgs.Handled = true;
		}
		   
		/// <summary>
		/// Rebuilds the table for the new filter; events whose sender is not a ComboBox are
		/// ignored.
		/// </summary>
		private void OnFilterChanged(object sender, EventArgs e)
		{
			ComboBox dropdown = sender as ComboBox;
			if(dropdown != null)
			{
				this.RepopulateGrid();
			}
		}
	}
}
