/*
 * Controls a table cell with a left text (child 1), a right text (child 2) and a fill-bar meter.
 * Changing either caption raises a kForceUpdate cell change, but only when the value actually
 * differs. The constructor runs PreInit and then Initialize on the meter before any value is set.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableTextMeterTextController : CellController
	{
		protected Text mRightText = null;
		protected Text mLeftText = null;
		protected FillBarController mMeter = null;

		public string RightEntry
		{
			get { return mRightText.Caption; }
			set
			{
				if (mRightText.Caption != value)
				{
					mRightText.Caption = value;
					FireCellChanged(UpdateFlags.kForceUpdate);
				}
			}
		}

		public string LeftEntry
		{
			get { return mLeftText.Caption; }
			set
			{
				if (mLeftText.Caption != value)
				{
					mLeftText.Caption = value;
					FireCellChanged(UpdateFlags.kForceUpdate);
				}
			}
		}

		public Color TextColor
		{
			set
			{
				if (null != mRightText)
					mRightText.TextColor = value;
				if (null != mLeftText)
					mLeftText.TextColor = value;
			}
		}

		public uint TextStyle
		{
			set
			{
				if (null != mRightText)
					mRightText.TextStyle = value;
				if (null != mLeftText)
					mLeftText.TextStyle = value;
			}
		}

		public TableTextMeterTextController(WindowBase window)
			: base(window)
		{
			mRightText = window.GetChildByID(2, false) as Text;
			mLeftText = window.GetChildByID(1, false) as Text;
			mMeter = window.GetChildByID(241107008U, false) as FillBarController;
			mMeter.PreInit();
			mMeter.Initialize(0f, 1f, 0f);
		}

		/// <summary>
		/// Writes the value and then calls RefreshBar so the bar redraws with it.
		/// </summary>
		public void SetMeterValue(float percent)
		{
			mMeter.Value = percent;
			mMeter.RefreshBar();
		}
	}
}
