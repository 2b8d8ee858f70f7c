// Stand-in for the host: child window IDs of a design-tool layer or colour preset item (the IDs the CAS panels give these windows).
namespace Sims3.SimIFace
{
	public enum CompWindowControls : uint
	{
		PresetColors = 32u,
		Pack = 35u,
		Color1 = 48u,
		Thumbnail = 256u,
		Colors = 257u,
		Name = 258u,
		Lock = 259u,
		Dragger = 260u,
		TransformSquare = 199205410u
	}
}
