/*
 * Plain data holders for an alchemy UI: each recipe entry describes one creation (name,
 * description, image, level, flags) and has three ingredient slots, and each ingredient entry
 * holds an image, a tooltip and an availability flag.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Group miscellaneous classes into one file

	public class AlchemyIngredientEntry
	{
		public AlchemyIngredientEntry()
		{
			// A default ingredient has an invalid thumbnail and an empty tooltip, and it still
			// counts as available.
			this.ingredientImage = ThumbnailKey.kInvalidThumbnailKey;
			this.ingredientTooltip = string.Empty;
			this.isAvailable = true;
		}

		public AlchemyIngredientEntry(ThumbnailKey image, string tooltip, bool available)
		{
			this.ingredientImage = image;
			this.ingredientTooltip = tooltip;
			this.isAvailable = available;
		}

		public ThumbnailKey ImageKey
		{
			get
			{
				return this.ingredientImage;
			}
		}

		public string Tooltip
		{
			get
			{
				return this.ingredientTooltip;
			}
		}

		public bool Available
		{
			get
			{
				return this.isAvailable;
			}
		}

		private ThumbnailKey ingredientImage;

		private string ingredientTooltip;

		private bool isAvailable;
	}

	public class AlchemyRecipeEntry
	{
		public AlchemyRecipeEntry()
		{
			// "Invalid" is the value a recipe holds until a real guid is assigned.
			this.creationGuid = "Invalid";
			this.creationImage = ThumbnailKey.kInvalidThumbnailKey;
			this.creationName = string.Empty;
			this.creationDesc = string.Empty;
			this.creationIsHarmful = false;
			this.creationLevel = 0;
			// The three slots start out null, and any slot left unset stays null.
			this.ingredients = new AlchemyIngredientEntry[3];
			this.hasAllIngredients = false;
			this.fromAlchemyStationResearch = true;
		}

		/// <summary>
		/// This reads the private flag. The constructor sets it to false, and nothing in this class
		/// sets it to true.
		/// </summary>
		public bool CanMakeCreation
		{
			get
			{
				return this.hasAllIngredients;
			}
		}

		public string creationGuid;

		public ThumbnailKey creationImage;

		public string creationName;

		public string creationDesc;

		public AlchemyIngredientEntry[] ingredients;

		public int creationLevel;

		public bool creationIsHarmful;

		public bool creationEffectPermanent;

		public bool fromAlchemyStationResearch;

		private bool hasAllIngredients;
	}
}
