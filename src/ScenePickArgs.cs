/*
 * Carries the result of a scene pick and converts it into a GameObjectHit. The conversion runs two
 * independent switches over mObjectType, one choosing a layer mask and one choosing a hit type.
 * The object id and world position are copied straight across, while mX, mY, mDisplayPos and
 * mMouseEvent play no part in the conversion.
 */
using System;

namespace Sims3.UI
{
    public struct ScenePickArgs
    {
        /// <summary>
        /// AsGameObjectHit tests mCASId against these same two values, written as literals, to tell
        /// pool and fountain floors apart from ordinary floors.
        /// </summary>
        public const int kPoolDescriptor = 61453;
        public const int kFountainDescriptor = 61455;

        public int mX;
        public int mY;
        public ulong mObjectId;
        public ScenePickObjectType mObjectType;
        public Sims3.SimIFace.Vector3 mWorldPos;
        public Sims3.SimIFace.Vector3 mDisplayPos;
        public UIMouseEventArgs mMouseEvent;
        public int mCASId;

        public Sims3.SimIFace.GameObjectHit AsGameObjectHit()
        {
            Sims3.SimIFace.GameObjectHit result;
            // Starting from default leaves any field not assigned below at zero.
            result = default(Sims3.SimIFace.GameObjectHit);
            // Floor and Ceiling share mask 2, Wall and PoolWall 4, and Fence and both half-wall
            // parts 256. Every other type except None, including terrain, roads and water, falls
            // to 16.
            switch (mObjectType)
            {
                case ScenePickObjectType.None:
                    result.mLayerMask = 0;
                    break;
                case ScenePickObjectType.Floor:
                case ScenePickObjectType.Ceiling:
                    result.mLayerMask = 2;
                    break;
                case ScenePickObjectType.Wall:
                case ScenePickObjectType.PoolWall:
                    result.mLayerMask = 4;
                    break;
                case ScenePickObjectType.Fence:
                case ScenePickObjectType.HalfWallTop:
                case ScenePickObjectType.HalfWallBottom:
                    result.mLayerMask = 256;
                    break;
                default:
                    result.mLayerMask = 16;
                    break;
            }
            result.mId = mObjectId;
            result.mPoint = mWorldPos;
            // The type grouping differs from the mask grouping: Ceiling shares Floor's mask but is
            // reported as a Wall hit, and Fence and the half-wall parts share a mask yet are
            // reported as Object hits.
            switch (mObjectType)
            {
                case ScenePickObjectType.None:
                    result.mType = 0;
                    break;
                case ScenePickObjectType.Floor:
                    // A Floor pick with mCASId 61453 becomes a Pool hit, 61455 becomes a Fountain
                    // hit, and any other value stays a Floor hit; no other object type looks at
                    // mCASId.
                    switch (mCASId)
                    {
                        case 61453:
                            result.mType = Sims3.SimIFace.GameObjectHitType.Pool;
                            break;
                        case 61455:
                            result.mType = Sims3.SimIFace.GameObjectHitType.Fountain;
                            break;
                        default:
                            result.mType = Sims3.SimIFace.GameObjectHitType.Floor;
                            break;
                    }
                    break;
                case ScenePickObjectType.Wall:
                case ScenePickObjectType.Ceiling:
                    result.mType = Sims3.SimIFace.GameObjectHitType.Wall;
                    break;
                case ScenePickObjectType.PoolWall:
                    result.mType = Sims3.SimIFace.GameObjectHitType.PoolWall;
                    break;
                // The default label sits mid-switch, but C# still matches the cases listed after
                // it, so only types without their own case become Object.
                default:
                    result.mType = Sims3.SimIFace.GameObjectHitType.Object;
                    break;
                case ScenePickObjectType.RoadSidewalk:
                    result.mType = Sims3.SimIFace.GameObjectHitType.RoadPavement;
                    break;
                case ScenePickObjectType.RoadStreet:
                    result.mType = Sims3.SimIFace.GameObjectHitType.RoadStreet;
                    break;
                case ScenePickObjectType.Terrain:
                    result.mType = Sims3.SimIFace.GameObjectHitType.Terrain;
                    break;
                case ScenePickObjectType.WaterPond:
                    result.mType = Sims3.SimIFace.GameObjectHitType.WaterPond;
                    break;
                case ScenePickObjectType.WaterSea:
                    result.mType = Sims3.SimIFace.GameObjectHitType.WaterSea;
                    break;
                // WaterPool and WaterFountain yield the same hit types as the special floor ids,
                // though their mask is 16 rather than the Floor mask of 2.
                case ScenePickObjectType.WaterPool:
                    result.mType = Sims3.SimIFace.GameObjectHitType.Pool;
                    break;
                case ScenePickObjectType.WaterFountain:
                    result.mType = Sims3.SimIFace.GameObjectHitType.Fountain;
                    break;
            }
            return result;
        }
    }
}
