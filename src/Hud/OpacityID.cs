namespace Sims3.UI.Hud
{
	/// <summary>
	/// IDs of the child windows that OpportunitiesPanel finds directly under each opportunity
	/// button of the "HUDOpportunitiesPanel" layout; every button has its icon under the same ID.
	/// </summary>
	internal enum OpacityID : uint
	{
		OpportunityIcon = 0x06EF61E0,
	}
}
