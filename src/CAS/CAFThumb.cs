/*
 * Shows a large thumbnail of a sim's first everyday outfit in the child window with ID 1. Setting
 * SimDescription stores the description and rebuilds the image at once. UpdateThumb builds a
 * thumbnail key from that outfit and the description's DeathStyleVal, then swaps the child's image
 * and redraws it. UpdateThumb does nothing when the child's drawable is not an ImageDrawable.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.CAS
{
    public class CAFThumb : Window
    {
        public const ThumbnailSize kThumbnailSize = ThumbnailSize.Large;
        ISimDescription mSimDesc = null;

        Window ThumbWin
        {
            get { return GetChildByID(1, false) as Window; }
        }

        public CAFThumb(uint winHandle) : base(winHandle)
        {
        }

        public override void Init()
        {
        }

        public ISimDescription SimDescription
        {
            get { return mSimDesc; }
            set
            {
                mSimDesc = value;
                UpdateThumb();
            }
        }

        public void UpdateThumb()
        {
            ImageDrawable image = ThumbWin.Drawable as ImageDrawable;
            if (image != null)
            {
                SimOutfit outfit = mSimDesc.GetOutfit(OutfitCategories.Everyday, 0);
                // The camera and the size come from constants, so only the outfit and
                // DeathStyleVal change the key from one sim to the next.
                ThumbnailKey key = new ThumbnailKey(outfit, mSimDesc.DeathStyleVal + 6 - 1, kThumbnailSize, ThumbnailCamera.Normal);
                image.Image = UIManager.GetThumbnailImage(key);
                ThumbWin.Invalidate();
            }
        }
    }
}
