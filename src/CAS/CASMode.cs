/*
 * Lists editing modes; Full comes first at 0, so an unset CASMode reads as Full.
 */
namespace Sims3.UI.CAS
{
	public enum CASMode
	{
		Full,
		Dresser,
		Mirror,
        Tattoo,
        Stylist,
        Collar,
        Tack,
        PlasticSurgeryBody,
        PlasticSurgeryFace,
        Mermaid,
        CreateABot,
        EditABot,
        Body,
        Clothing,
        CreateAPet,
        EBCAS
	}
}
