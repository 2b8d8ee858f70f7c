/*
 * Drives the passport host and send wizards as a sequence of steps. CurrentState reports the step,
 * AcceptAndAdvance and BackUpStep each return the resulting state, and IsBackUpEnabled lets
 * callers check first. The Launch overloads start a flow with an optional challenge, friend, Sim
 * or post. EndFlow and SaveAndEnd close the flow.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;



namespace Sims3.UI
{
    public interface IPassportWizardModel
    {
        PassportWizardController.PassportWizardState CurrentState { get; }
        /// <summary>
        /// The long index picks the accepted choice, and the return value is the state after
        /// advancing.
        /// </summary>
        PassportWizardController.PassportWizardState AcceptAndAdvance(long index);
        void LaunchHostWizard();
        void LaunchHostWizard(uint challengeId);
        void LaunchHostWizard(uint challengeId, long friendId);
        void LaunchSendWizard();
        void LaunchSendWizard(ObjectGuid simGuid);
        void LaunchSendWizard(uint challengeID);
        void LaunchSendWizard(uint challengeId, long friendId, long postID);
        void EndFlow();
        List<SimInfo> GetEligibleSims();
        List<SimInfo> GetSimsEligibleForChallenge(uint challengeID);
        List<uint> GetChallenges();
        /// <summary>
        /// Friends arrive through the callback. The paging calls that follow return bool or uint
        /// page counts.
        /// </summary>
        void RequestFriends(FunctionWithParam f);
        bool FriendPageForwardOne();
        bool FriendPageBackOne();
        uint GetCurrentFriendPage();
        uint GetNumFriendPages();
        uint GetNumberOfFriends();
        string GetChallengeWizardTooltip(uint challengeID);
        void SaveAndEnd();
        string GetLocalizedString(string path);
        List<UIImage> GetImageNameForSteps();
        bool IsBackUpEnabled();
        PassportWizardController.PassportWizardState BackUpStep();
        string GetVerifyString();
        string GetBreadcrumbText(uint step);
        void ShowConnectionError();
        string GetCrumbStringForChallenge(uint challengeId);
    }
}
