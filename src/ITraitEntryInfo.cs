/*
 * Describes one trait for the UI, covering its name, descriptions, icons, group and guid. It is
 * marked Persistable.
 */
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    /// <summary>
    /// This interface represents a single UI trait entry.
    /// </summary>
    [Persistable]
    public interface ITraitEntryInfo
    {
        string TraitNameInfo { get; }
        string TraitDescriptionInfoForCAS { get; }
        /// <summary>
        /// The gameplay text depends on gender, which the caller passes as isFemale.
        /// </summary>
        string TraitDescriptionInfoForGameplay(bool isFemale);
        string TraitAcademicEffectsInfoForTooltip { get; }
        /// <summary>
        /// Availability is checked against a CASAGSAvailabilityFlags value that combines age and
        /// species.
        /// </summary>
        bool TraitValidForAgeSpecies(CASAGSAvailabilityFlags ageSpecies);

        ulong TraitGuid { get; }
        TraitGroup CasGroup { get; }

        ResourceKey IconKey { get; }

		ResourceKey PieMenuKey { get; }
	}
}
