// Stand-in for the host: one scene pick as gameplay reads it.
namespace Sims3.SimIFace
{
	public struct GameObjectHit
	{
		public GameObjectHitType mType;
		public uint mLayerMask;
		public ulong mId;
		public Vector3 mPoint;

		public GameObjectHit(GameObjectHitType type)
		{
			mType = type;
			mLayerMask = 0;
			mId = 0;
			mPoint = default(Vector3);
		}
	}
}
