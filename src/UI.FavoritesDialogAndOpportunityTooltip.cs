/*
 * Runs a modal dialog in which a player picks a sim's favorite food, music and color, and returns
 * the choices as a Result, or null if the dialog is cancelled or cannot open. The constructor
 * copies the sim's current favorites into mResult and wires the buttons, popups and grids. Each
 * button toggles a popup whose grid is rebuilt whenever it becomes visible. Grid clicks and
 * Randomize change mResult in place and then refresh the button tooltips and icons. A small
 * tooltip class then sets a title and description, growing its window by however much the two
 * texts grew when auto-sized.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
namespace Sims3.UI
{
    public class ChangeFavoritesDialog : ModalDialog
    {
        /// <summary>
        /// Mutable holder for the three choices; the dialog's event handlers overwrite its fields
        /// in place while the dialog is open.
        /// </summary>
        public class Result
        {
            public FavoriteFoodType mFavoriteFood;

            public FavoriteMusicType mFavoriteMusic;

            public Color mFavoriteColor;

            public Result(FavoriteFoodType favoriteFood, FavoriteMusicType favoriteMusic, Color favoriteColor)
            {
                mFavoriteFood = favoriteFood;
                mFavoriteMusic = favoriteMusic;
                mFavoriteColor = favoriteColor;
            }
        }

        protected enum ControlIDs : uint
        {
            FavoritesItemThumbnail = 32u,
            FavoritesItemText = 33u,
            FavoriteFoodButton = 100663296u,
            FavoriteFoodWindow = 100663297u,
            FavoriteFoodGrid = 100663298u,
            FavoriteMusicButton = 100663300u,
            FavoriteMusicWindow = 100663301u,
            FavoriteMusicGrid = 100663302u,
            FavoriteColorButton = 100663304u,
            FavoriteColorWindow = 100663305u,
            FavoriteColorGrid = 100663306u,
            Randomize = 100663308u,
            OKButton = 2u,
            CancelButton = 3u,
            SimImage = 6u
        }

        protected const string kLayoutName = "ChangeFavoritesDialog";

        protected const int kWinExportID = 1;

        /// <summary>
        /// Seeded from the sim in the constructor and set to null by Cancel, so after the modal
        /// loop ends this is either the edited choices or null.
        /// </summary>
        private ChangeFavoritesDialog.Result mResult;

        private Button mButtonFavoriteFood;

        private Button mButtonFavoriteMusic;

        private Button mButtonFavoriteColor;

        private Window mWindowFavoriteFood;

        private Window mWindowFavoriteMusic;

        private Window mWindowFavoriteColor;

        private ItemGrid mGridFavoriteFood;

        private ItemGrid mGridFavoriteMusic;

        private ItemGrid mGridFavoriteColor;

        private ISimDescription mSim;

        /// <summary>
        /// One stopwatch shared by all three popups; it measures how long the cursor has been
        /// outside whichever popup is showing.
        /// </summary>
        private StopWatch mFavoritesStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.ProgressionTime);

        /// <summary>
        /// Non-null only while a dialog is open, so a second Show call during that time returns
        /// null instead of opening another dialog.
        /// </summary>
        private static ChangeFavoritesDialog sDialog;

        public static ChangeFavoritesDialog.Result Show(ISimDescription sim)
        {
            if (!ModalDialog.EnableModalDialogs)
            {
                return null;
            }
            if (ChangeFavoritesDialog.sDialog == null)
            {
                ChangeFavoritesDialog.sDialog = new ChangeFavoritesDialog(sim);
                ChangeFavoritesDialog.sDialog.StartModal();
                // Read after StartModal returns. If the constructor returned early because no
                // window was created, mResult was never assigned and this is null.
                ChangeFavoritesDialog.Result mResult = ChangeFavoritesDialog.sDialog.mResult;
                ChangeFavoritesDialog.sDialog = null;
                return mResult;
            }
            return null;
        }

        public ChangeFavoritesDialog(ISimDescription sim)
            : base("ChangeFavoritesDialog", 1, true, ModalDialog.PauseMode.PauseSimulator, null, true, UICategory.Dialogs)
        {
            if (base.mModalDialogWindow == null)
            {
                return;
            }
            mSim = sim;
            // Starting from the sim's own values means pressing OK without changing anything
            // returns the current favorites unchanged.
            mResult = new ChangeFavoritesDialog.Result(mSim.FavoriteFood, mSim.FavoriteMusic, mSim.FavoriteColor);
            mButtonFavoriteFood = (base.mModalDialogWindow.GetChildByID(100663296u, true) as Button);
            mButtonFavoriteFood.Click += OnFavoritesClick;
            mButtonFavoriteMusic = (base.mModalDialogWindow.GetChildByID(100663300u, true) as Button);
            mButtonFavoriteMusic.Click += OnFavoritesClick;
            mButtonFavoriteColor = (base.mModalDialogWindow.GetChildByID(100663304u, true) as Button);
            mButtonFavoriteColor.Click += OnFavoritesClick;
            mWindowFavoriteFood = (base.mModalDialogWindow.GetChildByID(100663297u, true) as Window);
            mWindowFavoriteFood.VisibilityChange += OnFavoritesVisibilityChange;
            mWindowFavoriteMusic = (base.mModalDialogWindow.GetChildByID(100663301u, true) as Window);
            mWindowFavoriteMusic.VisibilityChange += OnFavoritesVisibilityChange;
            mWindowFavoriteColor = (base.mModalDialogWindow.GetChildByID(100663305u, true) as Window);
            mWindowFavoriteColor.VisibilityChange += OnFavoritesVisibilityChange;
            mGridFavoriteFood = (mWindowFavoriteFood.GetChildByID(100663298u, true) as ItemGrid);
            mGridFavoriteMusic = (mWindowFavoriteMusic.GetChildByID(100663302u, true) as ItemGrid);
            mGridFavoriteColor = (mWindowFavoriteColor.GetChildByID(100663306u, true) as ItemGrid);
            mGridFavoriteFood.ItemClicked += OnGridItemClicked;
            mGridFavoriteMusic.ItemClicked += OnGridItemClicked;
            mGridFavoriteColor.ItemClicked += OnGridItemClicked;
            Button button = base.mModalDialogWindow.GetChildByID(100663308u, true) as Button;
            button.Click += OnRandomizeFavoritesClick;
            Button button2 = base.mModalDialogWindow.GetChildByID(2u, false) as Button;
            if (button2 != null)
            {
                button2.Click += OnOKClick;
            }
            Button button3 = base.mModalDialogWindow.GetChildByID(3u, false) as Button;
            if (button3 != null)
            {
                button3.Click += OnCancelClick;
            }
            // Registers the OK and Cancel control IDs with the base dialog, with OK as the
            // selected one.
            OkayID = 2u;
            CancelID = 3u;
            SelectedID = 2u;
            // Fills the three buttons' tooltips and icons from the seeded values before the dialog
            // is shown.
            UpdateFavoritesButtons();
            if (mSim != null)
            {
                ThumbnailKey thumbnail = mSim.GetThumbnailKey(ThumbnailSize.Large, 0);
                // Uses the large thumbnail with the body camera for the sim portrait in the
                // SimImage control.
                thumbnail.mCamera = ThumbnailCamera.Body;
                Window windowById = base.mModalDialogWindow.GetChildByID(6u, true) as Window;
                ImageDrawable imageDrawable = windowById.Drawable as ImageDrawable;
                imageDrawable.Image = UIManager.GetThumbnailImage(thumbnail);
                windowById.Invalidate();
            }
            base.mModalDialogWindow.CenterInParent();
            base.mModalDialogWindow.Visible = true;
        }

        protected override bool OnEnd(uint endID)
        {
            return base.OnEnd(endID);
        }

        private void UpdateFavoritesButtons()
        {
            ICASModel cASModel = Responder.Instance.CASModel;
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            // A food or music value of 0 is treated as having no favorite, which leaves the
            // tooltip empty and the icon unchanged.
            if (mResult.mFavoriteFood != 0)
            {
                IRecipe recipe = cASModel.GetRecipe(mResult.mFavoriteFood);
                string caption = localizationModel.LocalizeString("Ui/Caption/CAS/Favorites:Food") + ": ";
                // Vegetarian sims see the recipe's vegetarian name, so the same food value can
                // show two different captions.
                string foodName = (!mSim.IsVegetarian) ? recipe.GenericName : recipe.GenericVegetarianName;
                mButtonFavoriteFood.TooltipText = caption + foodName;
                // The icon is assumed to be the second layer of the button's MultiDrawable.
                IconDrawable iconDrawable = (mButtonFavoriteFood.Drawable as MultiDrawable)[1] as IconDrawable;
                iconDrawable.Image = CASCharacter.GetFavoriteFoodIcon(mResult.mFavoriteFood);
            }
            else
            {
                mButtonFavoriteFood.TooltipText = "";
            }
            if (mResult.mFavoriteMusic != 0)
            {
                string caption2 = localizationModel.LocalizeString("Ui/Caption/CAS/Favorites:Music") + ": ";
                string favoriteMusicName = CASCharacter.GetFavoriteMusicName(mResult.mFavoriteMusic);
                mButtonFavoriteMusic.TooltipText = caption2 + favoriteMusicName;
                IconDrawable iconDrawable2 = (mButtonFavoriteMusic.Drawable as MultiDrawable)[1] as IconDrawable;
                iconDrawable2.Image = CASCharacter.GetFavoriteMusicIcon(mResult.mFavoriteMusic);
            }
            else
            {
                mButtonFavoriteMusic.TooltipText = "";
            }
            // For color, a null name from GetColorName plays the role that 0 plays for food and
            // music.
            string colorName = CASCharacter.GetColorName(mResult.mFavoriteColor);
            if (colorName != null)
            {
                string caption3 = localizationModel.LocalizeString("Ui/Caption/CAS/Favorites:Color") + ": ";
                string colorText = colorName;
                mButtonFavoriteColor.TooltipText = caption3 + colorText;
                IconDrawable iconDrawable3 = (mButtonFavoriteColor.Drawable as MultiDrawable)[1] as IconDrawable;
                iconDrawable3.Image = CASCharacter.GetFavoriteColorIcon(mResult.mFavoriteColor);
            }
            else
            {
                mButtonFavoriteColor.TooltipText = "";
            }
        }

        /// <summary>
        /// Rebuilds a grid from favoritesList entries in [startIndex, endIndex). Each entry gets
        /// its own freshly loaded cell layout and is kept as the cell's tag, so OnGridItemClicked
        /// receives the same value back.
        /// </summary>
        private void PopulateFavoritesGrid(ItemGrid grid, Array favoritesList, int startIndex, int endIndex)
        {
            grid.Clear();
            grid.ForceCellTooltips = true;
            ICASModel cASModel = Responder.Instance.CASModel;
            FavoriteFoodType favoriteFood = mResult.mFavoriteFood;
            FavoriteMusicType favoriteMusic = mResult.mFavoriteMusic;
            Color favoriteColor = mResult.mFavoriteColor;
            bool isVegetarian = mSim.IsVegetarian;
            // Skipped entries shift positions. For example, with entries 0 to 4, where 2 is
            // skipped and 3 is the favorite, entry 3 becomes cell 2, which is why the selection
            // uses grid.Count - 1 rather than i.
            for (int i = startIndex; i < endIndex; i++)
            {
                object value = favoritesList.GetValue(i);
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("FavoritesGridItem", 0u);
                Layout layout = UIManager.LoadLayout(layoutKey);
                Window window = layout.GetWindowByExportID(1) as Window;
                Window childByID = window.GetChildByID(32u, false) as Window;
                ImageDrawable imageDrawable = childByID.Drawable as ImageDrawable;
                bool isFavorite = false;
                if (value is FavoriteFoodType)
                {
                    FavoriteFoodType favoriteFoodType = (FavoriteFoodType)value;
                    IRecipe recipe = cASModel.GetRecipe(favoriteFoodType);
                    if (recipe != null)
                    {
                        if (!isVegetarian)
                        {
                            window.TooltipText = recipe.GenericName;
                        }
                        else
                        {
                            // For vegetarians, recipes with neither a vegetarian version nor a
                            // vegetarian alternative are left out entirely, because continue skips
                            // AddItem.
                            if (!recipe.IsVegetarian && !recipe.HasVegetarianAlternative)
                            {
                                continue;
                            }
                            window.TooltipText = recipe.GenericVegetarianName;
                        }
                        imageDrawable.Image = CASCharacter.GetFavoriteFoodIcon(favoriteFoodType);
                        isFavorite = (favoriteFoodType == favoriteFood);
                    }
                }
                else if (value is FavoriteMusicType)
                {
                    FavoriteMusicType favoriteMusicType = (FavoriteMusicType)value;
                    window.TooltipText = CASCharacter.GetFavoriteMusicName(favoriteMusicType);
                    imageDrawable.Image = CASCharacter.GetFavoriteMusicIcon(favoriteMusicType);
                    isFavorite = (favoriteMusicType == favoriteMusic);
                }
                else if (value is CASCharacter.NameColorPair)
                {
                    CASCharacter.NameColorPair nameColorPair = value as CASCharacter.NameColorPair;
                    window.TooltipText = CASCharacter.GetLocalizedColorName(nameColorPair.mName);
                    // The color icon is looked up by list position i, not by the color value.
                    imageDrawable.Image = CASCharacter.GetFavoriteColorIcon(i);
                    // Colors are matched by their ARGB value, not by reference.
                    isFavorite = (nameColorPair.mColor.ARGB == favoriteColor.ARGB);
                }
                grid.AddItem(new ItemGridCellItem(window, value));
                if (isFavorite)
                {
                    grid.SelectedItem = grid.Count - 1;
                }
            }
        }

        /// <summary>
        /// With missingFavoritesOnly false, food and color are always redrawn. With it true, they
        /// are redrawn only when unset: food is 0, or the color's ARGB is 0. Music is redrawn in
        /// both cases.
        /// </summary>
        private void RandomizeAllFavorites(bool missingFavoritesOnly)
        {
            ICASModel cASModel = Responder.Instance.CASModel;
            Random random = new Random();
            FavoriteFoodType favoriteFoodType = mResult.mFavoriteFood;
            if (!missingFavoritesOnly || favoriteFoodType == 0)
            {
                Array installedFavoriteFoodList = CASCharacter.GetInstalledFavoriteFoodList();
                // random.Next(1, Length) never picks index 0. For a list of length 10, it draws
                // indices 1 to 9.
                favoriteFoodType = (FavoriteFoodType)installedFavoriteFoodList.GetValue(random.Next(1, installedFavoriteFoodList.Length));
                if (mSim.IsVegetarian)
                {
                    IRecipe recipe;
                    // For vegetarians, redraws until the recipe is vegetarian or has a vegetarian
                    // alternative, matching the filter PopulateFavoritesGrid applies.
                    for (recipe = cASModel.GetRecipe(favoriteFoodType); !recipe.IsVegetarian && !recipe.HasVegetarianAlternative; recipe = cASModel.GetRecipe(favoriteFoodType))
                    {
                        favoriteFoodType = (FavoriteFoodType)installedFavoriteFoodList.GetValue(random.Next(1, installedFavoriteFoodList.Length));
                    }
                }
            }
            FavoriteMusicType favoriteMusicType = mResult.mFavoriteMusic;
            Array installedFavoriteMusicList = CASCharacter.GetInstalledFavoriteMusicList();
            // The loop seeds the variable with 25 and keeps drawing from the music list, again
            // skipping index 0, until the pick is not 25. As a result, value 25 is never chosen.
            for (favoriteMusicType = (FavoriteMusicType)25; favoriteMusicType == (FavoriteMusicType)25; favoriteMusicType = (FavoriteMusicType)installedFavoriteMusicList.GetValue(random.Next(1, installedFavoriteMusicList.Length)))
            {
            }
            Color favoriteColor = mResult.mFavoriteColor;
            if (!missingFavoritesOnly || favoriteColor.ARGB == 0)
            {
                // Unlike food and music, colors are drawn over the whole kColors range, from index
                // 0 to Length - 1.
                favoriteColor = CASCharacter.kColors[random.Next(0, CASCharacter.kColors.Length)].mColor;
            }
            // All three are written back together, then the buttons are refreshed to show the new
            // picks.
            mResult.mFavoriteFood = favoriteFoodType;
            mResult.mFavoriteMusic = favoriteMusicType;
            mResult.mFavoriteColor = favoriteColor;
            UpdateFavoritesButtons();
        }

        private void OnOKClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                eventArgs.Handled = true;
            }
            OnTriggerOk();
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Clearing mResult before cancelling is what makes Show return null on cancel.
            mResult = null;
            OnTriggerCancel();
        }

        /// <summary>
        /// Opens only the clicked button's popup and closes the other two. Clicking the food button
        /// while the food popup is open closes it, because it was visible.
        /// </summary>
        private void OnFavoritesClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            mWindowFavoriteFood.Visible = (sender.ID == 100663296u && !mWindowFavoriteFood.Visible);
            mWindowFavoriteMusic.Visible = (sender.ID == 100663300u && !mWindowFavoriteMusic.Visible);
            mWindowFavoriteColor.Visible = (sender.ID == 100663304u && !mWindowFavoriteColor.Visible);
        }

        private void OnFavoritesVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs args)
        {
            // On show, the popup starts its auto-hide tick and its grid is rebuilt, so the
            // selection reflects the current mResult. On hide, the tick handler is removed so
            // hidden popups stop polling.
            if (args.Visible)
            {
                sender.Tick += OnFavoritesVisibilityTick;
                switch ((ControlIDs)sender.ID)
                {
                    case ControlIDs.FavoriteFoodWindow:
                        {
                            Array installedFavoriteFoodList = CASCharacter.GetInstalledFavoriteFoodList();
                            PopulateFavoritesGrid(mGridFavoriteFood, installedFavoriteFoodList, 0, installedFavoriteFoodList.Length);
                            break;
                        }
                    case ControlIDs.FavoriteMusicWindow:
                        {
                            Array installedFavoriteMusicList = CASCharacter.GetInstalledFavoriteMusicList();
                            PopulateFavoritesGrid(mGridFavoriteMusic, installedFavoriteMusicList, 0, installedFavoriteMusicList.Length);
                            break;
                        }
                    case ControlIDs.FavoriteColorWindow:
                        PopulateFavoritesGrid(mGridFavoriteColor, CASCharacter.kColors, 0, CASCharacter.kColors.Length);
                        break;
                }
            }
            else
            {
                sender.Tick -= OnFavoritesVisibilityTick;
            }
        }

        private void OnFavoritesVisibilityTick(WindowBase sender, UIEventArgs args)
        {
            // The cursor is converted into the parent's coordinates because the popup's Area is in
            // parent space.
            Vector2 cursorPosition = UIManager.GetCursorPosition();
            cursorPosition = sender.Parent.ScreenToWindow(cursorPosition);
            // While the cursor is inside, the timer is stopped. Once it leaves, the timer restarts
            // from zero, but only if it is not already running, so staying outside keeps
            // accumulating time.
            if (sender.Area.Contains(cursorPosition))
            {
                mFavoritesStopwatch.Stop();
            }
            else if (!mFavoritesStopwatch.IsRunning())
            {
                mFavoritesStopwatch.Restart();
            }
            // When the cursor has stayed outside longer than kFavoritesVisibilityDelay, the popup
            // hides itself. Stopping the timer leaves the next popup to start counting fresh.
            if (mFavoritesStopwatch.IsRunning() && mFavoritesStopwatch.GetElapsedTimeFloat() > CASCharacter.kFavoritesVisibilityDelay)
            {
                sender.Visible = false;
                mFavoritesStopwatch.Stop();
            }
        }

        /// <summary>
        /// The cell tag is the value PopulateFavoritesGrid stored, so its type decides which
        /// favorite changes and which popup closes.
        /// </summary>
        private void OnGridItemClicked(ItemGrid sender, ItemGridCellClickEvent eventArgs)
        {
            if (eventArgs.mTag is FavoriteFoodType)
            {
                mResult.mFavoriteFood = (FavoriteFoodType)eventArgs.mTag;
                mWindowFavoriteFood.Visible = false;
            }
            else if (eventArgs.mTag is FavoriteMusicType)
            {
                mResult.mFavoriteMusic = (FavoriteMusicType)eventArgs.mTag;
                mWindowFavoriteMusic.Visible = false;
            }
            else if (eventArgs.mTag is CASCharacter.NameColorPair)
            {
                mResult.mFavoriteColor = (eventArgs.mTag as CASCharacter.NameColorPair).mColor;
                mWindowFavoriteColor.Visible = false;
            }
            UpdateFavoritesButtons();
            Audio.StartSound("ui_tertiary_button");
        }

        private void OnRandomizeFavoritesClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            RandomizeAllFavorites(false);
        }
    }
}

namespace Sims3.UI.Hud
{
    internal class OpportunityTooltip : Tooltip
    {
        private enum ControlID
        {
            kTitleTextID = 118321920,

            kDescriptionTextID = 118321921
        }

        private const string kLayoutName = "OpportunityTooltip";

        private const int kTooltipWinExportID = 1;

        public OpportunityTooltip(string title, string description)
            : base("OpportunityTooltip", 1)
        {
            // When the tooltip window or either text control is missing, nothing is set, and the
            // tooltip keeps its layout size.
            if (!(base.mTooltipWindow == null))
            {
                Text titleText = base.TooltipWindow.GetChildByID(118321920u, false) as Text;
                Text descriptionText = base.TooltipWindow.GetChildByID(118321921u, true) as Text;
                if (titleText != null && descriptionText != null)
                {
                    // Only growth is counted, so a text that auto-sizes smaller never shrinks the
                    // window.
                    float heightGrowth = 0f;
                    float height;
                    Rect area;
                    if (!string.IsNullOrEmpty(title))
                    {
                        height = titleText.Area.Height;
                        titleText.Caption = title;
                        titleText.AutoSize(true);
                        if (titleText.Area.Height > height)
                        {
                            heightGrowth += titleText.Area.Height - height;
                        }
                    }
                    if (!string.IsNullOrEmpty(description))
                    {
                        height = descriptionText.Area.Height;
                        descriptionText.Caption = description;
                        descriptionText.AutoSize(true);
                        if (descriptionText.Area.Height > height)
                        {
                            heightGrowth += descriptionText.Area.Height - height;
                        }
                    }
                    // The window grows by the summed growth. For example, a title growing from 20
                    // to 36 and an unchanged description add 16 to the window height.
                    area = mTooltipWindow.Area;
                    area.Height += heightGrowth;
                    mTooltipWindow.Area = area;
                }
            }
        }
    }
}
