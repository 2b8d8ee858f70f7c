/*
 * Holds one read-only component slot: a thumbnail, tooltip text, an availability flag and a count,
 * all fixed at construction.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class ComponentEntry
	{
		private ThumbnailKey mComponentImage;

		private string mComponentTooltip;

		private bool mIsAvailable;

		private uint mCount;

		public ThumbnailKey ImageKey
		{
			get
			{
				return this.mComponentImage;
			}
		}

		public string Tooltip
		{
			get
			{
				return this.mComponentTooltip;
			}
		}

		public bool Available
		{
			get
			{
				return this.mIsAvailable;
			}
		}

		public uint Count
		{
			get
			{
				return this.mCount;
			}
		}

		/// <summary>
		/// The default entry has an invalid thumbnail and an empty tooltip, counts as available and
		/// keeps a count of zero.
		/// </summary>
		public ComponentEntry()
		{
			this.mComponentImage = ThumbnailKey.kInvalidThumbnailKey;
			this.mComponentTooltip = string.Empty;
			this.mIsAvailable = true;
		}

		public ComponentEntry(ThumbnailKey image, string tooltip, bool available, uint count)
		{
			this.mComponentImage = image;
			this.mComponentTooltip = tooltip;
			this.mIsAvailable = available;
			this.mCount = count;
		}
	}
}
