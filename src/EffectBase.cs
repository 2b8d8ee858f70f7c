using System;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	/// <summary>
	///  Encapsulates a <see cref="uint" /> that serves as an "instance handle", and thus can reference a "real" effect instance on the native DLL side of the communication interface. An effect is essentially an animation that can be applied to a window.
	/// </summary>
	public abstract class EffectBase : IDisposable
	{
		/// <summary>
		///  Defines events that tell an animation to play its forward or reverse interpolation when said event occurs.
		/// </summary>
		public enum TriggerTypes : uint
		{
			Visible,
			Invisible,
			Enabled,
			Disabled,
			MouseFocus,
			KeyFocus,
			AnyFocus,
			NoMouseFocus,
			NoKeyFocus,
			NoFocus,
			ButtonSelected,
			ButtonUnselected,
			Manual
		}

		/// <summary>
		///  The types of interpolation that the parameterized animation can be used for.
		/// </summary>
		public enum InterpolationTypes : uint
		{
			Linear,
			EaseInOut,
			DampedSpring
		}

		/// <summary>
		///  The different types of animations that are possible to use.
		/// </summary>
		public enum EffectType
		{
			kEffectTypeFade,
			kEffectTypeGlide,
			kEffectTypeInflate,
			kEffectTypeModulate,
			kEffectTypeRotate,
			kEffectTypeGrow,
			kEffectTypeGlowModulate,
			kEffectTypeBiStateController
		}

		/// <summary>
		/// Values count up by one from each explicit ID: Trigger is 1328218113 and EndTime is
		/// 1328218121.
		/// </summary>
		protected enum PropertyID : uint
		{
			kBiStateEffectPropDuration = 1328218112U,
			kBiStateEffectPropTrigger,
			kBiStateEffectPropInterpolationType,
			kBiStateEffectPropEaseInTime,
			kBiStateEffectPropEaseOutTime,
			kBiStateEffectPropDamping,
			kBiStateEffectPropDelay = 1328218120U,
			kBiStateEffectPropEndTime,
			kBiStateEffectPropGroupID
		}

		protected uint mEffectHandle;

		internal uint EffectHandle
		{
			get
			{
				return this.mEffectHandle;
			}
		}

		public EffectBase(EffectBase.EffectType type)
		{
			this.mEffectHandle = UIManager.NewEffect(type);
		}

		public EffectBase(uint effectHandle)
		{
			this.mEffectHandle = effectHandle;
		}

		/// <summary>
		/// The finalizer releases the native effect if Dispose was never called.
		/// </summary>
		~EffectBase()
		{
			this.Dispose(true);
		}

		// Total duration of the forward interpolation of this effect.
		public float Duration
		{
			get => UIManager.GetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropDuration);
			set => UIManager.SetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropDuration, value);
		}

		// Defines which event triggers the effect. See @ref TriggerTypes.
		public EffectBase.TriggerTypes TriggerType
		{
			get => (TriggerTypes)UIManager.GetUInt32Property(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropTrigger);
			set => UIManager.SetUInt32Property(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropTrigger, (uint)value);
		}

		// The type of interpolation to use for the effect. See @ref InterpolationTypes.
		public EffectBase.InterpolationTypes InterpolationType
		{
			get => (InterpolationTypes)UIManager.GetUInt32Property(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropInterpolationType);
			set => UIManager.SetUInt32Property(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropInterpolationType, (uint)value);
		}

		// Ease in (x) and ease out (y) times used with Ease In/Out interpolation.
		// Both are clamped to the closed interval [0, 1] and scaled down so that their sum does not exceed 1.
		public Vector2 EaseTimes
		{
			get
			{
				return new Vector2(UIManager.GetFloatProperty(mEffectHandle, (uint)PropertyID.kBiStateEffectPropEaseInTime),
								   UIManager.GetFloatProperty(mEffectHandle, (uint)PropertyID.kBiStateEffectPropEaseOutTime));
			}
			set
			{
				// Each value is clamped to [0, 1], then both are scaled when their sum exceeds 1.
				// For example, (0.8, 0.6) becomes about (0.571, 0.429).
				float x = value.x, y = value.y;
				x = Math.Max(x, 0f);
				y = Math.Max(y, 0f);
				x = Math.Min(x, 1f);
				y = Math.Min(y, 1f);
				float sum = x + y;
				if (sum > 1f)
				{
					x /= sum;
					y /= sum;
				}
				UIManager.SetFloatProperty(mEffectHandle, (uint)PropertyID.kBiStateEffectPropEaseInTime, x);
				UIManager.SetFloatProperty(mEffectHandle, (uint)PropertyID.kBiStateEffectPropEaseOutTime, y);
			}
		}

		// Only used if the interpolation type is a DampedSpring.
		public float Damping
		{
			get => UIManager.GetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropDamping);
			set => UIManager.SetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropDamping, value);
		}

		public float Delay
		{
			get => UIManager.GetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropDelay);
			set => UIManager.SetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropDelay, value);
		}

		public float EndDelay
		{
			get => UIManager.GetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropEndTime);
			set => UIManager.SetFloatProperty(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropEndTime, value);
		}

		public uint GroupID
		{
			get => UIManager.GetUInt32Property(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropGroupID);
			set => UIManager.SetUInt32Property(this.mEffectHandle, (uint)PropertyID.kBiStateEffectPropGroupID, value);
		}

		public void TriggerEffect(bool reverse)
		{
			UIManager.TriggerEffect(this, reverse);
		}

		public void ResetEffect(bool reverse)
		{
			UIManager.ResetEffect(this, reverse);
		}

		/// <summary>
		/// Two wrappers are equal when they share a native handle, even if they are different
		/// objects.
		/// </summary>
		public override bool Equals(object obj)
		{
			EffectBase b = (obj as EffectBase);
			if (obj == null)
			{
				return base.Equals(obj);
			}
			else if ((object)b == null)
			{
				return false;
			}
			return this.EffectHandle == b.EffectHandle;
		}

		public override int GetHashCode()
		{
			// The hash code is the handle, which keeps it consistent with Equals.
			return (int)this.EffectHandle;
		}

		public static bool operator ==(EffectBase a, EffectBase b)
		{
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}
			else if ((object)a == null || (object)b == null)
			{
				return false;
			}
			return a.EffectHandle == b.EffectHandle;
		}

		public static bool operator !=(EffectBase a, EffectBase b)
		{
			return !(a == b);
		}

		/// <summary>
		/// The handle is zeroed after destruction, so the native effect is freed only once.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			if (this.mEffectHandle != 0U)
			{
				UIManager.DestroyEffect(this);
				this.mEffectHandle = 0U;
			}
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public virtual void Dispose()
		{
			this.Dispose(false);
		}
	}
}
