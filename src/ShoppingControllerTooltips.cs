using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI
{
    /// <summary>
    /// Various methods that controll the logic to get the tooltips into the buy a la
    /// sell windows.
    /// </summary>
    public partial class ShoppingController : Window
    {

        /// <summary>
        /// Score the tooltip for a sellable item.
        /// </summary>
        public Tooltip SellableTooltip(IShopItem item, Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            // Returns null for items that are not sellable, and the HUD model builds the inventory
            // tooltip for the owned object.
            ISellableUIItem sellableItem = item as ISellableUIItem;
            if (sellableItem != null)
            {        
                return Responder.Instance.HudModel.GetTooltipForInventoryItem(mousePosition, parent, sellableItem.ItemRef, ref tooltipPosition);
            }
            return null;
        }

        /// <summary>
        /// Score the recepie tooltip by grabbing the recipe tooltip object.
        /// </summary>
        public Tooltip RecipeTooltip(IShopItem item, ref Vector2 tooltipPosition)
        {
            IShoppingUIRecipe shoppingUIRecipe = item as IShoppingUIRecipe;
            if (shoppingUIRecipe != null)
            {
                // The sellable inventory is passed in along with the recipe.
                return new RecipeTooltip(shoppingUIRecipe, mSellableInventory);
            }

            return null;
        }

        /// <summary>
        /// Score the Books/Magazines type tooltips and show them dynamically in a tooltip.
        /// </summary>
        public Tooltip BookItemTooltip(IShopItem shopItem, ref Vector2 tooltipPosition)
        {
            // Make sure it is implements it, and not all shopping items do.
            IBookUIItem item = shopItem as IBookUIItem;
            // Returns null for items that are not books. Otherwise the tooltip lists author (when
            // there is one), page count, and then genre or skill details.
            if (item != null)
            {
                // We store the useable strings in one object, the values in another, and make a tupe
                // of the string and the value (and any extra values) together.
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                List<ShoppingItemTooltipEntryInfo> entryList = new List<ShoppingItemTooltipEntryInfo>();
                // Stays invalid unless the item is a skill book, which supplies its own icon.
                ResourceKey iconKey = ResourceKey.kInvalidResourceKey;

                // Author - only if we have one.
                if (string.IsNullOrEmpty(item.Author) == false)
                {
                    entryList.Add(new ShoppingItemTooltipEntryInfo(localizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:Author", item.Author)));
                }

                // Total pages.
                entryList.Add(new ShoppingItemTooltipEntryInfo(localizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:PageCount", item.PageCount)));

                //Other data defined by book type.
                if (item is IBookGeneralUIItem)
                {
                    IBookGeneralUIItem genreItem = item as IBookGeneralUIItem;
                    entryList.Add(new ShoppingItemTooltipEntryInfo(localizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:Genre", genreItem.Genre)));
                }
                else if (item is IBookSkillUIItem)
                {
                    // Skill book: current level of sim and cap level.

                    IBookSkillUIItem skillItem = item as IBookSkillUIItem; int playerSkillLevel;
                    // The skill level is that of the customer Sim, so the level shown is the
                    // customer's.
                    iconKey = skillItem.IconKey;
                    playerSkillLevel = Responder.Instance.HudModel.GetSimSkillLevel(mCustomer, skillItem.SkillGuid);

                    //Let's pass a bool whenthe our skill level is too low, someone can show the
                    // user a custom tooltip saaying 'you need to have more skill to read this'.
                    entryList.Add (new ShoppingItemTooltipEntryInfo( 
                        localizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:RequiredSkill",  Responder.Instance.HudModel.GetLocalizedSkillName(mCustomer, skillItem.SkillGuid), skillItem.SkillLevel), 
                        (playerSkillLevel < skillItem.SkillLevel)));
                    entryList.Add(new ShoppingItemTooltipEntryInfo(localizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:CurrentLevel", playerSkillLevel)));

                    // Only display cap if we have one.
                    if (skillItem.SkillLevelCap >= 0)
                    {
                        entryList.Add(new ShoppingItemTooltipEntryInfo(localizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:CapLevel", skillItem.SkillLevelCap)));
                    }
                }

                // Position to put the tooltip.
                tooltipPosition = mTooltipPosition;

                // Now that everything is setup in the list, and the custom string have been replaced/localized, create show the tooltip.
                return new ShoppingItemTooltip(item.DisplayName, entryList, iconKey);
            }
            return null;
        }
    } // Class
} // namespace
