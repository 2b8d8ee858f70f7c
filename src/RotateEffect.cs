/*
 * Wraps a rotate effect handle and exposes its axis and angle, reading and writing each value
 * directly as a UIManager float property on EffectHandle. Nothing is cached, so every get queries
 * UIManager. The literal property IDs match the PropertyID members. One constructor wraps an
 * existing handle; the other creates a new rotate-type effect through the base class.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class RotateEffect : EffectBase
    {
        internal const uint ClassId = 3475712725u;

        /// <summary>
        /// Each component is a separate property, so the setter writes x, y and z in three calls
        /// rather than one.
        /// </summary>
        public Vector3 RotationAxis
        {
            get
            {
                Vector3 vector3;
                vector3.x = UIManager.GetFloatProperty(((EffectBase)this).EffectHandle, 1328283904U);
                vector3.y = UIManager.GetFloatProperty(((EffectBase)this).EffectHandle, 1328283905U);
                vector3.z = UIManager.GetFloatProperty(((EffectBase)this).EffectHandle, 1328283906U);
                return vector3;
            }
            set
            {
                UIManager.SetFloatProperty(((EffectBase)this).EffectHandle, 1328283904U, value.x);
                UIManager.SetFloatProperty(((EffectBase)this).EffectHandle, 1328283905U, value.y);
                UIManager.SetFloatProperty(((EffectBase)this).EffectHandle, 1328283906U, value.z);
            }
        }

        public float Angle
        {
            get
            {
                return UIManager.GetFloatProperty(((EffectBase)this).EffectHandle, 1328283907U);
            }
            set
            {
                UIManager.SetFloatProperty(((EffectBase)this).EffectHandle, 1328283907U, value);
            }
        }

        public RotateEffect(uint effectHandle)
            : base(effectHandle)
        {
        }

        public RotateEffect()
            : base(EffectBase.EffectType.kEffectTypeRotate)
        {
        }

        protected enum PropertyID : uint
        {
            kRotateEffectPropAxisX = 1328283904U,
            kRotateEffectPropAxisY = 1328283905U,
            kRotateEffectPropAxisZ = 1328283906U,
            kRotateEffectPropAngle = 1328283907U,
        }
    }
}
