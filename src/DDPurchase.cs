/*
 * Plain data holder for a purchase's buyer name, purchase date and gift icon key; the constructor
 * starts with an empty buyer name and a default DateTime.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class DDPurchase
	{
		private string mBuyerName;
		private ResourceKey mGiftIconKey;
		private DateTime mPurchaseDate;
		public DDPurchase()
		{
			mBuyerName = "";
			mPurchaseDate = new DateTime();
		}
		public string BuyerName
		{
			get
			{
				return mBuyerName;
			}
			set
			{
				mBuyerName = value;
			}
		}

		public DateTime PurchaseDate
		{
			get
			{
				return mPurchaseDate;
			}
			set
			{
				mPurchaseDate = value;
			}
		}
		public ResourceKey GiftIconKey
		{
			get
			{
				return mGiftIconKey;
			}
			set
			{
				mGiftIconKey = value;
			}
		}
	}
}
