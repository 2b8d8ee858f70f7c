using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI.InteriorDesigner
{
    /// <summary>
    /// Each value is the key of a label string, so it must not be renumbered. Label and value
    /// entries come in pairs, with each value one above its label (e.g. FeeLabel 0x91BF504,
    /// FeeValue 0x91BF505).
    /// </summary>
    public enum Labels
    {
        /// <summary>
        /// "Required Objects"
        /// </summary>
        Header = 0x91BE1B0,
        /// <summary>
        /// "Renovation Funds: "
        /// </summary>
        BudgetTotalLabel = 0x91BF500,
        /// <summary>
        /// The value associated with "Renovation Funds: "
        /// </summary>
        BudgetTotalValue = 0x91BF501,
        /// <summary>
        /// "Amount Remaining: "
        /// </summary>
        BudgetRemainingLabel = 0x91BF502,
        /// <summary>
        /// The value associated with "Amount Remaining: "
        /// </summary>
        BudgetRemainingValue = 0x91BF503,
        /// <summary>
        /// "Fee: "
        /// </summary>
        FeeLabel = 0x91BF504,
        /// <summary>
        /// The value associated with "Fee: "
        /// </summary>
        FeeValue = 0x91BF505,
        /// <summary>
        /// "Client: "
        /// </summary>
        ClientLabel = 0x91BF506,
        /// <summary>
        /// The value associated with "Client: "
        /// </summary>
        ClientValue = 0x91BF507,
        /// <summary>
        /// "Home Known Traits:"
        /// </summary>
        KnownTraitsLabel = 0x91BF508,
        /// <summary>
        /// "Required Objects:"
        /// </summary>
        RequiredObjectsLabel = 0x91BF880
    }

    /// <summary>
    /// Data and input hooks for the renovation window; ModelUpdated tells the view to read the
    /// model again.
    /// </summary>
    public interface IRenovationModel
    {
        event VoidEventHandler ModelUpdated;

        /// <summary>
        /// Returns the text for one label key from the Labels enum.
        /// </summary>
        string GetLabelText(Labels label);
        List<ITraitEntryInfo> GetKnownTraits();
        List<IRequirementModel> GetRequirements();
        /// <summary>
        /// Checked before an object is moved into the family inventory.
        /// </summary>
        bool CanAddObjectToFamilyInventory(ObjectGuid objectGuid);
        int AvailableFunds { get; }
        IInventory FamilyInventory { get; }
        /// <summary>
        /// These mouse-over and click calls report user actions to the model; they return nothing.
        /// </summary>
        void UserMousedOverRenovationWindow();
        void UserMousedOverRequirementRow(IRequirementModel requirement);
        void UserMousedOverSceneWindow();
        void UserClickedOnRenovationWindow();
        /// <summary>
        /// Submits the renovation job.
        /// </summary>
        void TurnIn();
    }

    /// <summary>
    /// One required object row; Satisfied tells whether the requirement is already met.
    /// </summary>
    public interface IRequirementModel
    {
        ThumbnailKey Thumbnail { get; }
        string Label { get; }
        bool Satisfied { get; }
    }
}
