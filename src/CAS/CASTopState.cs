/*
 * Names the top-level editing states as implicit values, None at 0 through LoadRobot at 22, in
 * declaration order.
 */
namespace Sims3.UI.CAS
{
	public enum CASTopState
	{
		None,
		FamilyScreen,
		LoadSim,
		Persona,
		CreateASim,
		Dresser,
		Mirror,
		Genetics,
		Designer,
		FirstLoadSim,
		FirstLoadPersona,
        Tattoo,
        Stylist,
        CreateAPet,
        CCMAdvanced,
        FBDAdvanced,
        Collar,
        Tack,
        PlasticSurgeryFace,
        PlasticSurgeryBody,
        Mermaid,
        CreateABot,
        LoadRobot
	}
}
