/*
 * Controls a table cell whose content is the Text child with ID 1, plus an optional overlay child
 * that is shown when the cell is disabled. Entry reads and writes the caption, and raises a
 * kForceUpdate change only when the value actually differs. ForceAutosize reports how much taller
 * the text needs to be than a requested height. CompareTo orders cells by caption and puts empty
 * captions after non-empty ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableTextController : CellController
	{
		protected Text mText = null;
		protected Window mDisabledOverlay = null;

        public TableTextController(WindowBase window)
            : base(window)
		{
			// Both children are looked up without recursion, and either can be null; the style
			// setters skip a missing control.
			mText = window.GetChildByID(1, false) as Text;
			mDisabledOverlay = window.GetChildByID(99576793U, false) as Window;
		}
		
		/// <summary>
		/// Forces the text to newHeight and autosizes it. If it grew, the extra height is returned;
		/// for example, a request of 20 that autosizes to 32 returns 12. Otherwise the forced frame
		/// is restored and 0 is returned, which also happens for a missing or empty caption.
		/// </summary>
		public override float ForceAutosize(float newHeight)
		{
			if (null != mText && !string.IsNullOrEmpty(mText.Caption))
			{
                Rect newFrame = mText.Area;
                newFrame.Height = newHeight;
                mText.Area = newFrame;

                mText.AutoSize(true);
                Rect actualFrame = mText.Area;
                if (actualFrame.Height > newFrame.Height)
                    return mText.Area.Height - newFrame.Height;
                else        // Reset the text's area to the unforced size as it interferes with test walls layout
                    mText.Area = newFrame;
			}
			
			return base.ForceAutosize(newHeight);
		}
		
		public virtual string Entry
		{
			get	{ return mText.Caption; }
			set
			{
				// Assigning the same text again raises no CellChanged event.
				if (mText.Caption != value)
				{
					mText.Caption = value;
					FireCellChanged(UpdateFlags.kForceUpdate);
				}
			}
		}
		
        public Color Color
		{
			set
			{
				if (null != mText)
					mText.TextColor = value;
			}
		}

        public uint TextStyle
        {
            set
            {
                if (null != mText)
                    mText.TextStyle = value;
            }
        }

        public bool Enabled
		{
			// The value is inverted: disabling the cell shows the overlay.
			set 
			{
				if (null != mDisabledOverlay)
					mDisabledOverlay.Visible = !value;
			}
		}

        /// <summary>
        /// Gets/sets the tooltip text for the text.
        /// </summary>
		public string TextToolTip
		{
            get
            {
                if (null != mText)
                    return mText.TooltipText;
                return null;
            }
			set 
            {
                if (null != mText)
                    mText.TooltipText = value;
            }
		}

        public Color DisabledColor
		{
			set 
			{
				if (null != mDisabledOverlay)
                    mDisabledOverlay.ShadeColor = value; 
			}
		}
		
        /// <summary>
        /// An empty Entry on this cell returns 1 and an empty Entry on the other returns -1, so
        /// blanks sort last. When both are empty, the first check wins and the result is 1. Other
        /// cells compare by caption using EAText.Comparer.
        /// </summary>
        public override int CompareTo(Object obj)
		{
			TableTextController item = obj as TableTextController;
			if (null != item)
			{
                if (Entry.Equals(""))
                    return 1;
                if (item.Entry.Equals(""))
                    return -1;

                return EAText.Comparer.Compare(this.Entry, item.Entry);
			}
			else
			{
				return 0;
			}
		}
	}
}
