using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.Enums;

//---------------------------------------------------------------
namespace Sims3.UI
{
    public class MoodBar : Window
    {
        #region Constants

        /// <summary>
        /// Mood ranges from -100 to +150, so the fill fraction is (mood + 100) / 250.
        /// </summary>
        static readonly float kMoodMin = -100.0f;
        static readonly float kMoodMax = +150.0f;
        static readonly float kMoodDelta = kMoodMax - kMoodMin; // +250;
        /// <summary>
        /// Passing this value hides the fill instead of drawing it.
        /// </summary>
        static readonly int kBadMoodValue = int.MaxValue;

        #endregion // Constants
        #region Control IDs
        private enum ControlIDs : uint
        {
            MoodFill = 0xB3001, //the filled moodbar (has depth)
            MoodClip = 0xB3002,  //the image is currently 0-255 corresponding to pixels.  We need to clip based on percentage.
            MoodBar = 0xB3003 //the backgroud moodbar image (has depth).
        }
        #endregion

        #region Members

        private Window mMoodFill;
        private Window mMoodClip;
        private Window mMoodBar;
        #endregion

        #region Constructors
        public MoodBar(uint winHandle) : base(winHandle)
        { }
        #endregion

        #region Methods
        public override void PreInit()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("MoodBar", 0);
            UIManager.LoadLayoutAndAddToWindow(key, this);
            // The three layers are resized to match whenever the bar's area changes.
            AreaChange += new UIEventHandler<UIAreaChangeEventArgs>(OnAreaChange);
        }

        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            float w, h;
            w = eventArgs.NewArea.Width;
            h = eventArgs.NewArea.Height;
            mMoodBar.Area = new Rect(0, 0, w, h);
            // This resets the clip to full width, so the fill shows full until SetMood is called
            // again.
            mMoodClip.Area = new Rect(0, 0, w, h);
            mMoodFill.Area = new Rect(0, 0, w, h);

            mMoodBar.Invalidate();
        }

        public override void Init()
        {
            mMoodBar = GetChildByID((uint)ControlIDs.MoodBar, true) as Window;
            mMoodFill = GetChildByID((uint)ControlIDs.MoodFill, true) as Window;
            mMoodClip = GetChildByID((uint)ControlIDs.MoodClip, true) as Window;
            // The fill stays hidden until a valid mood is set.
            mMoodFill.Visible = false;

            float w, h;
            w = this.Area.Width;
            h = this.Area.Height;
            mMoodBar.Area = new Rect(0, 0, w, h);
            mMoodClip.Area = new Rect(0, 0, w, h);
            mMoodFill.Area = new Rect(0, 0, w, h);

            mMoodBar.Invalidate();


        }
        /// <summary>
        /// The filled component of the moodbar is represented as a clip flip.  We calculate the
        /// percentage of moodvalue to kMoodMin to kMoodMax.  Useful when updating the moodbar from
        /// the smartphone or from someone else.
        /// </summary>
        /// <param name="moodValue">mood value, some value in the range from -100 to 150</param>
        public void SetMood(int moodValue)
        {
            if (moodValue != kBadMoodValue)
            {
                Rect moodClipRect = mMoodClip.Area;
                float moodWidth = mMoodBar.Area.Width;
                // For example, a mood of 25 gives (25 + 100) / 250 = 0.5, so half the width is
                // clipped in. The value is not clamped, so anything outside -100..150 gives a
                // width below zero or above the full width.
                float moodMetricPercentage =  (((float)moodValue) - kMoodMin) / kMoodDelta;
                // Only the right edge moves; the clip is narrowed from the left and keeps its
                // height.
                moodClipRect.Set(moodClipRect.TopLeft.x, moodClipRect.TopLeft.y, moodClipRect.TopLeft.x + moodWidth * moodMetricPercentage, moodClipRect.BottomRight.y);
                mMoodClip.Area = moodClipRect;
                mMoodFill.Visible = true;
            }
            else
            {
                mMoodFill.Visible = false;
            }
        }
        #endregion
    }
}
