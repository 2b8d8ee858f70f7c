/*
 * Skill book shop item exposing a skill level, its level cap, the skill's guid and an icon key.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.UI
{
	public interface IBookSkillUIItem : IBookUIItem, IShoppingUIItem, IShopItem
	{
		int SkillLevel
		{
			get;
		}

		int SkillLevelCap
		{
			get;
		}

		ulong SkillGuid
		{
			get;
		}

		ResourceKey IconKey
		{
			get;
		}
	}
}
