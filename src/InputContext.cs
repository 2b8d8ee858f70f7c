namespace Sims3.UI
{
	/// <summary>
	/// The <see cref="InputContext"/> enumeration defines a set of constants used to identify mouse clicks and specific controllers.
	/// This enumeration is intended to be used by the <see cref="Sims3.SimIFace.Input"/> and <see cref="Sims3.SimIFace.Input.Events"/> APIs.
	/// <para>Total size of <see cref="InputContext"/> objects should be 4 bytes</para>
	/// </summary>
	public enum InputContext : uint
	{
		/// <summary>
		/// Keyboard and mouse are pinned to 0 and 1, and the controllers follow implicitly as 2
		/// through 9.
		/// </summary>
		kICKeyboard = 0,
		kICMouse = 1,
		kICController0,
		kICController1,
		kICController2,
		kICController3,
		kICController4,
		kICController5,
		kICController6,
		kICController7,
		/// <summary>
		/// kICCount equals 10, the number of contexts, and is not itself a valid context.
		/// </summary>
		kICCount,
		kClicked
	}
}
