/*
 * Sets up a Sim-to-Sim relationship app by choosing source and target Sims and a relationship.
 * IsFullySetup reports whether the setup is complete.
 */
using Sims3.SimIFace;


namespace Sims3.UI
{
    /// <summary>
    /// Defines the interface for the transmorgifier model.
    /// </summary>
    public interface ITransmorgrifierAppModel : ISmartPhoneBaseModel
    {
        void InitApp(ObjectGuid simId);
        UIImage SetupSourceSim(ObjectGuid simId);
        UIImage SetupTargetSim(ObjectGuid simId);
        void SetupRelationShip(int relationShip);
        bool IsFullySetup();
        void ChangeRelationship(ObjectGuid simId);
        /// <summary>
        /// The relationship choices are written into the caller's ComboBox through ref.
        /// </summary>
        void PopulateComboBox(ObjectGuid simId, ref ComboBox relationshipTypes);
    }
}
