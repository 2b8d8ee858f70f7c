/*
 * Plain data types for online gifting. OnlineGiftingObject describes one sendable item, and
 * OnlineGiftComparer orders such items by display name. GiftObjectUIData holds what is shown for a
 * received gift and fills in the sender's name and message from the wall post it is built from.
 */
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3
{
	namespace UI
	{
		/// <summary>
		/// This is a struct, so SetNeededVersionToSend changes only the copy it is called on; an
		/// item taken from a list or passed by value must be written back.
		/// </summary>
		public struct OnlineGiftingObject
		{
			public ObjectGuid mObjectID;

			public string mObjectName;

			public ThumbnailKey mThumbnailKey;

			public string mHALName;

			public ResourceKey mItemKey;

			public ProductVersion mProductVersion;

			public ProductVersion mNeededInstalledVersion;

			public string mInitData;

			public bool mMysteryGift;

			public int mCost;

			public ProductVersion mProductMessageTag;

			public OnlineGiftingObject(ObjectGuid objectID, string objectName, string halString, ThumbnailKey thumbnailKey, ResourceKey key, ProductVersion version, string initData, bool isMysteryGift, int cost, ProductVersion messageTag)
			{
				this.mObjectID = objectID;
				this.mObjectName = objectName;
				this.mThumbnailKey = thumbnailKey;
				this.mHALName = halString;
				this.mItemKey = key;
				this.mProductVersion = version;
				this.mInitData = initData;
				this.mMysteryGift = isMysteryGift;
				this.mCost = cost;
				// Every item starts as needing only the base game until SetNeededVersionToSend
				// raises it.
				this.mNeededInstalledVersion = ProductVersion.BaseGame;
				this.mProductMessageTag = messageTag;
			}

			public void SetNeededVersionToSend(ProductVersion version)
			{
				this.mNeededInstalledVersion = version;
			}
		}

		public class OnlineGiftComparer : IComparer<OnlineGiftingObject>
		{
			public int Compare(OnlineGiftingObject x, OnlineGiftingObject y)
			{
				// Compares names with string.Compare, so a null name sorts before any other name.
				return string.Compare(x.mObjectName, y.mObjectName);
			}
		}

		public class GiftObjectUIData
		{
			public string mName;

			public long mPostID;

			public ThumbnailKey mKey;

			public string mGiftLocation;

			public string mSenderName;

			public string mSenderMessage;

			public string mItemDescription;

			public bool mIsPotion;

			public GiftObjectUIData(string name, long postID, ThumbnailKey key, string location,
				string description, bool isPotion)
			{
				this.mName = name;
				this.mPostID = postID;
				this.mKey = key;
				this.mGiftLocation = location;
				this.mIsPotion = isPotion;
				// The sender's name and text are read once at construction from the current
				// account's wall post with this ID, and are stored in fields rather than re-read.
				this.mSenderName = SocialFeatures.Wall.GetWallPostAuthor(SocialFeatures.Accounts.GetID(), postID);
				this.mSenderMessage = SocialFeatures.Wall.GetWallPostText(SocialFeatures.Accounts.GetID(), postID);
				this.mItemDescription = description;
			}
		}
	}
}
