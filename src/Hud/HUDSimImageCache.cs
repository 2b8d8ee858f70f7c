using System;
using System.Collections;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
	// NOTE: This class is used as a transient cache for HUD sim portraits. It should never be exposed to the outside. It is expected to be cleared and have its methods called from GFX. If you need to access Sim portraits for a Sim, flesh out the  SimPortraitsCache class instead :)
	public class HUDSimImageCache
	{
		// This Hashtable is keyed off ObjectGuid objects for the Sim in question, and the image associated with that sim is in the object
		private Hashtable /* of UIImage objects */ mCacheOfSimBustImages = new Hashtable();
		private Hashtable /* of UIImage objects */ mCacheOfSimSkewerImages = new Hashtable();
		
		private uint mNumUIReferences = 0;

		/// <summary>
		/// Leaves the reference count untouched, so references taken before a manual clear still
		/// count.
		/// </summary>
		public void Clear()
		{
			mCacheOfSimBustImages.Clear();
			mCacheOfSimSkewerImages.Clear();
		}

		public void AddCacheReference()
		{
			++mNumUIReferences;
		}

		public void ReleaseCacheReference()
		{
			// The counter is unsigned, so an unmatched release is ignored instead of wrapping
			// round. Only the release that brings the count to zero empties both caches.
			if (mNumUIReferences > 0)
			{
				--mNumUIReferences;
				if (mNumUIReferences == 0)
				{
					Clear();
				}
			}
		}

		public UIImage GetPlaceholderImageForSimBust(ObjectGuid key)
		{
			// A missing key gives null. A hit is expected never to hold a null image.
			if (mCacheOfSimBustImages.Contains(key))
			{
				UIImage image = mCacheOfSimBustImages[key] as UIImage;
				System.Diagnostics.Debug.Assert(image != null);
				return image;
			}
			else
			{
				return null;
			}
		}

		public UIImage GetPlaceholderImageForSimSkewer(ObjectGuid key)
		{
			if (mCacheOfSimSkewerImages.Contains(key))
			{
				UIImage image = mCacheOfSimSkewerImages[key] as UIImage;
				System.Diagnostics.Debug.Assert(image != null);
				return image;
			}
			else
			{
				return null;
			}
		}

		public void CacheSkewerImageForSim(ObjectGuid key, UIImage image)
		{
			mCacheOfSimSkewerImages[key] = image;
		}

		public void CacheBustImageForSim(ObjectGuid key, UIImage image)
		{
			mCacheOfSimBustImages[key] = image;
		}
	}
}
