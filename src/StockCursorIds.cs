namespace Sims3.UI
{
	/// <summary>
	/// Provide access to all the Stock Cursors in the game.
	/// </summary>
	public enum StockCursorIds : int
	{
		/// <summary>
		/// Named cursors run from 0x1000 upward one by one, so Arrow is 0x1002.
		/// </summary>
		None        = 0,
		Base        = 0x00001000,
		Blank       = 0x00001001,
		Arrow       = 0x00001002,
		Wait        = 0x00001003,
		IBeam       = 0x00001004,
		Cross       = 0x00001005,
		Hand        = 0x00001006,
		Help        = 0x00001007,
		SizeNS      = 0x00001008,
		SizeWE      = 0x00001009,
		SizeNWSE    = 0x0000100A,
		SizeNESW    = 0x0000100B,
		SizeAll     = 0x0000100C
	}
}
