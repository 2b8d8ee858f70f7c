// Stand-in for the host: the key of a thumbnail (what it shows, at which size, through which camera).
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
	public struct ThumbnailKey
	{
		public static readonly ThumbnailKey kInvalidThumbnailKey = new ThumbnailKey(ResourceKey.kInvalidResourceKey, default(ThumbnailSize));

		public ResourceKey mDescKey;
		public ObjectGuid mTemplateObjectId;
		public int mIndex;
		public uint mBodyType;
		public uint mAgeGender;
		public ThumbnailSize mSize;
		public ThumbnailCamera mCamera;

		public ThumbnailKey(ResourceKey descKey, ThumbnailSize size)
			: this(descKey, 0, 0u, 0u, size)
		{
		}

		public ThumbnailKey(ResourceKey descKey, uint bodyType, uint ageGender, ThumbnailSize size)
			: this(descKey, 0, bodyType, ageGender, size)
		{
		}

		public ThumbnailKey(ResourceKey descKey, int index, uint bodyType, uint ageGender, ThumbnailSize size)
		{
			mDescKey = descKey;
			mTemplateObjectId = ObjectGuid.InvalidObjectGuid;
			mIndex = index;
			mBodyType = bodyType;
			mAgeGender = ageGender;
			mSize = size;
			mCamera = default(ThumbnailCamera);
		}

		public ThumbnailKey(ObjectGuid templateObjectId, int index, ThumbnailSize size)
			: this(ResourceKey.kInvalidResourceKey, index, 0u, 0u, size)
		{
			mTemplateObjectId = templateObjectId;
		}

		public ThumbnailKey(SimOutfit outfit, int index, ThumbnailSize size, ThumbnailCamera camera)
			: this(outfit, index, size, camera, 0u)
		{
		}

		public ThumbnailKey(SimOutfit outfit, int index, ThumbnailSize size, ThumbnailCamera camera, uint ageGender)
			: this(outfit.Key, index, 0u, ageGender, size)
		{
			mCamera = camera;
		}

		public static bool operator ==(ThumbnailKey a, ThumbnailKey b)
		{
			return a.mDescKey == b.mDescKey && a.mTemplateObjectId == b.mTemplateObjectId && a.mIndex == b.mIndex && a.mBodyType == b.mBodyType && a.mAgeGender == b.mAgeGender && a.mSize == b.mSize && a.mCamera == b.mCamera;
		}

		public static bool operator !=(ThumbnailKey a, ThumbnailKey b)
		{
			return !(a == b);
		}
	}
}
