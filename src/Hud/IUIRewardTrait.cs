/*
 * A lifetime reward with a name, image, price, disabled state and a category from
 * LifetimeRewardCategories.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
    public enum LifetimeRewardCategories : short
    {
        /// <summary>
        /// FilterBy and All take the values 0 and 1, and the remaining categories follow from 2.
        /// </summary>
        FilterBy,
        All,
        BodyAndPersonality,
        Cash,
        Discounts,
        MotivesAndMoodlets,
        Objects,
        Other,
        Skills,
        Social,
        WorkAndSchool
    }

    public interface IUIRewardTrait
    {
        string Name { get; }
        string Description { get; }
        ResourceKey ImageKey { get; }
        bool HideIfDisabled { get; }
        int Price { get; }
        bool IsSameAs(IUIRewardTrait trait);

        LifetimeRewardCategories LifetimeRewardCategory { get; }

        bool IsTraitDisabled();

        /// <summary>
        /// Returns a bool and gives a chip name through the out parameter.
        /// </summary>
        bool HasRequiredChip(out string chipName);
    }
}
