/*
 * Declares the queries and actions behind the passport screens. These include lists of eligible,
 * traveling or away Sims as SimInfo, challenge lookups by venue (uint) or career (ulong), stamp
 * and page progress counts, and yes/no and verification checks keyed by a long post id.
 * Asynchronous requests such as RequestPassportHWA and RequestBlockUnblock return nothing and take
 * a FunctionWithParam callback instead. Update notification is set with RegisterUpdateCallback,
 * and UnregisterCallback takes no argument, so it cannot name which callback it removes.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;



namespace Sims3.UI
{
    public interface IPassportModel
    {
        List<SimInfo> GetAllPassportEligibleSims();
        bool HouseholdHasTravelingSims();
        bool CanHouseholdSendASim();
        bool IsEnsorcelledSimInHousehold();
        bool DoesSimHaveBigDealBuff();
        List<SimInfo> GetSimsWithCareer(ulong career);
        List<SimInfo> GetAwaySims();
        /// <summary>
        /// Both results come back only through out parameters: an image key and a display name.
        /// </summary>
        void GetHostInviteChallenge(out ResourceKey venueImage, out string venueName);
        void GetHostInviteFriend(out ResourceKey friendImage, out string friendName);
        string SimToolTip(ObjectGuid objId);
        string GetSimName(ObjectGuid objId);
        /// <summary>
        /// The index is a plain int into the recent challenge items.
        /// </summary>
        IChallegeProgressItem GetRecentChallengeItem(int index);
        List<uint> GetChallengeIdListForVenue(uint venue);
        List<uint> GetChallengeIdListForCareer(ulong career);
        string ChallengeTooltip(uint challengeId);
        bool AcceptHostSimYesNoPopup(long postID);
        bool AcceptSendSimYesNoPopup(long postID, long senderNucleusID);
        bool VerifyUserHasOpenSendSlot();
        bool VerifyNotSameSave(long postID);
        bool VerifyUserHasLotType(long postID);
        bool VerifyUserIsInOwnWorld();
        void RequestPassportHWA(FunctionWithParam callback);
        bool WorldIsCurrentlyHostingASimViaPassport();
        void SendSimHomeImmediately();
        bool IsShowComplete();
        ResourceKey GetHWABackgroundImage(long postId, CROSSROADSWALLPOSTTYPE postType);
        ResourceKey GetChallengeImage(uint challengeId);
        int GetNumCompleteStamps();
        int GetNumTotalStamps();
        void RegisterUpdateCallback(Function callback);
        void UnregisterCallback();
        bool GetIsHostingSim();
        string GetPageRewardImage(string page);
        /// <summary>
        /// Progress for a page is returned through two out ints instead of a return value.
        /// </summary>
        void GetPageProgression(string page, out int numComplete, out int totalStamps);
        void RequestBlockUnblock(long nucleusID, bool isBlock, FunctionWithParam callback);
        bool IsChallengeOutbound(uint challengeId);
        /// <summary>
        /// The bool says whether saving is disabled, and the out string carries accompanying text.
        /// </summary>
        bool IsSaveDisabled(out string returnedString);
        bool IsSimRecallableFromPassport(SimInfo info);
    }
}
