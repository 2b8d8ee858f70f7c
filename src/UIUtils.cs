/*
 * Gathers static helpers for HUD screens: money and lot-size text, choosing and loading images for
 * thumbnail keys, wish icons, and starting and stopping the video recorder with error and result
 * notifications. It also has content-category helpers that pack a product ID into the bits above
 * the low three and OR in flags for modded, store or user content. These rest on GetEPContentType,
 * with the preset-aware variants falling back to the key-only GetCustomContentType. It also has
 * model-key building from names that carry material and state suffixes, alphabetical sorting with
 * duplicate names kept, and a check of game state before a modal dialog opens. The only shared
 * state is the flag recording whether the recorder's status event is subscribed.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Gameflow = Sims3.SimIFace.Gameflow;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.VideoRecording;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public class UIUtils
	{
		public enum ImageType
		{
			None,
			Icon,
			Thumb,
			CAS
		}
		private const string kMaterialDelimiter = ":";
		private const string kGeometryStateDelimiter = "#";
		private const string kProductVersionDelimiter = ";";
		public static readonly char[] kDelimiterArray = new char[]
		{
			'#',
			':'
		};
		public delegate string GetSortName<T>(T data);
		/// <summary>
		/// True while OnVideoRecorderStatusChanged is subscribed; lets StartVideoRecorder subscribe
		/// once however often it is called, and lets the error handler and StopVideoRecorder
		/// unsubscribe only when needed.
		/// </summary>
		private static bool sbListeningToVideoRecordingEvent = false;
		public static string FormatMoney(int simoleons)
		{
			return EAText.GetMoneyString(simoleons);
		}
		public static string FormatLotSize(int lotSizeX, int lotSizeY)
		{
			return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:LotSizeFormat", new object[]
			{
				lotSizeX,
				lotSizeY
			});
		}
		/// <summary>
		/// Checked in order: an invalid key is None; a description key of either of two type IDs is
		/// Icon; otherwise a template object or description key gives CAS when a body type is set
		/// and Thumb when not; anything else is None.
		/// </summary>
		public static UIUtils.ImageType GetImageTypeFromThumbnailKey(ThumbnailKey thumbnailKey)
		{
			if (thumbnailKey == ThumbnailKey.kInvalidThumbnailKey)
			{
				return UIUtils.ImageType.None;
			}
			if (thumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey && (thumbnailKey.mDescKey.TypeId == 796721156u || thumbnailKey.mDescKey.TypeId == 11720834u))
			{
				return UIUtils.ImageType.Icon;
			}
			if (thumbnailKey.mTemplateObjectId != ObjectGuid.InvalidObjectGuid || thumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey)
			{
				if (thumbnailKey.mBodyType != 0u)
				{
					return UIUtils.ImageType.CAS;
				}
				return UIUtils.ImageType.Thumb;
			}
			return UIUtils.ImageType.None;
		}
		public static UIImage GetUIImageFromThumbnailKey(ThumbnailKey thumbnailKey)
		{
			switch (UIUtils.GetImageTypeFromThumbnailKey(thumbnailKey))
			{
			case UIUtils.ImageType.None:
				return null;
			case UIUtils.ImageType.Icon:
				return UIManager.LoadUIImage(thumbnailKey.mDescKey);
			case UIUtils.ImageType.Thumb:
				return UIManager.GetThumbnailImage(thumbnailKey);
			case UIUtils.ImageType.CAS:
				return UIManager.GetCASThumbnailImage(thumbnailKey);
			default:
				return null;
			}
		}
		/// <summary>
		/// Same as the one-argument overload except that Thumb images are requested with the
		/// placeholder.
		/// </summary>
		public static UIImage GetUIImageFromThumbnailKey(ThumbnailKey thumbnailKey, UIImage placeholder)
		{
			switch (UIUtils.GetImageTypeFromThumbnailKey(thumbnailKey))
			{
			case UIUtils.ImageType.None:
				return null;
			case UIUtils.ImageType.Icon:
				return UIManager.LoadUIImage(thumbnailKey.mDescKey);
			case UIUtils.ImageType.Thumb:
				return UIManager.GetThumbnailImage(thumbnailKey, placeholder);
			case UIUtils.ImageType.CAS:
				return UIManager.GetCASThumbnailImage(thumbnailKey);
			default:
				return null;
			}
		}
		public static void SetWishIcons(IDreamAndPromise wish, Window primaryWin, Window secondaryWin)
		{
			// The draw mask is loaded once up front and applied only to Thumb images; Icon images
			// get no mask.
			UIImage image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("tooltip_thumb_wishes_drawmask_r2", 0u));
			if (primaryWin != null)
			{
				ImageDrawable imageDrawable = primaryWin.Drawable as ImageDrawable;
				if (imageDrawable != null)
				{
					if (wish != null)
					{
						ThumbnailKey primaryIcon = wish.PrimaryIcon;
						// A CAS-type key matches no case here, so the drawable keeps whatever
						// image and mask it had.
						switch (UIUtils.GetImageTypeFromThumbnailKey(primaryIcon))
						{
						case UIUtils.ImageType.None:
							imageDrawable.Image = null;
							imageDrawable.DrawMask = null;
							break;
						case UIUtils.ImageType.Icon:
							imageDrawable.Image = UIManager.LoadUIImage(primaryIcon.mDescKey);
							imageDrawable.DrawMask = null;
							break;
						case UIUtils.ImageType.Thumb:
							imageDrawable.Image = UIManager.GetThumbnailImage(primaryIcon);
							imageDrawable.DrawMask = image;
							break;
						}
					}
					primaryWin.Invalidate();
					// The secondary window is handled only when the primary window exists and has
					// an image drawable, since this block is nested inside those checks.
					if (secondaryWin != null && wish != null)
					{
						ThumbnailKey secondaryIcon = wish.SecondaryIcon;
						imageDrawable = (secondaryWin.Drawable as ImageDrawable);
						if (imageDrawable != null)
						{
							switch (UIUtils.GetImageTypeFromThumbnailKey(secondaryIcon))
							{
							case UIUtils.ImageType.None:
								imageDrawable.Image = null;
								imageDrawable.DrawMask = null;
								break;
							case UIUtils.ImageType.Icon:
								imageDrawable.Image = UIManager.LoadUIImage(secondaryIcon.mDescKey);
								imageDrawable.DrawMask = null;
								break;
							case UIUtils.ImageType.Thumb:
								imageDrawable.Image = UIManager.GetThumbnailImage(secondaryIcon);
								imageDrawable.DrawMask = image;
								break;
							}
							secondaryWin.Invalidate();
						}
					}
				}
			}
		}
		public static void StartVideoRecorder()
		{
			if (!UIUtils.sbListeningToVideoRecordingEvent)
			{
				VideoRecorder.StatusChanged += new VoidEventHandler(UIUtils.OnVideoRecorderStatusChanged);
				UIUtils.sbListeningToVideoRecordingEvent = true;
			}
			VideoRecorder.Start();
		}
		private static void OnVideoRecorderStatusChanged()
		{
			// On an error the handler shows a system notification and unsubscribes itself, so a
			// later StartVideoRecorder subscribes again.
			if (VideoRecorder.Status == Status.kVideoStatusError)
			{
				string data = Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/Video:VideoError", new object[0]);
				StyledNotification.Format format = new StyledNotification.Format(data, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(format);
				if (UIUtils.sbListeningToVideoRecordingEvent)
				{
					VideoRecorder.StatusChanged -= new VoidEventHandler(UIUtils.OnVideoRecorderStatusChanged);
					UIUtils.sbListeningToVideoRecordingEvent = false;
				}
			}
		}
		public static void StopVideoRecorder()
		{
			VideoRecorder.Stop();
			if (UIUtils.sbListeningToVideoRecordingEvent)
			{
				VideoRecorder.StatusChanged -= new VoidEventHandler(UIUtils.OnVideoRecorderStatusChanged);
				UIUtils.sbListeningToVideoRecordingEvent = false;
			}
			string nativePath = GameUtils.GetNativePath(VideoRecorder.LastPath);
			// The saved-video message is shown once: ShowLastVideoPath is cleared after the
			// notification, and nothing is shown when the native path is empty.
			if (VideoRecorder.ShowLastVideoPath && !string.IsNullOrEmpty(nativePath))
			{
				string messageKey = "Ui/Feedback/Video:VideoStopped";
				string data = Responder.Instance.LocalizationModel.LocalizeString(messageKey, new object[]
				{
					nativePath
				});
				StyledNotification.Format format = new StyledNotification.Format(data, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(format);
				VideoRecorder.ShowLastVideoPath = false;
			}
		}
		public static ResourceKeyContentCategory GetEPContentType(ResourceKey key)
		{
			// Places the product ID of the key's group above the low three bits; product ID 2
			// gives 2 << 3 = 16.
			return (ResourceKeyContentCategory)((int)ContentCategoryHandler.ProductID(key.GroupId) << 3);
		}
		public static ResourceKeyContentCategory GetCustomContentType(ResourceKey key)
		{
			ResourceKeyContentCategory resourceKeyContentCategory = UIUtils.GetEPContentType(key);
			uint typeId = key.TypeId;
			switch (typeId)
			{
			case 103965146u:
			case 103965168u:
			case 103965203u:
			case 979742505u:
				// For these four type IDs a user colour-info preset counts as user content, and
				// the download-content category is not consulted.
				if (ObjectDesigner.IsUserColorInfoPreset(key))
				{
					resourceKeyContentCategory |= ResourceKeyContentCategory.kUserContent;
					return resourceKeyContentCategory;
				}
				break;
			}
			resourceKeyContentCategory |= DownloadContent.GetContentCategory(key);
			return resourceKeyContentCategory;
		}
		public static ResourceKeyContentCategory GetCustomContentType(ResourceKey key, uint presetId)
		{
			// The all-ones preset ID skips the preset checks and goes straight to the key-only
			// lookup. Otherwise a known preset category wins, then a user design preset counts as
			// user content.
			if (presetId != 4294967295u)
			{
				uint designPresetIndexFromId = ObjectDesigner.GetDesignPresetIndexFromId(presetId);
				ResourceKeyContentCategory presetContentCategory = ObjectDesigner.GetPresetContentCategory(designPresetIndexFromId);
				if (presetContentCategory != ResourceKeyContentCategory.kInvalid)
				{
					return UIUtils.GetEPContentType(key) | presetContentCategory;
				}
				if (ObjectDesigner.IsUserDesignPreset(ObjectDesigner.GetDesignPresetIndexFromId(presetId)))
				{
					return UIUtils.GetEPContentType(key) | ResourceKeyContentCategory.kUserContent;
				}
			}
			return UIUtils.GetCustomContentType(key);
		}
		public static ResourceKeyContentCategory GetCustomContentTypeFromKeyAndPresetIndex(ResourceKey key, uint presetIndex)
		{
			ResourceKeyContentCategory presetContentCategoryFromKey = ObjectDesigner.GetPresetContentCategoryFromKey(key, presetIndex);
			if (presetContentCategoryFromKey != ResourceKeyContentCategory.kInvalid)
			{
				return UIUtils.GetEPContentType(key) | presetContentCategoryFromKey;
			}
			if (ObjectDesigner.IsUserDesignPreset(presetIndex))
			{
				return UIUtils.GetEPContentType(key) | ResourceKeyContentCategory.kUserContent;
			}
			return UIUtils.GetCustomContentType(key);
		}
		public static ResourceKeyContentCategory GetCustomContentTypeFromProduct(BuildBuyProduct product)
		{
			ResourceKeyContentCategory resourceKeyContentCategory = ResourceKeyContentCategory.kInvalid;
			if (product.HasUserPreset)
			{
				// Only the length of the ID list is used; each index from 0 up is passed as a
				// preset index.
				uint[] objectProductPresetIdList = UserToolUtils.GetObjectProductPresetIdList(product.ProductResourceKey);
				uint presetIndex = 0u;
				while ((ulong)presetIndex < (ulong)((long)objectProductPresetIdList.Length))
				{
					ResourceKeyContentCategory customContentTypeFromKeyAndPresetIndex = UIUtils.GetCustomContentTypeFromKeyAndPresetIndex(product.ProductResourceKey, presetIndex);
					// Keeps only the modded, verified-store and user-content flags, and across
					// presets retains the numerically smallest non-kInvalid result.
					customContentTypeFromKeyAndPresetIndex &= (ResourceKeyContentCategory.kModded | ResourceKeyContentCategory.kVerifiedStore | ResourceKeyContentCategory.kUserContent);
					if (customContentTypeFromKeyAndPresetIndex != ResourceKeyContentCategory.kInvalid)
					{
						if (resourceKeyContentCategory == ResourceKeyContentCategory.kInvalid)
						{
							resourceKeyContentCategory = customContentTypeFromKeyAndPresetIndex;
						}
						else if ((uint)customContentTypeFromKeyAndPresetIndex < (uint)resourceKeyContentCategory)
						{
							resourceKeyContentCategory = customContentTypeFromKeyAndPresetIndex;
						}
					}
					presetIndex += 1u;
				}
			}
			return UIUtils.GetEPContentType(product.ProductResourceKey) | resourceKeyContentCategory;
		}
		public static ResourceKeyContentCategory GetCASCustomContentType(ResourceKey key, uint presetId)
		{
			if (presetId != 4294967295u)
			{
				uint designPresetIndexFromKeyAndId = ObjectDesigner.GetDesignPresetIndexFromKeyAndId(key, presetId);
				ResourceKeyContentCategory presetContentCategoryFromKey = ObjectDesigner.GetPresetContentCategoryFromKey(key, designPresetIndexFromKeyAndId);
				if (presetContentCategoryFromKey != ResourceKeyContentCategory.kInvalid)
				{
					return UIUtils.GetEPContentType(key) | presetContentCategoryFromKey;
				}
				if (CASUtils.PartDataIsUserPreset(key, presetId))
				{
					return UIUtils.GetEPContentType(key) | ResourceKeyContentCategory.kUserContent;
				}
			}
			return UIUtils.GetCustomContentType(key);
		}
		public static ResourceKeyContentCategory ExtractCustomContentType(ResourceKeyContentCategory inType)
		{
			return inType & (ResourceKeyContentCategory.kModded | ResourceKeyContentCategory.kUserContent);
		}
		public static ResourceKeyContentCategory ExtractEPContentType(ResourceKeyContentCategory inType)
		{
			// Clears the low three bits, shifts the product ID back down and adds 7. A category of
			// 16 gives (16 & -8) >> 3 = 2, plus 7 = 9.
			return (ResourceKeyContentCategory)((((int)inType & -8) >> 3) + 7);
		}
		public static ProductVersion ExtractProductVersion(ResourceKeyContentCategory contentType)
		{
			// Undoes the +7 from ExtractEPContentType and turns the product ID into a single flag
			// bit: 9 - 7 = 2, so 1 << 2 = 4.
			int versionBit = (int)UIUtils.ExtractEPContentType(contentType) - 7;
			return (ProductVersion)(1 << versionBit);
		}
		public static ProductVersion GetProductVersion(BuildBuyPreset preset)
		{
			ResourceKeyContentCategory resourceKeyContentCategory = preset.ContentCategory;
			resourceKeyContentCategory |= UIUtils.GetEPContentType(preset.Product.ProductResourceKey);
			return UIUtils.ExtractProductVersion(resourceKeyContentCategory);
		}
		public static bool IsInstalledContent(ResourceKeyContentCategory contentType)
		{
			// Content counts as installed when neither the modded nor the user-content flag is
			// set.
			return UIUtils.ExtractCustomContentType(contentType) == ResourceKeyContentCategory.kInvalid;
		}
		public static bool IsContentTypeDisabled(ResourceKeyContentCategory contentType)
		{
			contentType = UIUtils.ExtractCustomContentType(contentType);
			// After masking, no flags and user content alone are never disabled. Any other
			// combination is disabled only if it is not above kUserContent and custom content is
			// turned off.
			switch (contentType)
			{
			case ResourceKeyContentCategory.kInvalid:
			case ResourceKeyContentCategory.kUserContent:
				return false;
			default:
				return (contentType <= ResourceKeyContentCategory.kUserContent) && !DownloadContent.IsCustomContentEnabled();
			}
		}
		public static bool IsCustomFiltered(ResourceKeyContentCategory contentType)
		{
			contentType = UIUtils.ExtractCustomContentType(contentType);
			return contentType == ResourceKeyContentCategory.kModded || contentType == ResourceKeyContentCategory.kUserContent;
		}
		public static ResourceKey GetModelResourceKey(string inModelName)
		{
			return UIUtils.GetModelResourceKey(inModelName, ProductVersion.BaseGame);
		}
		public static ResourceKey GetModelResourceKey(string inModelName, ProductVersion version)
		{
			uint materialHash;
			return UIUtils.GetModelResourceKeyAndMaterialHash(inModelName, version, out materialHash);
		}
		public static ResourceKey GetModelResourceKeyAndMaterialHash(string inModelName, ProductVersion version, out uint matHash)
		{
			matHash = 0u;
			string modelName;
			// Names take the form model, model#state, model:material or model#state:material.
			// Splitting on both delimiters turns "chair#open:wood" into chair, open and wood, so
			// the material is the third part; with only ":" it is the second. A state alone
			// contributes nothing to the key.
			if (inModelName.Contains("#") && inModelName.Contains(":"))
			{
				string[] parts = inModelName.Split(UIUtils.kDelimiterArray);
				modelName = parts[0];
				matHash = ResourceUtils.HashString32(parts[2]);
			}
			else if (inModelName.Contains(":"))
			{
				string[] parts = inModelName.Split(UIUtils.kDelimiterArray);
				modelName = parts[0];
				matHash = ResourceUtils.HashString32(parts[1]);
			}
			else if (inModelName.Contains("#"))
			{
				string[] parts = inModelName.Split(UIUtils.kDelimiterArray);
				modelName = parts[0];
			}
			else
			{
				modelName = inModelName;
			}
			uint groupId = ResourceUtils.ProductVersionToGroupId(version);
			// The group is 1 ORed with the version's group ID, and the same group bits are ORed
			// into the instance hash on the next line as well.
			ResourceKey resourceKey = new ResourceKey((ulong)ResourceUtils.XorFoldHashString32(modelName), 23466547u, 1u | groupId);
			resourceKey.InstanceId = resourceKey.InstanceId | groupId;
			return resourceKey;
		}
		public static void SortListAlphabetically<T>(ref List<T> list, UIUtils.GetSortName<T> f)
		{
			SortedList<string, T> sortedList = new SortedList<string, T>(EAText.Comparer);
			foreach (T current in list)
			{
				string name = f(current);
				string uniqueName = name;
				// Duplicate names get a numeric suffix from 2 so none is lost in the sorted list:
				// three items named "Lamp" become "Lamp", "Lamp 2" and "Lamp 3".
				for (int i = 2; sortedList.ContainsKey(uniqueName); i++)
				{
					uniqueName = name + ' ' + i;
				}
				sortedList.Add(uniqueName, current);
			}
			// Replaces the caller's reference with a new list; the list passed in is not
			// reordered.
			list = new List<T>(sortedList.Values);
		}
		public static void TooltipEllipsisTextIfNecessary(Text text)
		{
			Rect area = text.Area;
			// Auto-sizing measures the full caption. If that is wider than the saved area the text
			// is clipped, so it becomes the tooltip. The saved area is then put back so the layout
			// is unchanged.
			text.AutoSize(false);
			if (text.Area.Width > area.Width)
			{
				text.TooltipText = text.Caption;
			}
			else
			{
				text.TooltipText = string.Empty;
			}
			text.Area = area;
		}
		public static void TooltipEllipsisTextIfNecessary(Button button)
		{
			Rect area = button.Area;
			button.AutoSize();
			if (button.Area.Width > area.Width)
			{
				// Unlike the Text overload this never clears the tooltip; when clipped, the
				// caption is put on its own line ahead of the existing tooltip.
				button.TooltipText = button.Caption + '\n' + button.TooltipText;
			}
			button.Area = area;
		}
		public static bool IsOkayToStartModalDialog()
		{
			return UIUtils.IsOkayToStartModalDialog(false, false);
		}
		public static bool IsOkayToStartModalDialog(bool ignorePause)
		{
			return UIUtils.IsOkayToStartModalDialog(ignorePause, false);
		}
		public static bool IsOkayToStartModalDialog(bool ignorePause, bool ignoreTravel)
		{
			IResponder instance = Responder.Instance;
			// A modal dialog may open only when no save, game-state change, screen grab, video
			// grab or quit is under way. Build, buy and CAS modes must be off. The game must be
			// unpaused unless ignorePause is set, and no travel may be running unless ignoreTravel
			// is set.
			return !instance.OptionsModel.SaveGameInProgress && !instance.InBuildMode && !instance.InBuyMode && !instance.InCasMode && (ignorePause || instance.ClockSpeedModel.CurrentGameSpeed != Gameflow.GameSpeed.Pause) && !instance.IsGameStatePending && !ScreenGrabController.InProgress && (ignoreTravel || !instance.IsTravelInProgress) && !instance.IsVideoGrabInProgress && !instance.IsQuitting;
		}
	}
}
