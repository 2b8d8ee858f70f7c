using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
	// Tattoo panel of the facial details sheet (CASFacialDetails loads it for the Tattoos state).
	// It shows the sheet's tattoo area in place of the long and short panels while it is open.
	public class CASTattoo : Window, ICASUINode
	{
		private static Layout sTattooLayout = null;
		internal static CASTattoo gSingleton = null;

		private FadeEffect mFadeEffect;
		private float mFadeTime;

		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CASTattoo", 0);
			sTattooLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			gSingleton = sTattooLayout.GetWindowByExportID(1) as CASTattoo;
		}

		private static void Unload()
		{
			gSingleton = null;
			if (sTattooLayout != null)
			{
				sTattooLayout.Shutdown();
				sTattooLayout.Dispose();
				sTattooLayout = null;
			}
		}

		// CAS calls this when it closes; the panel remembers nothing between loads.
		public static void ResetDefaults()
		{
		}

		public CASTattoo(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			foreach (EffectBase effect in EffectList)
			{
				mFadeEffect = effect as FadeEffect;
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;
			base.Init();
			CASFacialDetails.gSingleton.SetTattooPanel();
		}

		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				mFadeEffect.Duration = mFadeTime;
			}
		}

		public void SetState(CASState state)
		{
			if (state.mPhysicalState == CASPhysicalState.Tattoos)
			{
				CASController.Singleton.mCurrUINode = this;
				return;
			}
			if (UINodeShutdown != null)
			{
				UINodeShutdown(state);
			}
			// Moving to another panel of the facial details sheet unloads at once rather than
			// fading out.
			bool doFade = true;
			switch (state.mPhysicalState)
			{
				case CASPhysicalState.HeadAndEars:
				case CASPhysicalState.Eyes:
				case CASPhysicalState.Mouth:
				case CASPhysicalState.Nose:
				case CASPhysicalState.Jaw:
				case CASPhysicalState.Moles:
				case CASPhysicalState.Makeup:
					doFade = false;
					break;
			}
			if (mFadeEffect == null || !doFade || !Visible)
			{
				Unload();
			}
			else
			{
				Visible = false;
			}
		}

		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				mFadeEffect.Duration = fastTransition ? 0f : mFadeTime;
			}
			Visible = true;
		}

		public event UINodeShutdownCallback UINodeShutdown;
	}
}
