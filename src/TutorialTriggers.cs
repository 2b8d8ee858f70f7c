namespace Sims3.UI
{
	/// <summary>
	/// All the different things that can cause the world tutorial
	/// to need to fire.
	/// </summary>
	public enum TutorialTriggers
	{
		/// <summary>
		/// Implicit values from zero; add new triggers at the end to keep existing values.
		/// </summary>
		ClickingOnTextureCompositor,
		CreateASim,
		InventoryOpened,
		RewardsOpened,
		SkillsOpened,
		TraitsOpened,
		MotivesOpened,
		RoofToolChosen,
		TerrainPanelChosen,
		Sharing,
		SimSkewerClicked,
		Vehicles,
		Columns,
		Tattoos,
		EnterWorldEditor,
		CCMAdvanced,
		FBDAdvanced,
		MyWall,
		DynamicChallenges,
		SimPort,
		CreateABot
	}
}
