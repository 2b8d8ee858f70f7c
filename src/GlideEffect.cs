using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    ///  Specializes <see cref="EffectBase" /> to declare and encapsulate all of the properties that a glide effect shares.
    /// </summary>
    public class GlideEffect : EffectBase
    {
        protected enum PropertyID : uint
        {
            /// <summary>
            ///  Gets or sets the amount (delta) that a glide effect should move a window.
            /// </summary>
            kGlideEffectPropOffset = 1328283648U
        }

        internal const uint ClassId = 3475712724U;

        /// <summary>
        /// Wraps an existing native glide effect. The parameterless constructor creates a new one.
        /// </summary>
        public GlideEffect(uint effectHandle) : base(effectHandle)
        { }

        public GlideEffect() : base(EffectBase.EffectType.kEffectTypeGlide)
        { }

        /// <summary>
        /// Offset is stored as a native Vector2 property on the effect handle.
        /// </summary>
        public Vector2 Offset
        {
            get => UIManager.GetVector2Property(EffectHandle, (uint)PropertyID.kGlideEffectPropOffset);
            set => UIManager.SetVector2Property(EffectHandle, (uint)PropertyID.kGlideEffectPropOffset, value);
        }
    }
}
