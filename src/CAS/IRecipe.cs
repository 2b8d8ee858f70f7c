#if PROFILE
#endif
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;


namespace Sims3.UI.CAS
{
   public interface IRecipe
   {
        bool IsVegetarian
        {
            get;
        }

        bool HasVegetarianAlternative
        {
            get;
        }

        string GenericName
        {
            get;
        }

        string GenericVegetarianName
        {
            get;
        }
   }
}
