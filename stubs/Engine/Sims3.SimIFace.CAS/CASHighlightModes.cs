// Stand-in for the host: what the sim highlights under the cursor in Create-a-Sim.
namespace Sims3.SimIFace.CAS
{
	public enum CASHighlightModes
	{
		None,
		Default,
		Normal,
		Sim,
		Piece,
		Region,
		kCurrentPart,
		Limited,
		All,
		MorphOrColor,
		Makeup,
		WholeBodyColor,
		MultiColors,
		FBDBody,
		FBDHead,
		CCMBody,
		MarkingRegionMarks,
		CAS_HIGHLIGHT_NONE = None,
		CAS_HIGHLIGHT_SIM = Sim,
		CAS_HIGHLIGHT_FACE = MorphOrColor,
		CAS_HIGHLIGHT_MAKEUP = Makeup
	}
}
