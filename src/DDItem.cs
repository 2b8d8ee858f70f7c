/*
 * Plain data holder for an item's short description, object version, OFB id and icon key. The
 * constructor starts with an empty description and zero numbers; the icon key keeps its default
 * value.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class DDItem
	{
		private ResourceKey mItemIconKey;
		private string mShortDescription;
		private uint mObjectVersion;
		private uint mOFBId;
		public DDItem()
		{
			mShortDescription = "";
			mObjectVersion = 0;
			mOFBId = 0;
		}
		public string ShortDescription
		{
			get
			{
				return mShortDescription;
			}
			set
			{
				mShortDescription = value;
			}
		}

		public uint ObjectVersion
		{
			get
			{
				return mObjectVersion;
			}
			set
			{
				mObjectVersion = value;
			}
		}
		public uint OFBId
		{
			get
			{
				return mOFBId;
			}
			set
			{
				mOFBId = value;
			}
		}
		public ResourceKey IconKey
		{
			get
			{
				return mItemIconKey;
			}
			set
			{
				mItemIconKey = value;
			}
		}
	}
}
