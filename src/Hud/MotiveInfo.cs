/*
 * Holds one motive's display state: value, moodlet, arrow value and colours.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
	public class MotiveInfo
	{
		public float mValue;

		public IBuff mMoodlet;

		public int mArrowValue;

		public Color mBackColor;

		public Color mFillColor;
	}
}
