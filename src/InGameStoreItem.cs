/*
 * One store manifest entry. It holds package id, invoice id and content type, and forwards item
 * fields to a DDItem and purchase fields to a DDPurchase, both created in the constructor.
 * IsInstalled checks the package only when a package id is present.
 */
using System;

namespace Sims3.UI
{
	public class InGameStoreItem
	{
		public enum ContentTypes
		{
			kCTUnknown,
			kCTBuyObject,
			kCTBuildObject,
			kCTCASPart,
			kCTWorld
		};

		public InGameStoreItem()
		{
			mInvoiceId = 0;
			mPackageId = "";
			mContentType = ContentTypes.kCTUnknown;

			mDDItem = new DDItem();
			mDDPurchase = new DDPurchase();
		}

		public uint ObjectVersion
		{
			get
			{
				return mDDItem.ObjectVersion;
			}
			set
			{
				mDDItem.ObjectVersion = value;
			}
		}
		public string BuyerName
		{
			get
			{
				return mDDPurchase.BuyerName;
			}
			set
			{
				mDDPurchase.BuyerName = value;
			}
		}
		public DateTime PurchaseDate
		{
			get
			{
				return mDDPurchase.PurchaseDate;
			}
			set
			{
				mDDPurchase.PurchaseDate = value;
			}
		}

		public string ShortDescription
		{
			get
			{
				return mDDItem.ShortDescription;
			}
			set
			{
				mDDItem.ShortDescription = value;
			}
		}

		public string PackageId
		{
			get
			{
				return mPackageId;
			}
			set
			{
				mPackageId = value;
			}
		}

		public uint InvoiceId
		{
			get
			{
				return mInvoiceId;
			}
			set
			{
				mInvoiceId = value;
			}
		}

		public ContentTypes ContentType
		{
			get
			{
				return mContentType;
			}
			set
			{
				mContentType = value;
			}
		}

		public bool IsInstalled
		{
			get
			{
				// An empty package id gives false without querying OnlineFeatures.
				return ((mPackageId != "") && (Sims3.SimIFace.OnlineFeatures.IsPackInstalled(mPackageId)));
			}
		}

		public uint OFBId
		{
			get
			{
				return mDDItem.OFBId;
			}
			set
			{
				mDDItem.OFBId = value;
			}
		}

		private string mPackageId;
		private uint mInvoiceId;
		private ContentTypes mContentType;

		/// <summary>
		/// Public and created in the constructor, so the forwarding properties always have an
		/// object to use.
		/// </summary>
		public DDItem mDDItem;
		public DDPurchase mDDPurchase;
	}
}
