/*
 * Maps a long-term relationship state to the PNG resource key of its status icon, with a separate,
 * smaller set of icons for pet-to-pet relationships, and offers a pass-through that refreshes the
 * relationships panel. TableRelationshipController.SetRelationshipImage asks for the key here and
 * loads the image itself.
 */
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.UI.Hud
{
	public static class RelationshipFunctions
	{
		/// <summary>
		/// Picks one of two switch tables by usePetToPetVersion. Each case builds a PNG key from a
		/// fixed resource name, with 0 as the second argument. Any state a table doesn't list
		/// yields ResourceKey.kInvalidResourceKey rather than an error.
		/// </summary>
		public static ResourceKey GetLTRRelationshipImageKey(LongTermRelationshipTypes ltr, bool usePetToPetVersion)
		{
			if (usePetToPetVersion)
			{
				// The pet table covers only eight states. DistantFriend, GoodFriend,
				// RomanticInterest or Fiancee with usePetToPetVersion true fall to the default and
				// return the invalid key.
				switch (ltr)
				{
				case LongTermRelationshipTypes.Stranger:
					return ResourceKey.CreatePNGKey("relationships_state_stranger_pet", 0u);
				case LongTermRelationshipTypes.Acquaintance:
					return ResourceKey.CreatePNGKey("relationships_state_aquaintance_pet", 0u);
				case LongTermRelationshipTypes.Friend:
					return ResourceKey.CreatePNGKey("relationships_state_friend_pet", 0u);
				case LongTermRelationshipTypes.BestFriend:
					return ResourceKey.CreatePNGKey("relationships_state_friend_best_pet", 0u);
				case LongTermRelationshipTypes.BestFriendsForever:
					return ResourceKey.CreatePNGKey("relationships_state_friend_bff_pet", 0u);
				case LongTermRelationshipTypes.Disliked:
					return ResourceKey.CreatePNGKey("relationships_state_disliked_pet", 0u);
				case LongTermRelationshipTypes.Enemy:
					return ResourceKey.CreatePNGKey("relationships_state_enemy_pet", 0u);
				case LongTermRelationshipTypes.Spouse:
					return ResourceKey.CreatePNGKey("relationships_state_mate_pet", 0u);
				default:
					return ResourceKey.kInvalidResourceKey;
				}
			}
			else
			{
				// The non-pet table adds the friendship grades and the romance, ex and partner
				// states. Undefined is not listed here, so it also returns the invalid key.
				switch (ltr)
				{
				case LongTermRelationshipTypes.Stranger:
					return ResourceKey.CreatePNGKey("relationships_state_stranger", 0u);
				case LongTermRelationshipTypes.Acquaintance:
					return ResourceKey.CreatePNGKey("relationships_state_aquaintance", 0u);
				case LongTermRelationshipTypes.Disliked:
					return ResourceKey.CreatePNGKey("relationships_state_disliked", 0u);
				case LongTermRelationshipTypes.DistantFriend:
					return ResourceKey.CreatePNGKey("relationships_state_friend_distant", 0u);
				case LongTermRelationshipTypes.Friend:
					return ResourceKey.CreatePNGKey("relationships_state_friend", 0u);
				case LongTermRelationshipTypes.GoodFriend:
					return ResourceKey.CreatePNGKey("relationships_state_friend_good", 0u);
				case LongTermRelationshipTypes.BestFriend:
					return ResourceKey.CreatePNGKey("relationships_state_friend_best", 0u);
				case LongTermRelationshipTypes.OldFriend:
					return ResourceKey.CreatePNGKey("relationships_state_friend_old", 0u);
				case LongTermRelationshipTypes.BestFriendsForever:
					return ResourceKey.CreatePNGKey("relationships_state_friend_bff", 0u);
				case LongTermRelationshipTypes.RomanticInterest:
					return ResourceKey.CreatePNGKey("relationships_state_date", 0u);
				case LongTermRelationshipTypes.ExSpouse:
					return ResourceKey.CreatePNGKey("relationships_state_ex_spouse", 0u);
				case LongTermRelationshipTypes.Ex:
					return ResourceKey.CreatePNGKey("relationships_state_ex_romance", 0u);
				case LongTermRelationshipTypes.Enemy:
					return ResourceKey.CreatePNGKey("relationships_state_enemy", 0u);
				case LongTermRelationshipTypes.OldEnemies:
					return ResourceKey.CreatePNGKey("relationships_state_enemy_old", 0u);
				case LongTermRelationshipTypes.Partner:
					return ResourceKey.CreatePNGKey("relationships_state_partners", 0u);
				case LongTermRelationshipTypes.Fiancee:
					return ResourceKey.CreatePNGKey("relationships_state_fiancee", 0u);
				case LongTermRelationshipTypes.Spouse:
					return ResourceKey.CreatePNGKey("relationships_state_spouse", 0u);
				default:
					return ResourceKey.kInvalidResourceKey;
				}
			}
		}
		/// <summary>
		/// Only forwards to RelationshipsPanel.SocializeStarted and computes nothing itself.
		/// </summary>
		public static void RefreshPanel()
		{
			RelationshipsPanel.SocializeStarted();
		}
	}
}
