/*
 * Names the mid-level editing states as implicit values, None at 0 through Artist at 19.
 */
namespace Sims3.UI.CAS
{
	public enum CASMidState
	{
		None,
		Summary,
		Basics,
		Character,
		Likes,
		Physical,
		Mirror,
		FacialDetails,
		Clothing,
		Voice,
		Breed,
        Coat,
        PlasticSurgeryBody,
        Mermaid,
        CABHead,
        CABBody,
        CABArms,
        CABLegs,
        FamilyOptions,
        Artist
	}
}
