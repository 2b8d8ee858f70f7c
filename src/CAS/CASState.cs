/*
 * Value type naming a screen of the Create-a-Sim flow at four levels: top, mid, physical and
 * clothing. It offers ready-made presets for common entry points. CASMouth.SetState reads only
 * mPhysicalState.
 */
namespace Sims3.UI.CAS
{
    public struct CASState
    {
        /// <summary>
        /// Each preset sets all four levels, and most leave the physical and clothing levels at
        /// None.
        /// </summary>
        public static readonly CASState None = new CASState(CASTopState.None, CASMidState.None, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState Summary = new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState Family = new CASState(CASTopState.FamilyScreen, CASMidState.None, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState Genetics = new CASState(CASTopState.Genetics, CASMidState.None, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState DresserSummary = new CASState(CASTopState.Dresser, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None); 
        public static readonly CASState MirrorSummary = new CASState(CASTopState.Mirror, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState Basics = new CASState(CASTopState.CreateASim, CASMidState.Basics, CASPhysicalState.None, CASClothingState.None);
        /// <summary>
        /// TattooSummary, PlasticSurgeryFaceSummary and MermaidSummary are the presets with a
        /// physical state other than None. HeadAndEars is one of the face states CASMouth.SetState
        /// checks for.
        /// </summary>
        public static readonly CASState TattooSummary = new CASState(CASTopState.Tattoo, CASMidState.FacialDetails, CASPhysicalState.Tattoos, CASClothingState.None);
        public static readonly CASState StylistSummary = new CASState(CASTopState.Stylist, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState TackSummary = new CASState(CASTopState.Tack, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState CollarSummary = new CASState(CASTopState.Collar, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState PetSummary = new CASState(CASTopState.CreateAPet, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState PetBasics = new CASState(CASTopState.CreateAPet, CASMidState.Basics, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState PlasticSurgeryFaceSummary = new CASState(CASTopState.PlasticSurgeryFace, CASMidState.FacialDetails, CASPhysicalState.HeadAndEars, CASClothingState.None);
        public static readonly CASState PlasticSurgeryBodySummary = new CASState(CASTopState.PlasticSurgeryBody, CASMidState.PlasticSurgeryBody, CASPhysicalState.None, CASClothingState.None);
        public static readonly CASState MermaidSummary = new CASState(CASTopState.Mermaid, CASMidState.Mermaid, CASPhysicalState.FacialDetailsSummary, CASClothingState.None);
        public static readonly CASState BotSummary = new CASState(CASTopState.CreateABot, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);

        /// <summary>
        /// Because this is a struct, assigning a preset to a variable copies it, so changing that
        /// variable's fields leaves the preset unchanged.
        /// </summary>
        public CASTopState mTopState;
        public CASMidState mMidState;
        public CASPhysicalState mPhysicalState;
        public CASClothingState mClothingState;

        /// <summary>
        /// Only topState is required. For example, new CASState(CASTopState.Genetics) holds the
        /// same four values as Genetics.
        /// </summary>
        public CASState(CASTopState topState, CASMidState midState = CASMidState.None, CASPhysicalState physicalState = CASPhysicalState.None, CASClothingState clothingState = CASClothingState.None)
        {
            mTopState = topState;
            mMidState = midState;
            mPhysicalState = physicalState;
            mClothingState = clothingState;
        }
    }
}
