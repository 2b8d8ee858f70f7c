using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller.CAS;

namespace Sims3.UI.CAS
{
	// Tattoo panel of the facial details sheet. It takes the sheet's tattoo slot, dresses the sim
	// in underwear while it is open (CASUnderwear) and turns the camera and the sim to the body
	// region picked. The region picked last is kept until CAS closes (ResetDefaults).
	public class CASTattoo : CASUnderwear, ICASUINode
	{
		private enum ControlIDs : uint
		{
			FrontButton = 0x09506200,
			BackButton = 0x09506201,
			ArmsButton = 0x09506202,
			LegsButton = 0x09506203
		}

		// In the order of the region buttons: FrontButton + region is the button's ID.
		private enum TattooRegion : uint
		{
			Front,
			Back,
			Arms,
			Legs
		}

		private static Layout sTattooLayout = null;
		internal static CASTattoo gSingleton = null;
		private static TattooRegion sLastRegion = TattooRegion.Front;

		private Button[] mRegionButtons = new Button[4];
		private FadeEffect mFadeEffect;
		private float mFadeTime;
		private CASState mTargetState;

		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CASTattoo", 0);
			sTattooLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			gSingleton = sTattooLayout.GetWindowByExportID(1) as CASTattoo;
		}

		private static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton.Dispose();
				gSingleton = null;
			}
			if (sTattooLayout != null)
			{
				sTattooLayout.Shutdown();
				sTattooLayout.Dispose();
				sTattooLayout = null;
			}
		}

		// CAS calls this when it closes, so the next CAS session starts on the front again.
		public static void ResetDefaults()
		{
			sLastRegion = TattooRegion.Front;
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

			for (uint i = 0; i < mRegionButtons.Length; i++)
			{
				mRegionButtons[i] = GetChildByID((uint)ControlIDs.FrontButton + i, true) as Button;
				mRegionButtons[i].Click += OnRegionButtonClick;
			}

			CASFacialDetails.gSingleton.SetTattooPanel();
			SelectRegion(sLastRegion);
		}

		public override void Dispose()
		{
			CASPuck.CancelSimRotation();
			base.Dispose();
		}

		private void OnRegionButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			SelectRegion((TattooRegion)(sender.ID - (uint)ControlIDs.FrontButton));
			eventArgs.Handled = true;
		}

		private void SelectRegion(TattooRegion region)
		{
			sLastRegion = region;
			for (int i = 0; i < mRegionButtons.Length; i++)
			{
				mRegionButtons[i].Selected = (i == (int)region);
			}

			CASController controller = CASController.Singleton;
			switch (region)
			{
				case TattooRegion.Front:
					controller.SetTopCam(true);
					CASPuck.TryRotateSimTowards(0f);
					break;

				case TattooRegion.Back:
					controller.SetTopCam(true);
					CASPuck.TryRotateSimTowards((float)Math.PI);
					break;

				case TattooRegion.Arms:
					controller.SetHandCam(true);
					CASPuck.TryRotateSimTowards((float)Math.PI * -0.5f);
					break;

				case TattooRegion.Legs:
					controller.SetLegsCam(true);
					CASPuck.TryRotateSimTowards(0f);
					break;
			}
		}

		// The end of a fade out unloads the panel outside its own event; the end of a fade in
		// puts back the duration Activate may have zeroed.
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

		// Runs once the underwear is taken off again (CASUnderwear.StartOuttro).
		protected override void UnloadThis()
		{
			if (UINodeShutdown != null)
			{
				UINodeShutdown(mTargetState);
			}
		}

		#region ICASUINode

		public void SetState(CASState state)
		{
			if (state.mPhysicalState == CASPhysicalState.Tattoos)
			{
				CASController.Singleton.mCurrUINode = this;
				return;
			}

			// Without a fade, or while hidden, no fade end would come to unload the panel.
			if (mFadeEffect == null || !Visible)
			{
				if (UINodeShutdown != null)
				{
					UINodeShutdown(state);
				}
				Unload();
			}
			else
			{
				mTargetState = state;
				StartOuttro();
			}
		}

		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				mFadeEffect.Duration = fastTransition ? 0f : mFadeTime;
			}
			ActivateUnderwear();
		}

		public event UINodeShutdownCallback UINodeShutdown;

		#endregion
	}
}
