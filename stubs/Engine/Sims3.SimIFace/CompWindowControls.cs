// Stand-in for the host: child window IDs of a design-tool layer or preset item.
namespace Sims3.SimIFace
{
	public enum CompWindowControls : uint
	{
		Pack = 35u,
		PresetColors = 36u,
		Color1 = 48u,
		Thumbnail = 256u,
		Colors = 257u,
		Name = 258u,
		Lock = 259u,
		Dragger = 260u,
		TransformSquare = 199205410u
	}
}
