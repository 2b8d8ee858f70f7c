/*
 * Model contract for a smartphone blog app, extending ISmartPhoneBaseModel; nearly every query and
 * action is keyed by the ObjectGuid of a sim. Callers can check SimHasABlog before reading title,
 * theme, followers, rating or posts. The contract also covers creating or re-theming a blog,
 * captioning blog photos and handling buy-out offers.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IBlogAppModel : ISmartPhoneBaseModel
	{
		bool SimHasABlog(ObjectGuid simGuid);

		string GetBlogTitle(ObjectGuid simGuid);

		string GetBlogThemeText(ObjectGuid simGuid);

		string GetBlogFollowersText(ObjectGuid simGuid);

		ResourceKey GetCurrentBlogBackgroundImage(ObjectGuid simGuid);

		/// <summary>
		/// Takes a blog type as a uint, the same type that SetBlogTheme, ChangeBlogTheme and
		/// GetCurrentBlogType use for the blog type.
		/// </summary>
		ResourceKey GetComboBoxBlogBackgroundImage(ObjectGuid simGuid, uint type);

		float GetBlogStarRating(ObjectGuid simGuid);

		string GetBlogFollowerTooltip(ObjectGuid simGuid);

		string GetChangeThemeTooltip(ObjectGuid simGuid);

		string[] GetRecentPostTitles(ObjectGuid simGuid);

		string GetRandomizedBlogTitles(ObjectGuid mSimGuid);

		int[] GetRecentPostFollowers(ObjectGuid simGuid);

		string GetCurrentBlogAboutTopic(ObjectGuid simGuid);

		/// <summary>
		/// Both controls are ref parameters, so the implementation can replace the caller's control
		/// references as well as read them.
		/// </summary>
		void CreateNewBlog(ObjectGuid simGuid, ref TextEdit textName, ref ComboBox comboTypes);

		void CreateThisBlog(ObjectGuid simGuid, ref ComboBox comboTypes);

		void InitBlogApp(ObjectGuid simGuid);

		void PopulateComboBox(ObjectGuid simGuid, ref ComboBox comboTypes);

		void SetBlogTheme(ObjectGuid simGuid, uint type);

		void ChangeBlogTheme(ObjectGuid simGuid, uint type);

		uint GetCurrentBlogType(ObjectGuid simGuid);

		bool IsBlogAppTypeValid(ObjectGuid simGuid);

		void CreateCustomBlogTitle(ObjectGuid simGuid, string newTitle);

		void CreateCustomBlogPost(ObjectGuid simGuid, string newTitle);

		/// <summary>
		/// Unlike the rest of the interface it takes no sim argument, so its answer cannot depend
		/// on a passed sim.
		/// </summary>
		int GetFollowersThatWillBeLost();

		bool SimHasGottaBlogAboutBuff(ObjectGuid simGuid);

		bool SimCanChangeBlogType(ObjectGuid simGuid);

		List<BlogPhotoInfo> GetPhotosForBlog(ObjectGuid simGuid);

		void SetCaptionForPhoto(ObjectGuid simGuid, int photoIndex, string caption);

		bool CanSimTakeSmartPhonePhoto(ObjectGuid simGuid);

		void TakeSmartPhonePhoto(ObjectGuid simGuid);

		string GetTickerText(ObjectGuid simGuid);

		bool IsBuyOutAvailable(ObjectGuid simGuid);

		void AcceptBuyOut(ObjectGuid simGuid);
	}
}
