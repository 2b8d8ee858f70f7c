/*
 * Lists outcome codes from None at 0 to TooMany at 14, mixing failures with success results such
 * as SaveSuccess and ExportSuccess.
 */
namespace Sims3.UI.CAS
{
	public enum CASErrorCode
	{
		None,
		NotYetSupported,
        AlreadyEditing,
        SimNeedsName,
        TooManySims,
        AllSimsNeedName,
        AllSimsNeedFavorites,
        SaveToBinSuccess,
        ExportSuccess,
        ExportFailed,
        InvalidSimIndex,
        SaveSuccess,
        SaveFailed,
        TooManyPets,
        TooMany
	}
}
