namespace Sims3.UI.CAS
{
	/// <summary>
	/// Member names are lower case and are used as they stand; none is zero and the default.
	/// </summary>
	public enum CameraMode
	{
		none,
		face,
		belt,
		feet,
		hand,
		ankle,
		body,
		legs,
        collar,
        saddle
	}
} //  end of Sims3.UI.CAS namespace
