using System.Collections.Generic;

namespace Sims3.UI
{
    /// <summary>
    /// The main interface for trait management that will be used by visitors.
    /// </summary>
    public interface ITraitManager
    {
        /// <summary>
        /// Called to determine if a trait can be added to a certain visitor.
        /// </summary>
        /// <param name="traitGuid">The trait GUID.</param>
        /// <returns><c>True</c> if it can be added, <c>false</c> if not.</returns>
        bool CanAddTrait(ulong traitGuid);

        /// <summary>
        /// Select a random available trait.
        /// </summary>
        /// <param name="availableTraits">The list of available traits.</param>
        /// <returns>The trait.</returns>
        ITraitEntryInfo SelectRandomAvailableTrait(List<ITraitEntryInfo> availableTraits);
    }
}
