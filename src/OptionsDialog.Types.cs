/*
 * Declares the nested types of the options dialog class: one public enum of memory modes, private
 * uint-backed enums that name fixed hex identifiers grouped by settings page (seasons, sound,
 * graphics, music selection, network, video), an index enum over music types, and four private
 * structs that each hold one page's values. These types carry no behavior of their own; they only
 * fix names, numeric values and field layouts.
 */
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.UI
{
	public partial class OptionsDialog : ModalDialog
	{
		/// <summary>
		/// Enabled is pinned to 0, so NotificationsDisabled and Disabled take 1 and 2 in
		/// declaration order; inserting a member before Disabled would change the numbers of the
		/// later ones.
		/// </summary>
		public enum MemoriesMode
		{
			Enabled = 0,
			NotificationsDisabled,
			Disabled,
		}

		/// <summary>
		/// Every value is given explicitly and they do not form one run: most entries share the
		/// 0x0D3A62xx range, while the temperature, weather and lunar entries sit in other ranges.
		/// A new entry therefore needs its own explicit value rather than the next number.
		/// </summary>
		private enum SeasonIDs : uint
		{
			SeasonsWindow = 0x0D3A62FF,
			YearLengthText = 0x0D3A6211,
			SummerLengthSlider = 0x0D3A6212,
			SummerLengthText = 0x0D3A6213,
			SummerEnabledButton = 0x0D3A6214,
			WinterLengthSlider = 0x0D3A6215,
			WinterLengthText = 0x0D3A6216,
			WinterEnabledButton = 0x0D3A6217,
			FallLengthSlider = 0x0D3A6218,
			FallLengthText = 0x0D3A6219,
			FallEnabledButton = 0x0D3A621A,
			SpringLengthSlider = 0x0D3A621B,
			SpringLengthText = 0x0D3A621C,
			SpringEnabledButton = 0x0D3A621D,
			SeasonRestoreDefaultsButton = 0x0D3A621E,
			SeasonSubWindow = 0x0D3A621F,
			SeasonsTitle = 0x0D3A6220,
			CelciusRadio = 0x0DE4375C,
			FahrenheitRadio = 0x0DE4374F,
			HailEnabledButton = 0x0DF085C0,
			RainEnabledButton = 0x0DF085C1,
			SnowEnabledButton = 0x0DF085C2,
			FogEnabledButton = 0x0DF085C3,
            LunarCycleRadio = 0x0D801080,
            LunarCycleSlider = 0x0D8010A0,
            LunarPhaseRadio = 0x0D8010B0,
            LunarPhaseDropDown = 0x0D8010C0,
            LunarSubWindow = 0x0D8010D0,
        }

		/// <summary>
		/// Entries here run from 0xA83F6230 to 0xA83F623D in steps of one, each set explicitly.
		/// </summary>
		private enum SoundIDs : uint
		{
			SoundWindow = 0xA83F6230,
			VoiceSlider = 0xA83F6231,
			VoiceMuteButton = 0xA83F6232,
			SoundEffectsSlider = 0xA83F6233,
			SoundEffectsMuteButton = 0xA83F6234,
			MusicSlider = 0xA83F6235,
			MusicMuteButton = 0xA83F6236,
			AmbientSlider = 0xA83F6237,
			AmbientMuteButton = 0xA83F6238,
			AudioQualitySlider = 0xA83F6239,
			AudioQualityText = 0xA83F623A,
			FocusMuteButton = 0xA83F623B,
			AudioRestoreDefaultsButton = 0xA83F623C,
			AudioOutputModeMenu = 0xA83F623D,
		}

		private enum GraphicsIDs : uint
		{
			GraphicsWindow = 0xA83F6210,
			ResolutionComboBox = 0xA83F6211,
			GraphicsRestoreDefaultsButton = 0xA83F6212,
			RefreshComboBox = 0xA83F6215,
			FullScreen = 0xA83F6217,
			FullScreenMacText = 0xA83F6218,
			GraphicEffectsSlider = 0xA83F6220,
			GraphicEffectsText = 0xA83F6221,
			EdgeSmoothingSlider = 0xA83F6222,
			EdgeSmoothingText = 0xA83F6223,
			TextureDetailSlider = 0xA83F6224,
			TextureDetailText = 0xA83F6225,
			LightingDetailSlider = 0xA83F6226,
			LightingDetailText = 0xA83F6227,
			TreeDetailSlider = 0xA83F6228,
			TreeDetailText = 0xA83F6229,
			EnableObjectHidingButton = 0xA83F622B,
			AnimationSmoothingButton = 0xA83F622C,
			AdvancedRenderingButton = 0xA83F622D,
			DrawDistanceSlider = 0xA83F622E,
			DrawDistanceText = 0xA83F622F,
			SimDetailSlider = 0xA83F6320,
			SimDetailText = 0xA83F6321,
			HighDetailLotsSlider = 0xA83F6322,
			HighDetailLotsText = 0xA83F6323,
			ReflectionDetailSlider = 0x0A5D6FF0,
			ReflectionDetailText = 0x0A5D7010,
		}

		/// <summary>
		/// ButtonGenre is 2, far outside the 0xA83F629x range of its neighbours, so its value
		/// cannot be derived from them.
		/// </summary>
		private enum MusicSelectIDs : uint
		{
			MusicSelectionWindow = 0xA83F6290,
			ButtonStereo = 0xA83F6291,
			ButtonBuild = 0xA83F6292,
			ButtonBuy = 0xA83F6293,
			ButtonMap = 0xA83F6294,
			ButtonCAS = 0xA83F6295,
			TableSongEntries = 0xA83F6296,
			ButtonPreview = 0xA83F6297,
			WindowSideButtons = 0xA83F6298,
			ItemGridGenre = 0xA83F6299,
			ButtonGenre = 0x00000002,
		}

		/// <summary>
		/// Members take implicit values from 0, so kCAS is 4, kCustom is 5 and kMax is 6, the count
		/// of the entries before it; new types belong before kMax to keep that true.
		/// </summary>
		private enum MusicTypeIndex
		{
			kStereo,
			kBuild,
			kBuy,
			kMap,
			kCAS,
			kCustom,
			kMax,
		}

		private enum NetworkIDs : uint
		{
			NetworkWindow = 0x0C872D80,
			LoginButton = 0x0C885AB0,
			KeepLoggedInButton = 0x0CA19A30,
			PrivacyPolicyButton = 0x0CA2CC10,
			TermsOfServiceButton = 0x0CA2CCA0,
			CrossroadsPrivacyPermissionsButton = 0x0CA2D9B0,
			FacebookSettingsButton = 0x0CAAC890,
			TwitterSettingsButton = 0x0CAAC8A0,
			UsernamecaptionText = 0x0CAABEA0,
			UsernameText = 0x0CAABE90,
			AvatarWindow = 0x0CAABE80,
			AvatarEmptyWindow = 0x0CAAC880,
			ConnectedTNSButton = 0x0CFF3760,
		}

		private enum VideoIDs : uint
		{
			VideoWindow = 0xA83F6270,
			CaptureSmall = 0xA83F6271,
			CaptureMedium = 0xA83F6272,
			CaptureLarge = 0xA83F6273,
			QualityLow = 0xA83F6274,
			QualityMedium = 0xA83F6275,
			QualityHigh = 0xA83F6276,
			QualityUncompressed = 0xA83F6277,
			SoundEnabled = 0xA83F6278,
			SoundDisabled = 0xA83F6279,
			TimeEdit = 0xA83F627A,
			TimeSpinner = 0xA83F627B,
			HideUIEnabled = 0xA83F627C,
			HideUIDisabled = 0xA83F627D,
			VideoRestoreDefaultsButton = 0xA83F627E,
		}

		/// <summary>
		/// Holds one snapshot of the sound page. Being a struct, it is copied on assignment, so
		/// editing a copy leaves the original unchanged, and a default instance has every level at
		/// 0 and every mute flag false.
		/// </summary>
		private struct SoundData
		{
			public uint mAudioQuality, mVoiceLevel, mSoundFXLevel, mMusicLevel, mAmbientLevel;
			public bool mVoiceMute, mSoundFXMute, mMusicMute, mAmbientMute, mFocusMute;
			public uint mAudioOutputMode;
		}

		private struct NetworkData
		{
			public bool mKeepLoggedIn, mReceiveMessages;
		}

		/// <summary>
		/// A default instance has every size, quality and time at 0 and both flags false.
		/// </summary>
		private struct VideoData
		{
			public uint mCaptureSize, mCaptureQuality, mRecordingTime;
			public bool mSoundEnabled, mHideUIEnabled;
		}

		/// <summary>
		/// Each season pairs a uint length with its own enabled flag; the lunar length and phase
		/// are int rather than uint, so combining them with the season lengths needs a cast.
		/// </summary>
		private struct SeasonData
		{
			public uint mSummerLength;
			public bool mSummerEnabled;
			public uint mFallLength;
			public bool mFallEnabled;
			public uint mWinterLength;
			public bool mWinterEnabled;
			public uint mSpringLength;
			public bool mSpringEnabled;
			public bool mIsCelcius;
			public bool mHailEnabled;
			public bool mRainEnabled;
			public bool mSnowEnabled;
			public bool mFogEnabled;
			public bool mLunarCycleEnabled;
			public int mLunarCycleLength;
			public bool mLunarPhaseEnabled;
			public int mLunarPhaseVal;
		}
	}
}
