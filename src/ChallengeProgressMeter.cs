/*
 * Shows a challenge's progress as a row of up to ten stamp windows, taken from a layout loaded in
 * PreInit. Initialize must run after that load, because it finds the stamps by consecutive child
 * IDs that start at StampStart.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;

namespace Sims3.UI
{
    public class ChallengeProgressMeter : Window
    {
        private enum ControlID : uint
        {
            TitleText = 0x0C511500,
            StampStart = 0x0C511501,
            StampLast = 0x0C51150A,
        }

        private const uint mMaxStamps = 10;

        public ChallengeProgressMeter(uint winHandle) : base(winHandle)
        { }

        public override void PreInit()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("ChallengeProgressMeter", 0);
            UIManager.LoadLayoutAndAddToWindow(resourceKey, this);
        }

        public override void Init()
        { }

        public void Initialize(IChallegeProgressItem challengeItem)
        {
            // The clamp writes back into the challenge item, so the caller's NumStamps becomes ten
            // too.
            if (challengeItem.NumStamps > mMaxStamps)
            {
                challengeItem.NumStamps = (int)mMaxStamps;
            }

            // Show all the Progress Stamps for this Challenge.
            for (uint i = 0; i < challengeItem.NumStamps; i++)
            {
                Window stampWindow = GetChildByID((uint)ControlID.StampStart + (uint)i, true) as Window;
                ImageDrawable id = stampWindow.Drawable as ImageDrawable;
                UIImage image = UIManager.LoadUIImage(challengeItem.StampImages[i]);
                id.Image = image;
                // Bit i of StampFlags marks stamp i as unlocked, and a stamp whose bit is clear is
                // shaded. For example, flags 0b101 with three stamps shade only stamp 1.
                long flagUnlock = 1 << (int)i;
                if ((flagUnlock & challengeItem.StampFlags) == 0)
                {
                    stampWindow.ShadeColor = new Color(0xFF707070);
                }
            }

            // Hide the Progress Stamps are not in use for this Challenge
           for (uint i = (uint)challengeItem.NumStamps; i < mMaxStamps; i++)
            {
                Window stampWindow = GetChildByID((uint)ControlID.StampStart + (uint)i, true) as Window;
                stampWindow.Visible = false;
            }
        }

    }
}
