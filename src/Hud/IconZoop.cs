/*
 * Animates an image gliding from one screen point to another on a HUD window. The static Zoop
 * overloads queue an IconZoopTask on the simulator with the images, points, tag and callback. When
 * not given, the size flag defaults to false, fade-in to false and the glide duration to -1. The
 * overload taking a resource key loads the image first and returns false if loading gives null.
 * Init finds the icon window and its glide and fade effects, and the instance Zoop, TriggerGlide
 * and TriggerFade methods set up and start those effects, so Init must run before any of them.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class IconZoop : Window
    {
        private enum ControlIDs : uint
        {
            Base = 0xE7F3C500u,
            Icon = 0xE7F3C501u
        }

        private IHudModel mHudModel;
        private Window mIcon;
        private ImageDrawable mDrawable;
        private Window mMiniIcon;
        private ImageDrawable mMiniDrawable;
        private Window mThumb;
        private ImageDrawable mThumbDrawable;
        private GlideEffect mGlide;
        private FadeEffect mFade;
        /// <summary>
        /// Fade duration read from the layout in Init, kept so TriggerFade can restore it after an
        /// immediate fade has set the duration to zero.
        /// </summary>
        private float mFadeOriginalDuration;

        internal static void Load()
        {
        }

        internal static void Unload()
        {
        }

        internal static bool Zoop(ResourceKey imageKey, Vector2 startPt, Vector2 endPt, object tag, FunctionWithParam f)
        {
            UIImage image = UIManager.LoadUIImage(imageKey);
            if (image == null)
            {
                return false;
            }
            Simulator.AddObject(new IconZoopTask(image, null, startPt, endPt, false, tag, f, false, -1f));
            return true;
        }

        internal static bool Zoop(UIImage image, Vector2 startPt, Vector2 endPt, object tag, FunctionWithParam f)
        {
            Simulator.AddObject(new IconZoopTask(image, null, startPt, endPt, false, tag, f, false, -1f));
            return true;
        }

        internal static bool Zoop(UIImage image, UIImage thumb, Vector2 startPt, Vector2 endPt, object tag, FunctionWithParam f)
        {
            Simulator.AddObject(new IconZoopTask(image, thumb, startPt, endPt, false, tag, f, false, -1f));
            return true;
        }

        internal static bool Zoop(UIImage image, UIImage thumb, Vector2 startPt, Vector2 endPt, bool isSmallImage, object tag, FunctionWithParam f)
        {
            Simulator.AddObject(new IconZoopTask(image, thumb, startPt, endPt, isSmallImage, tag, f, false, -1f));
            return true;
        }

        internal static bool Zoop(UIImage image, UIImage thumb, Vector2 startPt, Vector2 endPt, bool isSmallImage, object tag, FunctionWithParam f, bool fadeIn)
        {
            Simulator.AddObject(new IconZoopTask(image, thumb, startPt, endPt, isSmallImage, tag, f, fadeIn, -1f));
            return true;
        }

        public static bool Zoop(UIImage image, UIImage thumb, Vector2 startPt, Vector2 endPt, bool isSmallImage, object tag, FunctionWithParam f, bool fadeIn, float glideDuration)
        {
            Simulator.AddObject(new IconZoopTask(image, thumb, startPt, endPt, isSmallImage, tag, f, fadeIn, glideDuration));
            return true;
        }

        public IconZoop(uint winHandle) : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;
        }

        public override void Init()
        {
            base.Init();
            // Every other field is filled only when the icon child is found. The mini image is
            // child 1 and the thumb is child 0 of the icon. The effects are taken by position: the
            // first entry is used as the glide and the second as the fade.
            mIcon = GetChildByID(0xE7F3C501u, true) as Window;
            if (mIcon != null)
            {
                mMiniIcon = mIcon.GetChildByID(1u, false) as Window;
                mMiniDrawable = mMiniIcon.Drawable as ImageDrawable;
                mThumb = mIcon.GetChildByID(0u, false) as Window;
                mDrawable = mIcon.Drawable as ImageDrawable;
                mThumbDrawable = mThumb.Drawable as ImageDrawable;
                mGlide = mIcon.EffectList[0] as GlideEffect;
                mFade = mIcon.EffectList[1] as FadeEffect;
                mFadeOriginalDuration = mFade.Duration;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Loads the images and places the icon at startPt, then sets the glide offset to the
        /// distance to endPt; the glide itself starts only through TriggerGlide. Returns false and
        /// changes nothing when both images are null.
        /// </summary>
        public bool Zoop(UIImage image, UIImage thumb, Vector2 startPt, Vector2 endPt, bool bIsMiniImage, float glideDuration)
        {
            if (image != null || thumb != null)
            {
                // The image goes to exactly one of the two child drawables and the other is
                // cleared, while the thumb parameter always goes to the icon's own drawable.
                if (bIsMiniImage)
                {
                    mThumbDrawable.Image = null;
                    mMiniDrawable.Image = image;
                }
                else
                {
                    mThumbDrawable.Image = image;
                    mMiniDrawable.Image = null;
                }
                mDrawable.Image = thumb;
                Visible = true;
                MoveToFront();
                mIcon.Invalidate();
                mMiniIcon.Invalidate();
                mThumb.Invalidate();
                mIcon.Position = startPt;
                // For a start of (100, 200) and an end of (300, 50) the offset is (200, -150).
                mGlide.Offset = endPt - startPt;
                // -1 is the value the static overloads pass by default, and it keeps the glide
                // duration the effect already has.
                if (glideDuration != -1f)
                {
                    mGlide.Duration = glideDuration;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The duration is set before the visibility change so it is in place for that change: zero
        /// when immediately is true, the layout value otherwise. fadeIn true shows the icon and
        /// false hides it.
        /// </summary>
        public void TriggerFade(bool fadeIn, bool immediately)
        {
            if (immediately)
            {
                mFade.Duration = 0f;
            }
            else
            {
                mFade.Duration = mFadeOriginalDuration;
            }
            mIcon.Visible = fadeIn;
        }

        public void TriggerGlide()
        {
            mGlide.TriggerEffect(false);
        }

        public float GlideDuration
        {
            get
            {
                return mGlide.Duration;
            }
            set
            {
                mGlide.Duration = value;
            }
        }

        public float FadeDuration
        {
            get
            {
                return mFade.Duration;
            }
        }
    }
}
