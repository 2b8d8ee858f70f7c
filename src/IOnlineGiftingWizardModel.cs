/*
 * Model behind a step-by-step gifting wizard whose state is an OnlineGiftingWizardState;
 * AcceptAndAdvance and BackUpStep each return the state they reach. It can be launched with no
 * argument, for a friend id or for a gift. It pages through friends and holds the chosen gift and
 * message. The flow ends with SaveAndEnd or EndFlow, and two converters map between CRGAMES and
 * ProductVersion.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IOnlineGiftingWizardModel
	{
		OnlineGiftingWizardController.OnlineGiftingWizardState CurrentState
		{
			get;
		}

		OnlineGiftingWizardController.OnlineGiftingWizardState AcceptAndAdvance(long index);

		void LaunchWizard();

		void LaunchWizard(long friendID);

		void LaunchWizard(OnlineGiftingObject gifdID);

		void EndFlow();

		void RequestFriends(FunctionWithParam f);

		/// <summary>
		/// Page stepping reports its outcome as a bool, and the current page and page count are
		/// read separately.
		/// </summary>
		bool FriendPageForwardOne();

		bool FriendPageBackOne();

		uint GetCurrentFriendPage();

		uint GetNumFriendPages();

		uint GetNumberOfFriends();

		ProductVersion GetCurrentGiftProductVersion();

		void SaveAndEnd();

		string GetLocalizedString(string path);

		List<UIImage> GetImageNameForSteps();

		bool IsBackUpEnabled();

		OnlineGiftingWizardController.OnlineGiftingWizardState BackUpStep();

		string GetVerifyString();

		string GetBreadcrumbText(uint step);

		void ShowConnectionError();

		void GiftSelected(OnlineGiftingObject gift);

		void ClearGift();

		void SetUserMessage(string message);

		/// <summary>
		/// Giftable items are keyed by string for the given friend.
		/// </summary>
		Dictionary<string, OnlineGiftingObject> GatherGiftableItems(long friendID);

		int GetGiftPerTimeframeLimit();

		int GetGiftTimeLimit();

		bool CanHouseholdAfford(int cost);

		ProductVersion CRGAMEStoProductVersion(CRGAMES version);

		CRGAMES ProductVersionToCRGames(ProductVersion version);
	}
}
