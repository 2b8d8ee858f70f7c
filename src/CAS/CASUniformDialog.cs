/*
 * Dialog for saving the current outfit as a uniform under a given title, with a bitmask choosing
 * which parts go in. BuildWindow shows one toggle button for each worn body type and four fixed
 * buttons for non-part components. Each toggle sets or clears one bit: bits 0 to 59 are body type
 * values and bits 60 to 63 are the non-part components. Save passes the title and mask to the
 * model, and Save or Cancel both queue a simulator task that unloads the layout.
 */
using System.Collections.Generic;

using Sims3.Gameplay.UI;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
	public class CASUniformDialog : Dialog
	{
		public CASUniformDialog(uint winHandle)
			: base(winHandle)
		{
		}

		public static CASUniformDialog Singleton
		{
			get
			{
				return gSingleton;
			}
		}

		/// <summary>
		/// The title must be set before BuildWindow, because Save_Click passes it later.
		/// </summary>
		internal static void Load(string title)
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASSaveUniform", 0);
			sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.Dialogs);

			gSingleton = sLayout.GetWindowByExportID(1) as CASUniformDialog;
			gSingleton.mTitle = title;

			gSingleton.BuildWindow();
		}

		private void BuildWindow()
		{
			mCASLogic = Responder.Instance.CASModel;


			mSaveBtn = GetChildByID((uint)CASUniformDialog.ControlIDs.SaveButton, true) as Button;
			mSaveBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(Save_Click);


			mCancelBtn = GetChildByID((uint)CASUniformDialog.ControlIDs.CancelButton, true) as Button;
			mCancelBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(Cancel_Click);


			uint buttonId, btnId;
			// The non-part buttons sit at consecutive IDs from FirstComponentButton, so button i
			// maps to bit 60 + i in NonPartComponent_Click.
			for (buttonId = 0; buttonId < this.kNumNonPartComponents; buttonId++)
			{
				mNonPartButtons[buttonId] = GetChildByID(buttonId + 2880154384u, true) as Button;
				mNonPartButtons[buttonId].Click += new UIEventHandler<UIButtonClickEventArgs>(NonPartComponent_Click);
			}


			uint buttonIndex = 0;

			int bodyTypesCount = 60;
			List<BodyTypes> body_types = new List<BodyTypes>();

			// Worn body types get part buttons in order from FirstPartButton, and mBodyTypes
			// records which type each button holds. Example: if only types 3 and 7 are worn, the
			// buttons at offsets 0 and 1 map to them, and bits 3 and 7 are set.
			for (btnId = 0; btnId < bodyTypesCount; btnId++)
			{
				BodyTypes bodyType = (BodyTypes)btnId;

				ulong comp = 0x1UL << (int)bodyType;

				if (mCASLogic.GetWornParts(bodyType).Count != 0)
				{
					Button partButton = GetChildByID(buttonIndex + 2880151808u, true) as Button;
					partButton.Click += new UIEventHandler<UIButtonClickEventArgs>(BodyType_Click);
					Text parent = partButton.Parent as Text;
					parent.Visible = true;
					parent.Caption = bodyType.ToString();
					mPartButtons.Add(partButton);
					body_types.Add(bodyType);

					buttonIndex++;
					// Ear tips and ponytail tip or scrunchie start unselected with their bit
					// cleared; every other worn part starts selected and included.
					switch (bodyType)
					{
						case BodyTypes.EarTipL:
						case BodyTypes.EarTipR:
						case BodyTypes.PonytailHairTip:
						case BodyTypes.PonytailScrunchie:
							partButton.Selected = false;
							break;
						default:
							mComponents |= comp;
							partButton.Selected = true;
							break;
					}
				}
			}

			mBodyTypes = body_types.ToArray();
		}

		/// <summary>
		/// Sets or clears bit index in mComponents; index runs from 0 to 63, since non-part bits go
		/// up to 60 + 3.
		/// </summary>
		private void SetFlag(int index, bool value)
		{
			ulong bit = (ulong)(0x1L << index);

			if (value)
			{
				mComponents |= bit;
			}
			else
			{
				mComponents &= ~bit;
			}
		}

		private void Save_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mCASLogic.RequestSaveUniform(mTitle, mComponents);
			this.LaunchUnload();
		}

		private void Cancel_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.LaunchUnload();
		}

		private void BodyType_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The button's offset from FirstPartButton indexes mBodyTypes, the same order
			// BuildWindow used to assign the IDs.
			uint index = sender.ID - 2880151808u;
			SetFlag((int)this.mBodyTypes[index], eventArgs.ButtonSelected);
		}

		private void NonPartComponent_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			uint index = sender.ID - 2880154384u;
			SetFlag((int)index + 60, eventArgs.ButtonSelected);
		}

		/// <summary>
		/// The unload is deferred to a simulator task, not run inside the click handler that
		/// belongs to this layout.
		/// </summary>
		private void LaunchUnload()
		{
			CASUniformDialog.UnloadTask task = new CASUniformDialog.UnloadTask();
			Sims3.SimIFace.Simulator.AddObject(task);
		}

		private static void Unload()
		{
			if (CASUniformDialog.gSingleton != null)
			{
				CASUniformDialog.gSingleton = null;
			}
			if (CASUniformDialog.sLayout != null)
			{
				CASUniformDialog.sLayout.Shutdown();
				CASUniformDialog.sLayout.Dispose();
				CASUniformDialog.sLayout = null;
			}
		}

		private enum ControlIDs : uint
		{
			SaveButton = 2880154368u,
			CancelButton = 2880154369u,
			FirstComponentButton = 2880154384u,
			BodyShapeButton = 2880154384u,
			FacialBlendsButton,
			SkinToneButton,
			HairToneButton,

			FirstPartButton = 2880151808u,
			LastPartButton = 2880151835u
		}

		public sealed class UnloadTask : Sims3.SimIFace.Task
		{
			/// <summary>
			/// Unloads the dialog, then destroys its own simulator object so it runs only once.
			/// </summary>
			public override void Simulate()
			{
				CASUniformDialog.Unload();
				Sims3.SimIFace.Simulator.DestroyObject(base.ObjectId);
			}
		}

		private static Layout sLayout;
		internal static CASUniformDialog gSingleton = null;

		private ICASModel mCASLogic;
		private Button mSaveBtn;
		private Button mCancelBtn;

		private BodyTypes[] mBodyTypes;

		private Button[] mNonPartButtons = new Button[4];

		private List<Button> mPartButtons = new List<Button>();
		private ulong mComponents;

		private string mTitle;

		private int kNumNonPartComponents = 4;
	}
}
