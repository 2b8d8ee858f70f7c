/*
 * Holds one creation's display data and its component list. The constructor fills placeholders: an
 * "Invalid" GUID, an invalid thumbnail, empty text, level 0 and three component slots that start
 * null.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TraitChipSchematicEntry
	{
		public string mCreationGuid;

		public ThumbnailKey mCreationImage;

		public string mCreationName;

		public string mCreationDesc;

		public ComponentEntry[] mComponents;

		public int mCreationLevel;

		private bool mHasAllComponents;

		public bool CanMakeCreation
		{
			get
			{
				return this.mHasAllComponents;
			}
		}

		public TraitChipSchematicEntry()
		{
			this.mCreationGuid = "Invalid";
			this.mCreationImage = ThumbnailKey.kInvalidThumbnailKey;
			this.mCreationName = string.Empty;
			this.mCreationDesc = string.Empty;
			this.mCreationLevel = 0;
			this.mComponents = new ComponentEntry[3];
			this.mHasAllComponents = false;
		}
	}
}
