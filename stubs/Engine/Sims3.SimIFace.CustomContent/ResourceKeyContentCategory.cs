// Stand-in for the host: where a resource comes from (base game, mod, store, user made), plus its product.
using System;

namespace Sims3.SimIFace.CustomContent
{
	// The low three bits are the custom-content flags; UIUtils puts the product id above them
	// (product id << 3). Zero is installed base content. CustomContentIcon shows the user-content
	// badge as child kControlKey | 4, so user content is 4.
	[Flags]
	public enum ResourceKeyContentCategory
	{
		kInvalid = 0,
		kInstalled = kInvalid,
		Invalid = kInvalid,
		None = kInvalid,
		BaseGame = kInvalid,
		Default = kInvalid,
		DefaultContent = kInvalid,
		kModded = 0x1,
		CustomContent = kModded,
		CASPart = kModded,
		kVerifiedStore = 0x2,
		CustomCatalogContent = kVerifiedStore,
		Featured = kVerifiedStore,
		kUserContent = 0x4,
		kLocalUserCreated = kUserContent,
		Localuser = kUserContent,
		PlayerCreated = kUserContent,
		Custom = kUserContent,
		CustomHat = kUserContent,
		CASPreset = kUserContent,
		RecentlyUsedContent = kUserContent,
		// UIUtils.ExtractEPContentType gives product id + 7; expansion pack 5 is product id 5.
		ExpansionPack5Content = 12
	}
}
