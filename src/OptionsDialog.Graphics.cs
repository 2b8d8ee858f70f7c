/*
 * Keeps the graphics part of the options dialog in step with the device settings.
 * SetupGraphicsControls reads each stored or default setting, sets the slider, toggle or menu, and
 * records the value in a GraphicsData. The event handlers then write the user's choices into
 * mNewGraphicsData, and ApplyGraphicsChanges writes back only the fields that differ from
 * mOldGraphicsData. Resolution and refresh are kept as a start index into mResolutionList (the
 * first mode of a width/height) plus an offset to the chosen refresh rate. this.mResolution holds
 * the concrete mode that index names.
 */
using System;

using Sims3.SimIFace;


namespace Sims3.UI {
	public partial class OptionsDialog : ModalDialog {
		private void OnResolutionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			// mResolutionMap turns a menu index, which counts distinct sizes, into the list index
			// of that size's first mode. For example, menu index 1 might map to list index 2.
			this.mNewGraphicsData.mResolution = (uint)this.mResolutionMap[eventArgs.NewIndex];
			// The refresh rate of the mode selected until now is searched from the new start;
			// FindRefresh gives back 0 unless it finds a match in fullscreen.
			this.mNewGraphicsData.mRefresh = this.FindRefresh(this.mNewGraphicsData.mResolution, this.mResolution.mRefresh, this.mNewGraphicsData.mFullScreen);
			// Start plus offset names one concrete mode. The refresh menu below is built from this
			// mode's width and height.
			this.mResolution = this.mResolutionList[this.mNewGraphicsData.mResolution + this.mNewGraphicsData.mRefresh];
			this.SetupRefreshMenu(this.mNewGraphicsData.mResolution, this.mResolution.mRefresh, this.mNewGraphicsData.mFullScreen);
		}

		private void OnRefreshChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			ComboBox comboBox = sender as ComboBox;
			if (comboBox != null)
			{
				// Refresh menu items are added in list order from the start index, so the menu
				// index is the offset from mResolution.
				this.mNewGraphicsData.mRefresh = (uint)eventArgs.NewIndex;
				this.mResolution = this.mResolutionList[this.mNewGraphicsData.mResolution + this.mNewGraphicsData.mRefresh];
			}
		}

		/// <summary>
		/// When fullscreen is turned on, the refresh menu is rebuilt and enabled, with the current
		/// refresh preselected. When it is turned off, the offset goes back to 0, the first mode of
		/// the size, and the menu is disabled.
		/// </summary>
		private void OmFullScreenClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewGraphicsData.mFullScreen = button.Selected;
				if (this.mNewGraphicsData.mFullScreen)
				{
					this.SetupRefreshMenu(this.mNewGraphicsData.mResolution, this.mResolution.mRefresh, this.mNewGraphicsData.mFullScreen);
					return;
				}
				this.mNewGraphicsData.mRefresh = 0u;
				this.mResolution = this.mResolutionList[this.mNewGraphicsData.mResolution + this.mNewGraphicsData.mRefresh];
				this.SetupRefreshMenu(this.mNewGraphicsData.mResolution, this.mResolution.mRefresh, this.mNewGraphicsData.mFullScreen);
			}
		}

		/// <summary>
		/// Slider values are kept 0-based in GraphicsData. ApplyGraphicsChanges adds the +1 offset
		/// back where the stored setting is 1-based.
		/// </summary>
		private void OnGraphicEffectsSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mGraphicEffectsSlider, this.mGraphicEffectsText, this.mGraphicEffectsSlider.Value);
			this.mNewGraphicsData.mGraphicEffects = (uint)this.mGraphicEffectsSlider.Value;
		}

		private void OnEdgeSmoothingSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mEdgeSmoothingSlider, this.mEdgeSmoothingText, this.mEdgeSmoothingSlider.Value);
			this.mNewGraphicsData.mEdgeSmoothing = (uint)this.mEdgeSmoothingSlider.Value;
		}

		private void OnTextureDetailSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mTextureDetailSlider, this.mTextureDetailText, this.mTextureDetailSlider.Value);
			this.mNewGraphicsData.mTextureDetail = (uint)this.mTextureDetailSlider.Value;
		}

		/// <summary>
		/// Only the first release that leaves the value different from the value loaded at open
		/// queues the restart warning. The flag then holds the warning back for the rest of the
		/// dialog's life. The dialog is run later as a one-shot simulator task, not inside this
		/// mouse handler.
		/// </summary>
		private void OnTextureDetailMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (!this.mbShownTextureDetailWarning && this.mTextureDetailSlider.Value != (int)this.mOldGraphicsData.mTextureDetail)
			{
				this.mbShownTextureDetailWarning = true;
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
			}
		}

		private void OnLightingDetailSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mLightingDetailSlider, this.mLightingDetailText, this.mLightingDetailSlider.Value);
			this.mNewGraphicsData.mLightingDetail = (uint)this.mLightingDetailSlider.Value;
		}

		private void OnLightingDetailMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (!this.mbShownLightingDetailWarning && this.mLightingDetailSlider.Value != (int)this.mOldGraphicsData.mLightingDetail)
			{
				this.mbShownLightingDetailWarning = true;
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
			}
		}

		private void OnSimDetailSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mSimDetailSlider, this.mSimDetailText, this.mSimDetailSlider.Value);
			this.mNewGraphicsData.mSimDetail = (uint)this.mSimDetailSlider.Value;
		}

		private void OnSimDetailMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (!this.mbShownSimDetailWarning && this.mSimDetailSlider.Value != (int)this.mOldGraphicsData.mSimDetail)
			{
				this.mbShownSimDetailWarning = true;
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
			}
		}

		private void OnTreeDetailSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mTreeDetailSlider, this.mTreeDetailText, this.mTreeDetailSlider.Value);
			this.mNewGraphicsData.mTreeDetail = (uint)this.mTreeDetailSlider.Value;
		}

		private void OnTreeDetailMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (!this.mbShownTreeDetailWarning && this.mTreeDetailSlider.Value != (int)this.mOldGraphicsData.mTreeDetail)
			{
				this.mbShownTreeDetailWarning = true;
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
			}
		}

		/// <summary>
		/// Reflection quality is stored without the +1 offset used by most other sliders.
		/// </summary>
		private void OnReflectionDetailSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mReflectionDetailSlider, this.mReflectionDetailText, this.mReflectionDetailSlider.Value);
			this.mNewGraphicsData.mReflectionQuality = (uint)this.mReflectionDetailSlider.Value;
		}

		private void OnReflectionDetailSliderMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (!this.mbShownReflectionDetailWarning && this.mReflectionDetailSlider.Value != (int)this.mOldGraphicsData.mReflectionQuality)
			{
				this.mbShownReflectionDetailWarning = true;
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
			}
		}

		private void OnDrawDistanceSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mDrawDistanceSlider, this.mDrawDistanceText, this.mDrawDistanceSlider.Value);
			this.mNewGraphicsData.mDrawDistance = (uint)this.mDrawDistanceSlider.Value;
		}

		private void OnDrawDistanceMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (!this.mbShownDrawDistanceWarning && this.mDrawDistanceSlider.Value != (int)this.mOldGraphicsData.mDrawDistance)
			{
				this.mbShownDrawDistanceWarning = true;
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
			}
		}

		private void OnHighDetailLotsSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.SetSliderState(this.mHighDetailLotsSlider, this.mHighDetailLotsText, this.mHighDetailLotsSlider.Value);
			// The slider position is an index into mHighDetailLotsMap, and the stored value is the
			// lot count. For example, position 4 maps to 6.
			this.mNewGraphicsData.mHighDetailLots = (uint)this.mHighDetailLotsMap[(uint)this.mHighDetailLotsSlider.Value];
		}

		private void OnEnableObjectHidingClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewGraphicsData.mEnableObjectHiding = button.Selected;
			}
		}

		private void OnAnimationSmoothingClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewGraphicsData.mEnableAnimationSmoothing = button.Selected;
			}
		}

		/// <summary>
		/// The restart warning is queued on the first click in either direction, before the new
		/// state is recorded.
		/// </summary>
		private void OnAdvancedRenderingClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				if (!this.mbShownAdvancedRenderingWarning)
				{
					Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowWarningDialog)));
					this.mbShownAdvancedRenderingWarning = true;
				}
				this.mNewGraphicsData.mEnabledAdvancedRendering = button.Selected;
			}
		}

		/// <summary>
		/// Shown as a modal message that pauses the simulator while open.
		/// </summary>
		private void ShowWarningDialog()
		{
			string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/NeedsRestartDialog:Title", new object[0]);
			string description = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/NeedsRestartDialog:Description", new object[0]);
			SimpleMessageDialog.Show(title, description, ModalDialog.PauseMode.PauseSimulator);
		}

		/// <summary>
		/// Fills every graphics control from the current settings, or from defaults when
		/// fromDefault is true, and mirrors each value into graphicsDataToChange. Resolution setup
		/// has to come before the refresh menu, because SetupRefreshMenu reads the start index and
		/// this.mResolution that SetupResolutionMenu leaves behind.
		/// </summary>
		private void SetupGraphicsControls(bool fromDefault, ref OptionsDialog.GraphicsData graphicsDataToChange)
		{
			uint settingValue = 0u;
			// When GetSettingValue reports success, the stored value is 1-based and is shifted
			// down to the slider's 0-based range. Otherwise the value it returned is used as is.
			if (GetSettingValue(OptionsDialog.kGraphicEffectsKey, out settingValue, fromDefault))
			{
				settingValue -= 1u;
			}
			this.SetSliderState(this.mGraphicEffectsSlider, this.mGraphicEffectsText, (int)settingValue);
			graphicsDataToChange.mGraphicEffects = settingValue;
			settingValue = 0u;
			// Edge smoothing is read with no offset, matching how ApplyGraphicsChanges writes it.
			GetSettingValue(OptionsDialog.kEdgeSmoothingKey, out settingValue, fromDefault);
			this.SetSliderState(this.mEdgeSmoothingSlider, this.mEdgeSmoothingText, (int)settingValue);
			graphicsDataToChange.mEdgeSmoothing = settingValue;
			settingValue = 0u;
			if (GetSettingValue(OptionsDialog.kTextureDetailKey, out settingValue, fromDefault))
			{
				settingValue -= 1u;
			}
			this.SetSliderState(this.mTextureDetailSlider, this.mTextureDetailText, (int)settingValue);
			graphicsDataToChange.mTextureDetail = settingValue;
			settingValue = 0u;
			if (GetSettingValue(OptionsDialog.kLightingDetailKey, out settingValue, fromDefault))
			{
				settingValue -= 1u;
			}
			this.SetSliderState(this.mLightingDetailSlider, this.mLightingDetailText, (int)settingValue);
			graphicsDataToChange.mLightingDetail = settingValue;
			settingValue = 0u;
			if (GetSettingValue(OptionsDialog.kSimDetailKey, out settingValue, fromDefault))
			{
				settingValue -= 1u;
			}
			this.SetSliderState(this.mSimDetailSlider, this.mSimDetailText, (int)settingValue);
			graphicsDataToChange.mSimDetail = settingValue;
			settingValue = 0u;
			if (GetSettingValue(OptionsDialog.kTreeDetailKey, out settingValue, fromDefault))
			{
				settingValue -= 1u;
			}
			this.SetSliderState(this.mTreeDetailSlider, this.mTreeDetailText, (int)settingValue);
			graphicsDataToChange.mTreeDetail = settingValue;
			settingValue = 0u;
			if (GetSettingValue(OptionsDialog.kDrawDistanceKey, out settingValue, fromDefault))
			{
				settingValue -= 1u;
			}
			this.SetSliderState(this.mDrawDistanceSlider, this.mDrawDistanceText, (int)settingValue);
			graphicsDataToChange.mDrawDistance = settingValue;
			this.SetupHighDetailLotsSlider(fromDefault, ref graphicsDataToChange);
			settingValue = 0u;
			GetSettingValue(OptionsDialog.kGeneralReflectionsKey, out settingValue, fromDefault);
			this.SetSliderState(this.mReflectionDetailSlider, this.mReflectionDetailText, (int)settingValue);
			graphicsDataToChange.mReflectionQuality = settingValue;
			settingValue = 0u;
			GetSettingValue(OptionsDialog.kObjectHidingKey, out settingValue, fromDefault);
			// Toggle settings count as on for any nonzero value.
			this.mEnableObjectHidingButton.Selected = (settingValue != 0u);
			graphicsDataToChange.mEnableObjectHiding = (settingValue != 0u);
			settingValue = 0u;
			GetSettingValue(OptionsDialog.kAnimationSmoothingKey, out settingValue, fromDefault);
			this.mAnimationSmoothingButton.Selected = (settingValue != 0u);
			graphicsDataToChange.mEnableAnimationSmoothing = (settingValue != 0u);
			settingValue = 0u;
			GetSettingValue(OptionsDialog.kAdvancedRenderingKey, out settingValue, fromDefault);
			this.mAdvancedRenderingButton.Selected = (settingValue != 0u);
			graphicsDataToChange.mEnabledAdvancedRendering = (settingValue != 0u);
			// The refresh offset is cleared before the resolution menu recomputes it with
			// FindRefresh.
			graphicsDataToChange.mRefresh = 0u;
			this.SetupResolutionMenu(fromDefault, ref graphicsDataToChange);
			this.SetupRefreshMenu(graphicsDataToChange.mResolution, this.mResolution.mRefresh, graphicsDataToChange.mFullScreen);
			if (!fromDefault)
			{
				// After loading the live settings, the pending data is set equal to the old data.
				// ApplyGraphicsChanges then finds nothing to write until a control is changed.
				this.mNewGraphicsData = this.mOldGraphicsData;
			}
		}

		/// <summary>
		/// Each field is written only if it differs from the value at open, and any write sets
		/// mOptionsDirty. Fields read 1-based get +1 back, so slider value 2 is stored as 3.
		/// Booleans are stored as 1 or 0. Resolution, refresh and fullscreen are not written here.
		/// </summary>
		private void ApplyGraphicsChanges()
		{
			if (this.mNewGraphicsData.mGraphicEffects != this.mOldGraphicsData.mGraphicEffects)
			{
				DeviceConfig.SetOption(OptionsDialog.kGraphicEffectsKey, this.mNewGraphicsData.mGraphicEffects + 1u);
				this.mOptionsDirty = true;
			}

			if (this.mNewGraphicsData.mEdgeSmoothing != this.mOldGraphicsData.mEdgeSmoothing)
			{
				DeviceConfig.SetOption(OptionsDialog.kEdgeSmoothingKey, this.mNewGraphicsData.mEdgeSmoothing);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mTextureDetail != this.mOldGraphicsData.mTextureDetail)
			{
				DeviceConfig.SetOption(OptionsDialog.kTextureDetailKey, this.mNewGraphicsData.mTextureDetail + 1u);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mLightingDetail != this.mOldGraphicsData.mLightingDetail)
			{
				DeviceConfig.SetOption(OptionsDialog.kLightingDetailKey, this.mNewGraphicsData.mLightingDetail + 1u);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mSimDetail != this.mOldGraphicsData.mSimDetail)
			{
				DeviceConfig.SetOption(OptionsDialog.kSimDetailKey, this.mNewGraphicsData.mSimDetail + 1u);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mTreeDetail != this.mOldGraphicsData.mTreeDetail)
			{
				DeviceConfig.SetOption(OptionsDialog.kTreeDetailKey, this.mNewGraphicsData.mTreeDetail + 1u);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mDrawDistance != this.mOldGraphicsData.mDrawDistance)
			{
				DeviceConfig.SetOption(OptionsDialog.kDrawDistanceKey, this.mNewGraphicsData.mDrawDistance + 1u);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mHighDetailLots != this.mOldGraphicsData.mHighDetailLots)
			{
				DeviceConfig.SetOption(OptionsDialog.kHighDetailLotsKey, this.mNewGraphicsData.mHighDetailLots);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mReflectionQuality != this.mOldGraphicsData.mReflectionQuality)
			{
				DeviceConfig.SetOption(OptionsDialog.kGeneralReflectionsKey, this.mNewGraphicsData.mReflectionQuality);
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mEnableObjectHiding != this.mOldGraphicsData.mEnableObjectHiding)
			{
				DeviceConfig.SetOption(OptionsDialog.kObjectHidingKey, (uint)(this.mNewGraphicsData.mEnableObjectHiding ? 1 : 0));
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mEnableAnimationSmoothing != this.mOldGraphicsData.mEnableAnimationSmoothing)
			{
				DeviceConfig.SetOption(OptionsDialog.kAnimationSmoothingKey, (uint)(this.mNewGraphicsData.mEnableAnimationSmoothing ? 1 : 0));
				this.mOptionsDirty = true;
			}
			if (this.mNewGraphicsData.mEnabledAdvancedRendering != this.mOldGraphicsData.mEnabledAdvancedRendering)
			{
				DeviceConfig.SetOption(OptionsDialog.kAdvancedRenderingKey, (uint)(this.mNewGraphicsData.mEnabledAdvancedRendering ? 1 : 0));
				this.mOptionsDirty = true;
			}
		}

		private void SetupHighDetailLotsSlider(bool fromDefault, ref OptionsDialog.GraphicsData graphicsDataToChange)
		{
			// Six lot counts are offered. The slider position indexes this array.
			this.mHighDetailLotsMap = new int[]
			{
				1,
				2,
				3,
				4,
				6,
				8
			};
			this.mHighDetailLotsStrings = new string[6];
			this.mHighDetailLotsSlider.MinValue = 0;
			uint maxActiveLots = 0u;
			GetSettingValue(OptionsDialog.kHighDetailLotsKey, out maxActiveLots, fromDefault);
			uint numOptions = 1u;
			// The number of options the slider offers is always read from the defaults, even when
			// fromDefault is false.
			GetSettingValue(OptionsDialog.kNumMaxActiveLotOptions, out numOptions, true);
			this.mHighDetailLotsSlider.MaxValue = (int)numOptions - 1;
			// The stored count is capped at the largest count the slider can reach. For example,
			// with 4 options the cap is map[3] = 4, so a stored 8 becomes 4.
			uint maxAllowed = (uint)this.mHighDetailLotsMap[numOptions - 1u];
			if (maxActiveLots > maxAllowed)
			{
				maxActiveLots = maxAllowed;
			}
			// uint.MaxValue marks that no position has been chosen yet. The first map entry at or
			// above the stored count wins. For example, a stored 5 picks 6 at position 4, and a
			// stored 0 picks 1 at position 0.
			graphicsDataToChange.mHighDetailLots = uint.MaxValue;
			for (int i = 0; i < this.mHighDetailLotsMap.Length; i++)
			{
				this.mHighDetailLotsStrings[i] = this.mHighDetailLotsMap[i].ToString();
				if (graphicsDataToChange.mHighDetailLots == uint.MaxValue && this.mHighDetailLotsMap[i] >= maxActiveLots)
				{
					graphicsDataToChange.mHighDetailLots = (uint)this.mHighDetailLotsMap[i];
					this.mHighDetailLotsText.Caption = this.mHighDetailLotsStrings[i];
					this.mHighDetailLotsSlider.Value = i;
				}
			}
			// The caption strings for all six positions are attached to the slider's Tag.
			this.mHighDetailLotsSlider.Tag = this.mHighDetailLotsStrings;
		}

		private void SetupResolutionMenu(bool fromDefault, ref OptionsDialog.GraphicsData graphicsDataToChange)
		{
			this.mResolutionMenu.ValueList.Clear();
			// The loops below treat consecutive entries with the same width and height as one
			// group of refresh variants. A new group starts wherever the size changes from the
			// previous entry.
			this.mResolutionList = DeviceConfig.GetResolutionList();
			if (fromDefault)
			{
				string configValue = string.Empty;
				// The DefaultResolution config value is read as "width,height" with refresh 0. If
				// it is missing or has no comma, mResolution keeps whatever it held before.
				if (GameUtils.GetConfigValue("DefaultResolution", ref configValue))
				{
					string[] parts = configValue.Split(new char[]
					{
						','
					});
					if (parts.Length > 1)
					{
						this.mResolution = default(Resolution);
						this.mResolution.mWidth = uint.Parse(parts[0]);
						this.mResolution.mHeight = uint.Parse(parts[1]);
						this.mResolution.mRefresh = 0u;
					}
				}
			}
			else
			{
				// Also fills in graphicsDataToChange.mFullScreen from the device.
				this.mResolution = DeviceConfig.GetCurrentResolution(out graphicsDataToChange.mFullScreen);
			}
			uint width = 0u;
			uint height = 0u;
			int listIndex = 0;
			int sizeCount = 0;
			int currentIndex = -1;
			// First pass: it counts the distinct sizes to size the arrays. It also records the
			// list index of the first entry of the group matching mResolution's size. For example,
			// with 800x600@0, 800x600@60, 1024x768@0, 1024x768@60 and current 1024x768, sizeCount
			// is 2 and currentIndex is 2.
			foreach (Resolution resolution in this.mResolutionList)
			{
				if (resolution.mWidth != width || resolution.mHeight != height)
				{
					width = resolution.mWidth;
					height = resolution.mHeight;
					if (this.mResolution.mWidth == width && this.mResolution.mHeight == height && currentIndex == -1)
					{
						currentIndex = listIndex;
					}
					sizeCount++;
				}
				listIndex++;
			}
			this.mResolutionMap = new int[sizeCount];
			this.mResolutionStrings = new string[sizeCount];
			listIndex = (sizeCount = 0);
			width = (height = 0u);
			// Second pass: it fills the map (menu index to group start list index) and the label
			// for each size.
			foreach (Resolution resolution in this.mResolutionList)
			{
				if (resolution.mWidth != width || resolution.mHeight != height)
				{
					width = resolution.mWidth;
					height = resolution.mHeight;
					this.mResolutionMap[sizeCount] = listIndex;
					string resolutionText = width.ToString() + " x " + height.ToString();
					// Each ratio is tested against the aspect constants in turn within
					// kAspectRatioEpsilon. Only the first match adds a label, and a size with no
					// match gets none.
					float aspect = width / (float)height;
					if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect4to3, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (4:3)";
					}
					else if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect5to3, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (5:3)";
					}
					else if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect5to4, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (5:4)";
					}
					else if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect16to9, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (16:9)";
					}
					else if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect16to10, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (16:10)";
					}
					else if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect25to16, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (25:16)";
					}
					else if (MathUtils.IsSimilar(aspect, OptionsDialog.kAspect85to48, OptionsDialog.kAspectRatioEpsilon))
					{
						resolutionText += " (85:48)";
					}
					// Widths below 1024 get the localized stretched suffix as well.
					if (width < 1024u)
					{
						resolutionText += this.Localize("Ui/Caption/Options:ResolutionStretched");
					}
					this.mResolutionStrings[sizeCount] = resolutionText;
					this.mResolutionMenu.ValueList.Add(this.mResolutionStrings[sizeCount], null);
					if (this.mResolution.mWidth == width && this.mResolution.mHeight == height)
					{
						// The handler is detached while the selection is set from code, so
						// OnResolutionChange does not run and overwrite mNewGraphicsData during
						// setup.
						this.mResolutionMenu.SelectionChange -= this.OnResolutionChange;
						this.mResolutionMenu.CurrentSelection = (uint)sizeCount;
						this.mResolutionMenu.SelectionChange += this.OnResolutionChange;
					}
					sizeCount++;
				}
				listIndex++;
			}
			// If no mode has the wanted size, the first mode in the list is used.
			if (currentIndex == -1)
			{
				currentIndex = 0;
			}
			graphicsDataToChange.mResolution = (uint)currentIndex;
			graphicsDataToChange.mRefresh = this.FindRefresh(graphicsDataToChange.mResolution, this.mResolution.mRefresh, graphicsDataToChange.mFullScreen);
			// Turns the group start and refresh offset into the concrete mode, from which the
			// refresh menu is later built.
			this.mResolution = this.mResolutionList[graphicsDataToChange.mResolution + graphicsDataToChange.mRefresh];
			this.mFullScreenButton.Selected = graphicsDataToChange.mFullScreen;
		}

		/// <summary>
		/// Lists the refresh rates of the group that begins at start, stopping at the first entry
		/// whose size differs from this.mResolution. A refresh of 0 is shown as the localized
		/// default caption.
		/// </summary>
		private void SetupRefreshMenu(uint start, uint refresh, bool fullScreen)
		{
			this.mRefreshMenu.ValueList.Clear();
			uint selection = 0u;
			for (uint index = start; index < (uint)this.mResolutionList.Length; index += 1u)
			{
				Resolution resolution = this.mResolutionList[index];
				if (resolution.mWidth != this.mResolution.mWidth || resolution.mHeight != this.mResolution.mHeight)
				{
					break;
				}
				if (resolution.mRefresh == refresh)
				{
					// The selection is an offset from start, so it lines up with OnRefreshChange.
					// If no entry matches, it stays 0. If several match, the last one wins.
					selection = index - start;
				}
				if (resolution.mRefresh == 0u)
				{
					this.mRefreshMenu.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:Default", new object[0]));
				}
				else
				{
					this.mRefreshMenu.ValueList.Add(this.mResolutionList[index].mRefresh.ToString(), null);
				}
			}
			// In windowed mode the menu is forced to the first entry and disabled, whatever
			// refresh was found.
			if (fullScreen)
			{
				this.mRefreshMenu.CurrentSelection = selection;
				this.mRefreshMenu.Enabled = true;
				return;
			}
			this.mRefreshMenu.CurrentSelection = 0u;
			this.mRefreshMenu.Enabled = false;
		}

		/// <summary>
		/// Returns the offset from start of the first mode with the given refresh rate. It returns
		/// 0 when windowed, when no mode in the group matches, or when the entry at start differs
		/// in size from this.mResolution. For example, start 2 with refresh 60 in the list above
		/// gives 1.
		/// </summary>
		private uint FindRefresh(uint start, uint refresh, bool fullScreen)
		{
			if (fullScreen)
			{
				for (uint index = start; index < (uint)this.mResolutionList.Length; index += 1u)
				{
					if (this.mResolutionList[index].mWidth != this.mResolution.mWidth || this.mResolutionList[index].mHeight != this.mResolution.mHeight)
					{
						return 0u;
					}
					if (this.mResolutionList[index].mRefresh == refresh)
					{
						return index - start;
					}
				}
			}
			return 0u;
		}
	}
}
