/*
 * Holds a persona's name, description, trait entries and icon resource key as public fields, which
 * the constructor sets from its arguments without checks.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    public class PersonaInfo
    {
        public string mName;
        public string mDescription;
        public List<ITraitEntryInfo> mTraits;
        public ResourceKey mIconKey;

        public PersonaInfo(string name, string description, List<ITraitEntryInfo> traits, ResourceKey iconKey)
        {
            mName = name;
            mDescription = description;
            mTraits = traits;
            mIconKey = iconKey;
        }
    }
}
