/*
 * Wraps a native window handle and adds helpers for its drawable, top-window registration,
 * scrollbars and images. The SetImage overloads turn a name into a PNG resource key, load it
 * through UIManager and hand it to the window's drawable: an ImageDrawable takes it as Image, a
 * StdDrawable as its normal-state image. SetImageThumbnail does the same from a thumbnail key and
 * reports whether an image was applied.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI
{
	public class Window : WindowBase
	{
		internal new const uint ClassId = 1321318616U;

		protected internal Window(uint winHandle) : base(winHandle)
		{
		}

		internal new static Window Create(uint winHandle)
		{
			return new Window(winHandle);
		}

		public DrawableBase Drawable
		{
			get
			{
				// Reads the drawable property on every access instead of caching it.
				return UIManager.GetDrawableProperty(base.WinHandle, 4005670919U, 0U);
			}
		}

		public void AddToTopWindow(UICategory category)
		{
			UIManager.AddToTopWindow(this, category);
		}

		public void RemoveFromTopWindow(UICategory category)
		{
			UIManager.RemoveFromTopWindow(this, category);
		}

		public void SetupScrollbars(Window.ScrollbarSettings hScrollbarSetting, Window.ScrollbarSettings vScrollbarSetting)
		{
			UIManager.SetupScrollbars(this, (uint)hScrollbarSetting, (uint)vScrollbarSetting);
		}

		public Scrollbar GetScrollbar(Scrollbar.ScrollbarOrientation orientation)
		{
			// The ids match ScrollProcOrientation: Horizontal is 2398241412, anything else is
			// Vertical at 2398241411; only direct children are searched.
			uint windowID = (uint)((orientation == Scrollbar.ScrollbarOrientation.Horizontal) ? 2398241412U : 2398241411U);
			return UIManager.GetChildByID(this, windowID, false) as Scrollbar;
		}

		public void SetImage(string imageName)
		{
			// Defaults to base-game resources.
			this.SetImage(imageName, ProductVersion.BaseGame);
		}

		public void SetImage(string imageName, ProductVersion version)
		{
			ResourceKey imageKey = ResourceKey.kInvalidResourceKey;
			// A null name leaves the invalid key, which clears the image below.
			if (imageName != null)
			{
				imageKey = ResourceKey.CreatePNGKey(imageName, ResourceUtils.ProductVersionToGroupId(version));
			}
			this.SetImage(imageKey);
		}

		public void SetImage(ResourceKey ImageKey)
		{
			UIImage uiimage = null;
			// An invalid key leaves uiimage null, so the drawable's image is cleared.
			if (ImageKey != ResourceKey.kInvalidResourceKey)
			{
				uiimage = UIManager.LoadUIImage(ImageKey);
			}
			ImageDrawable imageDrawable = this.Drawable as ImageDrawable;
			if (imageDrawable != null)
			{
				imageDrawable.Image = uiimage;
				this.Invalidate();
				return;
			}
			StdDrawable stdDrawable = this.Drawable as StdDrawable;
			if (stdDrawable != null)
			{
				stdDrawable[DrawableBase.ControlStates.kNormal] = uiimage;
				this.Invalidate();
				return;
			}
			// No drawable took the image, so it is disposed here rather than left loaded.
			if (uiimage != null)
			{
				uiimage.Dispose();
			}
		}

		public bool SetImageThumbnail(ResourceKey ImageKey, ThumbnailSize size)
		{
			bool result = false;
			UIImage uiimage = null;
			if (ImageKey != ResourceKey.kInvalidResourceKey)
			{
				// Rebuilds a key from the instance id with a fixed type id and group 0 before
				// making the thumbnail key.
				ResourceKey key = new ResourceKey(ImageKey.InstanceId, 3692018064U, 0U);
				ThumbnailKey thumbnailKey = new ThumbnailKey(key, size);
				uiimage = UIUtils.GetUIImageFromThumbnailKey(thumbnailKey);
			}
			ImageDrawable imageDrawable = this.Drawable as ImageDrawable;
			if (imageDrawable != null)
			{
				imageDrawable.Image = uiimage;
				this.Invalidate();
				// True only when an image was applied; invalid keys, missing thumbnails and
				// unsupported drawables all give false.
				result = (uiimage != null);
			}
			else
			{
				StdDrawable stdDrawable = this.Drawable as StdDrawable;
				if (stdDrawable != null)
				{
					stdDrawable[DrawableBase.ControlStates.kNormal] = uiimage;
					this.Invalidate();
					result = (uiimage != null);
				}
				else if (uiimage != null)
				{
					uiimage.Dispose();
				}
			}
			return result;
		}

		private enum ScrollProcOrientation : uint
		{
			kScrollbarID_Vertical = 2398241411U,
			kScrollbarID_Horizontal
		}

		public enum ScrollbarSettings
		{
			/// <summary>
			/// Values start at 1 and go to UIManager.SetupScrollbars as uint.
			/// </summary>
			Never = 1,
			AsNeeded,
			Always
		}
	}
}
