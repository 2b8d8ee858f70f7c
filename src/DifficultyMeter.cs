/*
 * Draws a six-bubble difficulty gauge: PreInit loads the layout, Init collects the bubble windows
 * by consecutive control ID and builds a seven-entry color table, and SetDifficulty shades bubbles
 * by level. SetDifficulty gives the first N bubbles the color for level N and the rest the base
 * color. Init must run before SetDifficulty, which does nothing while the bubble list is still
 * null.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
    public class DifficultyMeter : Window
    {
        #region Const
        /// <summary>
        /// Must equal the number of IDs from FirstDifficultyBubble to LastDifficultyBubble
        /// inclusive (721153 to 721158), which is six.
        /// </summary>
        static readonly int kMaxBubbles = 6;

        /// <summary>
        /// Index 0 of the color table, used for bubbles above the current difficulty; kColor1 to
        /// kColor6 are the colors for levels 1 to 6.
        /// </summary>
        static readonly uint kColor0 = 0xffffffff;
        static readonly uint kColor1 = 0xff75de00;
        static readonly uint kColor2 = 0xffccff42;
        static readonly uint kColor3 = 0xffffff00;
        static readonly uint kColor4 = 0xffffd400;
        static readonly uint kColor5 = 0xffff9900;
        static readonly uint kColor6 = 0xffff1a00;
        #endregion
       
        #region Attributes
        List<Window> mBubbles;
        Color[] mBubbleColors;
        #endregion

        #region Methods
        public DifficultyMeter(uint winHandle)
            :base(winHandle)
        {
        }

        enum ControlIDs : uint
        {
            FirstDifficultyBubble = 721153,
            LastDifficultyBubble = 721158
        }
        
        public override void PreInit()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("DifficultyMeter", 0);
            UIManager.LoadLayoutAndAddToWindow(layoutKey, this);
        }

        public override void Init()
        {
            this.mBubbles = new List<Window>();
            // Incrementing the enum walks every ID in the inclusive range, so mBubbles[i] is the
            // control FirstDifficultyBubble + i.
            for (ControlIDs id = ControlIDs.FirstDifficultyBubble; id <= ControlIDs.LastDifficultyBubble; id++)
            {
                Window window = GetChildByID((uint)id, true) as Window;
                mBubbles.Add(window);
            }
            mBubbleColors = new Color[]
            { 
                new Color(kColor0),
                new Color(kColor1),
                new Color(kColor2),
                new Color(kColor3),
                new Color(kColor4),
                new Color(kColor5),
                new Color(kColor6),
            };
        }
               
        /// <summary>
        /// Valid range is 0 to kMaxBubbles, since the first loop reads mBubbleColors[difficulty],
        /// which has seven entries. Example: difficulty 3 shades bubbles 0-2 with kColor3 and
        /// bubbles 3-5 with kColor0, while difficulty 0 resets all six to kColor0.
        /// </summary>
        public void SetDifficulty(int difficulty)
        {
            if (this.mBubbles != null)
            {
                for (int i = 0; i < difficulty; i++)
                {
                    this.mBubbles[i].ShadeColor = mBubbleColors[difficulty];
                }

                for (int i = difficulty; i < kMaxBubbles; i++)
                {
                    this.mBubbles[i].ShadeColor = mBubbleColors[0];
                }
            }
        }
        #endregion
    }
}
