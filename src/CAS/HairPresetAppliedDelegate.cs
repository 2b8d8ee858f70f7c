/*
 * Delegate that passes a body type and its hair ColorInfo when a hair preset is applied.
 */
using Sims3.Metadata;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public delegate void HairPresetAppliedDelegate(BodyTypes bodyType,  ColorInfo hairColors);
}
