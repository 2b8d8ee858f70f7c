/*
 * Pairs a CAS part with a preset id and a preset string. Equals and GetHashCode both use only the
 * part's key and the preset id, so two presets with different strings can still compare equal. The
 * string alone decides Valid. Equals reads Key from both parts, so each preset needs a non-null
 * mPart.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public class CASPartPreset
	{
		// Fields
		public Sims3.SimIFace.CAS.CASPart mPart;
		public string mPresetString;
		public uint mPresetId;
		public const uint kBadPresetId = 0xffffffffu;
		
		// Methods
		public CASPartPreset()
		{
		}
		
		public CASPartPreset(Sims3.SimIFace.CAS.CASPart part, uint id, string presetStr)
		{
			this.mPart = part;
			this.mPresetId = id;
			this.mPresetString = presetStr;
		}
		
		public CASPartPreset(Sims3.SimIFace.CAS.CASPart part, string presetStr)
		{
			this.mPart = part;
			// Presets built without an id get kBadPresetId, so two id-less presets of the same
			// part compare equal.
			this.mPresetId = 0xffffffffu;
			this.mPresetString = presetStr;
		}
		
		public override bool Equals(object obj)
		{
			Sims3.UI.CAS.CASPartPreset preset = (obj as Sims3.UI.CAS.CASPartPreset);
			if (((preset != null) && (this.mPart.Key == preset.mPart.Key)) && (this.mPresetId == preset.mPresetId))
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Hashes the part key and preset id, matching the fields used by Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.mPart.Key.GetHashCode() ^ this.mPresetId.GetHashCode();
		}
		
		// Properties
		public bool Valid
		{
			get
			{
				return !string.IsNullOrEmpty(this.mPresetString);
			}
		}
	}
}
