/*
 * Covers HUD controls with mask windows during the tutorial and uncovers them one by one as
 * tutorial steps finish. Show creates a single shared instance that loads the mask layout. Hide
 * maps each finished step to the controls it reveals, or disposes the instance for Close. Each
 * control has a mask in the live group and in the buy group. Its child id is the control id
 * combined with 0x10000000 or 0x20000000, plus 0x01000000 for its flash overlay. ShowControl hides
 * masks, HideControl shows them, and IsVisible reports whether a control is uncovered. All the
 * static members do nothing when no instance exists.
 */
using System;


using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
    public class TutorialControlMask : IDisposable
    {
        /// <summary>
        /// This range runs from Blackout_00 (0x0705A720) to Intro (0x0705A732), because the Groups
        /// values after UnPaused count up by one.
        /// </summary>
        private const uint kGroupStart = 0x0705A720;
        private const uint kGroupEnd = 0x0705A732;
        /// <summary>
        /// This range runs from Rotate (0x01) to WallButton (0x0F) in ControlIds.
        /// </summary>
        private const uint kLiveStart = 0x01;
        private const uint kLiveEnd = 0x0F;
        /// <summary>
        /// ORed into a mask id to reach that mask's flash overlay. For example, Pitch in the live
        /// group is 0x10000003, and its flash is 0x11000003.
        /// </summary>
        private const uint kFlashMask = 0x01000000;
        protected const string kLayoutName = "TutorialControlMask";
        private const int kWinExportID = 2;

        // !! This should be in the same exact order as the export ids specified in the TutorialControlMask layout file
        // For controls that are TutorialControlItems, this is the ID you specify
        public enum ControlIds : uint
        {
            Rotate = 0x01,
            Buy = 0x02,
            Pitch = 0x03,
            Time = 0x04,
            MainMood = 0x05,
            WallSelector = 0x06,
            MoodSmall = 0x07,
            HudOpen = 0x08,
            Floor = 0x09,
            MainWish = 0xA,
            TopWish = 0x0B,
            Options = 0xC,
            SimButton = 0xD,
            Zoom = 0xE,
            WallButton = 0xF,
            LiveButton = 0x10,
            Categories = 0x11,
            Money = 0x12,
            Catalog = 0x13,
            WallShowWish = 0x14,

            // Control ids for our toggle controls, these cannot be highlighted     // WINEXPORT
            LiveWallButton = 0x110,     // 16 + 0x100                               // WINEXPORT
            LiveButtonToggle = 0x1010,     // 16 + 0x1000                           // WINEXPORT
            LiveWallButtonToggle = 0x1110, // 16 + 0x1100                           // WINEXPORT
            WallToggle = 0x1000,     // 0 + 0x1000                                  // WINEXPORT

            /// <summary>
            /// Group offsets combined with a control id to name its mask. The loops in ShowControl,
            /// HideControl and IsVisible go from 0x10000000 to 0x20000000 by shifting left once.
            /// </summary>
            LiveMasks = 0x10000000, // Control ID for the whole live mask group     // WINEXPORT
            BuyMasks = 0x20000000, // Control ID for the whole buy mask group       // WINEXPORT
        };

        // !! This should be in the same exact order as the export ids specified in the TutorialControlMask layout file
        public enum Groups : uint
        {
            /// <summary>
            /// Hide treats Close (0) as the signal to dispose the mask, and None as a request to do
            /// nothing.
            /// </summary>
            Close = 0x00000000,
            None = 0x00000001,

            // This is the common control for blackouts              // WINEXPORT
            // Id of the blackout has to match the msg_ID
            Blackout_00 = 0x0705A720,

            // The control for the rest of the tutorial mask tasks
            UnPaused = 0x0705A721,
            SimViewClicked,
            CameraPitched,
            CameraZoomed,
            FloorChanged,
            WallsChanged,
            WallPressed,
            FirstWishPromised,
            MouseOverToDoList,
            BuyModeEntered,
            ConditionalTimer,
            ReturnedToLiveMode,
            SecondWishPromised,
            SatOnCouch,
            MouseOverMoodlet,
            MouseOverMoodBar,
            SavedGameOrClosedOptions,
            Intro,
            DoesntExist
        };

        /// <summary>
        /// Creates the mask only if none exists, so repeated calls keep the first instance and its
        /// state.
        /// </summary>
        public static void Show()
        {
            if (sInstance == null)
            {
                sInstance = new TutorialControlMask();
            }
        }

        /// <summary>
        /// Each finished tutorial step reveals the controls it unlocks. Groups with no case, such
        /// as Blackout_00 and DoesntExist, change nothing. All calls are ignored when no mask is
        /// showing.
        /// </summary>
        public static void Hide(Groups control)
        {
            if (control == Groups.None)
            {
                return;
            }

            if (sInstance != null)
            {
                // The Close value disposes the layout and drops the instance, so a later Show
                // builds a fresh mask with mWallModeToggleWish set back to true.
                if (control == 0)
                {
                    sInstance.Dispose();
                    sInstance = null;
                    return;
                }
                else
                {
                    switch (control)
                    {
                        case Groups.Intro:
                            // The intro ends by switching to the live-mode mask group.
                            ShowLive();

                            break;

                        case Groups.SimViewClicked:
                            ShowControl(ControlIds.SimButton, true);

                            break;

                        case Groups.CameraPitched:
                            // Rotate is uncovered without flashing, and Pitch is uncovered with a
                            // flash.
                            ShowControl(ControlIds.Rotate, false);
                            ShowControl(ControlIds.Pitch, true);

                            break;

                        case Groups.CameraZoomed:
                            ShowControl(ControlIds.Zoom, true);

                            break;

                        case Groups.FloorChanged:
                            ShowControl(ControlIds.Floor, true);

                            break;

                        case Groups.WallsChanged:
                            ShowControl(ControlIds.WallButton, true);

                            break;
                        case Groups.WallPressed:
                            ShowControl(ControlIds.WallSelector, true);

                            break;
                        case Groups.UnPaused:
                            // Covers the wall selector again before uncovering the time controls.
                            HideControl(ControlIds.WallSelector);
                            ShowControl(ControlIds.Time, true);

                            break;
                        case Groups.FirstWishPromised:
                            ShowControl(ControlIds.TopWish, true);

                            break;
                        case Groups.MouseOverToDoList:
                            ShowControl(ControlIds.MainWish, true);
                            // After this step, uncovering or covering the wall selector no longer
                            // changes the MainWish mask.
                            sInstance.mWallModeToggleWish = false;
                            break;
                        case Groups.BuyModeEntered:
                            ShowControl(ControlIds.Buy, true);

                            break;
                        case Groups.ConditionalTimer:
                            // Switches from the live masks to the buy masks.
                            ShowBuy();
                            break;
                        case Groups.ReturnedToLiveMode:
                            ShowControl(ControlIds.LiveButton, true);

                            break;
                        case Groups.SecondWishPromised:
                            // Money is uncovered without a flash.
                            ShowControl(ControlIds.Money, false);

                            break;
                        case Groups.SatOnCouch:
                            ShowControl(ControlIds.HudOpen, true);

                            break;
                        case Groups.MouseOverMoodlet:
                            ShowControl(ControlIds.MoodSmall, true);

                            break;
                        case Groups.MouseOverMoodBar:
                            ShowControl(ControlIds.MainMood, true);

                            break;
                        case Groups.SavedGameOrClosedOptions:
                            ShowControl(ControlIds.Options, true);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the mask for the control in both groups, so the control is covered. For each group
        /// it also applies the reverse of ShowControl's special cases for the wall selector and the
        /// live button. Masks missing from the layout are skipped.
        /// </summary>
        public static void HideControl(ControlIds control)
        {
            if (sInstance != null)
            {
                uint controlIdOffset = 0x10000000;

                // Two passes, one per group: offset 0x10000000 for live, then 0x20000000 for buy.
                for (uint iMask = 0; iMask < 2; iMask++, controlIdOffset <<= 1)
                {
                    WindowBase obscure = sInstance.mWindow.GetChildByID((uint)control | controlIdOffset, true);
                    if (obscure != null)
                    {
                        obscure.Visible = true;
                    }

                    switch (control)
                    {
                        // Special case: Wallselector right column
                        case ControlIds.WallSelector:
                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.WallToggle | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = false;
                            }

                            // While the toggle-wish flag is still set, covering the wall selector
                            // also covers MainWish.
                            if (sInstance.mWallModeToggleWish)
                            {
                                obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.MainWish | controlIdOffset, true);
                                if (obscure != null)
                                {
                                    obscure.Visible = true;
                                }
                            }

                            break;

                        // Special case: LiveButton top column
                        case ControlIds.LiveButton:
                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.LiveButtonToggle | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = false;
                            }

                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.LiveWallButtonToggle | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = false;
                            }

                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.LiveWallButton | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = true;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the control's mask in both groups. When flashIt is set, it also shows the flash
        /// overlay, which hides itself when its fade transition ends. Special cases hide or show
        /// related masks; for example, uncovering MainWish also hides the WallShowWish mask.
        /// </summary>
        public static void ShowControl(ControlIds control, bool flashIt)
        {
            if (sInstance != null)
            {
                uint controlIdOffset = 0x10000000;

                for (uint iMask = 0; iMask < 2; iMask++, controlIdOffset <<= 1)
                {
                    WindowBase obscure = sInstance.mWindow.GetChildByID((uint)control | controlIdOffset, true);
                    if (obscure != null)
                    {
                        obscure.Visible = false;
                    }

                    if (flashIt)
                    {
                        obscure = sInstance.mWindow.GetChildByID((uint)control | controlIdOffset | kFlashMask, true);
                        if (obscure != null)
                        {
                            // Removing the handler before adding it means flashing the same
                            // control twice leaves exactly one OnFlashEnd subscription.
                            obscure.FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(sInstance.OnFlashEnd);
                            obscure.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(sInstance.OnFlashEnd);

                            obscure.Visible = true;
                        }
                    }

                    switch (control)
                    {
                        // Special case: Wallselector right column
                        case ControlIds.WallSelector:
                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.WallToggle | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = true;
                            }

                            if (sInstance.mWallModeToggleWish)
                            {
                                obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.MainWish | controlIdOffset, true);
                                if (obscure != null)
                                {
                                    obscure.Visible = false;
                                }
                            }

                            break;

                        // Special case: LiveButton top column
                        case ControlIds.LiveButton:
                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.LiveButtonToggle | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = true;
                            }

                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.LiveWallButtonToggle | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = true;
                            }

                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.LiveWallButton | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = false;
                            }

                            break;
                        case ControlIds.MainWish:

                            obscure = sInstance.mWindow.GetChildByID((uint)ControlIds.WallShowWish | controlIdOffset, true);
                            if (obscure != null)
                            {
                                obscure.Visible = false;
                            }
                            break;
                    }
                }
            }
        }

        public static void ShowLive()
        {
            if (sInstance != null)
            {
                sInstance.mBuyMasks.Visible = false;
                sInstance.mLiveMasks.Visible = true;
            }
        }

        public static void ShowBuy()
        {
            if (sInstance != null)
            {
                sInstance.mBuyMasks.Visible = true;
                sInstance.mLiveMasks.Visible = false;
            }
        }

        /// <summary>
        /// The first mask found decides the result, with the live group checked before the buy
        /// group. A control counts as visible when that mask is hidden. With no instance, or no
        /// mask for the control, the result is true.
        /// </summary>
        public static bool IsVisible(ControlIds control)
        {
            if (sInstance != null)
            {
                uint controlIdOffset = 0x10000000;

                for (uint iMask = 0; iMask < 2; iMask++)
                {
                    WindowBase mask = sInstance.mWindow.GetChildByID((uint)control | controlIdOffset, true);
                    if (mask != null)
                    {
                        return !mask.Visible;
                    }

                    controlIdOffset <<= 1;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts true, so toggling the wall selector also toggles the MainWish mask until the
        /// MouseOverToDoList step clears this flag.
        /// </summary>
        private bool mWallModeToggleWish = true;    // WINEXPORT

        /// <summary>
        /// The layout is loaded into the Tutorial UI category. The early returns leave later fields
        /// null when the export window or one of the mask groups is missing.
        /// </summary>
        private TutorialControlMask()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(kLayoutName, 0);

            mLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.Tutorial);
            if (mLayout != null)
            {
                mWindow = mLayout.GetWindowByExportID(kWinExportID);
                if (mWindow == null)
                {
                    return;
                }

                mLiveMasks = mWindow.GetChildByID((uint)ControlIds.LiveMasks, false);
                if (mLiveMasks == null)
                {
                    return;
                }

                mBuyMasks = mWindow.GetChildByID((uint)ControlIds.BuyMasks, false);
                if (mBuyMasks == null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The finalizer passes true so that GC.SuppressFinalize is not called during finalization.
        /// </summary>
        ~TutorialControlMask()
        {
            Dispose(true);
        }

        /// <summary>
        /// Safe to call more than once: the null check skips shutdown after the first call.
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            if (mLayout != null)
            {
                mWindow = null;

                // This tells the UI manager to remove the window and shutdown the layout
                mLayout.Shutdown();
                mLayout = null;
            }

            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs when a flash overlay's fade finishes. It unsubscribes the handler and hides the
        /// overlay, leaving only the plain mask state in place.
        /// </summary>
        private void OnFlashEnd(WindowBase sender, UIHandledEventArgs args)
        {
            sender.FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(OnFlashEnd);
            sender.Visible = false;
            args.Handled = true;
        }

        private WindowBase mWindow;
        private Layout mLayout;

        private WindowBase mLiveMasks;   // The liveMode masks group
        private WindowBase mBuyMasks;    // The BuyMode masks group

        /// <summary>
        /// The single shared mask that every static member acts on; it is null whenever no tutorial
        /// mask is showing.
        /// </summary>
        static TutorialControlMask sInstance = null;
    }
}
