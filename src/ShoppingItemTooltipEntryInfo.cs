/*
 * Holds one tooltip line's text and whether it is drawn in the fail color; the one-argument
 * constructor leaves that flag false.
 */
using Sims3.UI;
namespace Sims3.UI
{
    public struct ShoppingItemTooltipEntryInfo
    {
        public string mText;
        public bool mbUseFailColor ;

        public ShoppingItemTooltipEntryInfo( string text )
        {
            mText = text;
            mbUseFailColor = false;
        }
        public ShoppingItemTooltipEntryInfo( string text, bool bUseFailColor )
        {
            mText = text;
            mbUseFailColor = bUseFailColor;
        }
    }
}
