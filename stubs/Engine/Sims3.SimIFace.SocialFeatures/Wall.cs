// Stand-in for the host: online walls, posts and comments. Offline: every wall is empty and nothing is sent; signed in, the
// wall's posts (their count, the K-th post's id, a post's type, text, author and author's id) are what the online service holds
// (OnlineFeatures.Ask), and the comments sent to a post are kept and come back as its comments.
using System.Collections.Generic;

namespace Sims3.SimIFace.SocialFeatures
{
	public static class Wall
	{
		// The comments sent to each post, in the order sent.
		public static readonly Dictionary<long, List<string>> SentComments = new Dictionary<long, List<string>>();

		public static uint GetNumberOfWallPosts(long nucleusId)
		{
			return OnlineFeatures.Ask("Wall.GetNumberOfWallPosts", 0u);
		}

		public static uint GetNumberOfGiftPosts(long nucleusId)
		{
			return 0;
		}

		public static long GetWallPostXroadsID(long nucleusId, long index)
		{
			return OnlineFeatures.Ask("Wall.GetWallPostXroadsID." + (index + 1), 0L);
		}

		public static uint GetWallPostType(long nucleusId, long postId)
		{
			return (uint)OnlineFeatures.Ask("Wall.GetWallPostType." + postId, CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_PLAIN);
		}

		public static string GetWallPostText(long nucleusId, long postId)
		{
			return OnlineFeatures.Ask("Wall.GetWallPostText." + postId, string.Empty);
		}

		public static string GetWallPostAuthor(long nucleusId, long postId)
		{
			return OnlineFeatures.Ask("Wall.GetWallPostAuthor." + postId, string.Empty);
		}

		public static ResourceKey GetWallPostAuthorImage(long nucleusId, long postId)
		{
			return default(ResourceKey);
		}

		public static ResourceKey GetWallPostImage(long nucleusId, long postId)
		{
			return default(ResourceKey);
		}

		public static long GetWallPostNucleusID(long nucleusId, long postId)
		{
			return OnlineFeatures.Ask("Wall.GetWallPostNucleusID." + postId, 0L);
		}

		public static uint GetWallPostTime(long nucleusId, long postId)
		{
			return 0;
		}

		public static bool GetWallPostUserLiked(long nucleusId, long postId)
		{
			return false;
		}

		public static bool GetWallPostIsPostToMyWall(long nucleusId, long postId)
		{
			return false;
		}

		public static uint GetNumberOfLikes(long nucleusId, long postId)
		{
			return 0;
		}

		public static uint GetNumberOfComments(long nucleusId, long postId)
		{
			List<string> comments;
			return SentComments.TryGetValue(postId, out comments) ? (uint)comments.Count : 0;
		}

		// A kept comment's id is its place among the post's comments, from 1.
		public static long GetCommentXroadsID(long nucleusId, long postId, uint index)
		{
			return index + 1;
		}

		public static string GetCommentText(long nucleusId, long postId, long commentId)
		{
			List<string> comments;
			return SentComments.TryGetValue(postId, out comments) && commentId >= 1 && commentId <= comments.Count ? comments[(int)commentId - 1] : string.Empty;
		}

		public static string GetCommentAuthor(long nucleusId, long postId, long commentId)
		{
			return string.Empty;
		}

		public static ResourceKey GetCommentAuthorImage(long nucleusId, long postId, long commentId)
		{
			return default(ResourceKey);
		}

		public static long GetCommentNucleusID(long nucleusId, long postId, long commentId)
		{
			return 0;
		}

		public static uint GetWallCommentTime(long nucleusId, long postId, long commentId)
		{
			return 0;
		}

		public static bool GetCommentUserLiked(long nucleusId, long postId, long commentId)
		{
			return false;
		}

		public static uint GetNumberOfCommentLikes(long nucleusId, long postId, long commentId)
		{
			return 0;
		}

		public static bool GetGiftPostIsSystemGift(long nucleusId, long postId)
		{
			return false;
		}

		public static bool GetGiftPostDefaultText(long nucleusId, long postId)
		{
			return false;
		}

		public static int GetGiftPostGiftType(long nucleusId, long postId)
		{
			return 0;
		}

		public static uint GetGiftPostGiftParam(long nucleusId, long postId)
		{
			return 0;
		}

		public static string GetGiftPostGiftHALId(long nucleusId, long postId)
		{
			return string.Empty;
		}

		public static CRGAMES GetGiftPostGiftRequiredEP(long nucleusId, long postId)
		{
			return CRGAMES.NONE;
		}

		public static int GetNumOfflineTNSMessages()
		{
			return 0;
		}

		public static void ClearOfflineTNSMessages()
		{
		}

		/// <summary>
		/// A sent post is not kept, unlike a sent comment: the post count and ids still come only
		/// from OnlineFeatures.Ask, so the new post never shows on the wall, unlike the host, which
		/// posts it there.
		/// </summary>
		public static void SendPost(long nucleusId, string text)
		{
		}

		public static void SendComment(long nucleusId, long postId, string text)
		{
			if (OnlineFeatures.SignedIn)
			{
				if (!SentComments.ContainsKey(postId))
				{
					SentComments[postId] = new List<string>();
				}
				SentComments[postId].Add(text);
			}
		}

		public static void LikePost(long nucleusId, long postId)
		{
		}

		public static void LikeComment(long nucleusId, long postId, long commentId)
		{
		}

		public static void DeletePost(long nucleusId, long postId)
		{
		}

		/// <summary>
		/// Deleting leaves SentComments as it is, so the comment still counts in
		/// GetNumberOfComments and GetCommentText still returns its text.
		/// </summary>
		public static void DeleteComment(long nucleusId, long postId, long commentId)
		{
		}
	}
}
