using System;

namespace Sims3.UI
{
    #region Modifiers
    /// <summary>
    /// This is a collection of modifier masks that the game can use to handles different
    /// job states. This is a bitmask that can be grouped together. All possibilites can be 
    /// represented by a single value.
    /// </summary>
    [Flags]
    public enum Modifiers : uint
    {
        /// <summary>
        /// Bit flags that can be combined; for example Shift plus LMB is 1 | 8 = 9.
        /// </summary>
        kModifierMaskNone = 0,
        kModifierMaskShift = 1,
        kModifierMaskControl = 2,
        kModifierMaskAlt = 4,
        kModifierMaskLMB = 8,
        kModifierMaskMMB = 16,
        kModifierMaskRMB = 32
    }
    #endregion
}
