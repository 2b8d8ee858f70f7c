/*
 * Holds the one static IResponder that other code reaches through Instance, for example for the
 * clock-speed model that ModalDialog uses, and lists game sub-states.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public sealed class Responder
	{
		private static IResponder mResponder;

		public static IResponder Instance
		{
			get
			{
				return Responder.mResponder;
			}
			set
			{
				Responder.mResponder = value;
			}
		}

		public enum GameSubState
		{
			LiveMode,
			BuildMode,
			BuyMode,
			CASFullMode,
			CASDresserMode,
			CASMirrorMode,
			CASTattooMode,
			CASStylistMode,
			CASTackMode,
			CASCollarMode,
			CASSurgeryFaceMode,
			CASSurgeryBodyMode,
			ShoppingMode,
			CareerSelectionMode,
			EditTown,
			PlayFlow,
			BluePrint,
			/// <summary>
			/// Count follows the last real sub-state, and None is placed after Count.
			/// </summary>
			Count,
			None
		}
	}
}
