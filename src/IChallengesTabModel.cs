/*
 * Model contract for a challenges tab. It lists new and recently completed challenges by Guid and
 * returns a challenge's completion details through out parameters. It reports totals and completed
 * counts per medal tier, per category and per cross category. Per-id lookups give the categories,
 * name, description, points, medal type and complete or incomplete icons.
 */
using Sims3.SimIFace;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IChallengesTabModel
	{
        List<Guid> GetNewChallenges();

        Guid[] GetRecentlyCompletedChallenges();

        /// <summary>
        /// All seven details come back through out parameters, so the method returns nothing and
        /// assigns each of them whenever it returns normally.
        /// </summary>
        void GetCompletionData(long nucleusID, Guid id, out DateTime completionDate, out uint completionType, out string completersName, out uint XRPointValue, out uint medalType, out string description, out string name);

        void GetCategoryCompleteTotal(string currentCategory, out int categoryCompleted, out int categoryTotal);

        List<string> GetCategoryList();

        int GetNumChallenges();

        int GetNumDownloaded();

        uint GetNumCompleted();

        uint GetNumPlatinumTotal();

        uint GetNumPlatinumCompleted();

        uint GetNumGoldTotal();

        uint GetNumGoldCompleted();

        uint GetNumSilverTotal();

        uint GetNumSilverCompleted();

        uint GetNumBronzeTotal();

        uint GetNumBronzeCompleted();

        string GetCategoriesForID(Guid badgeID);

        string GetBadgeNameForID(Guid badgeID);

        string GetBadgeDescriptionForID(Guid badgeID);

        uint GetXRPointsForID(Guid badgeID);

        int GetMedalTypeForID(Guid badgeID);

        ResourceKey GetCompleteIcon(Guid id);

		ResourceKey GetIncompleteIcon(Guid id);

		List<Guid> GetIDCrossList(string main, string subset);

		List<string> GetCrossCategoryList(string main);

		void GetCrossCategoryNumbers(string main, string subset, out int categoryCompleted, out int categoryTotal);

		uint GetTotalCrossroadsPointsEarned();

        void SignOut();

        void ValidateCurrentData();
	}
}
