/*
 * Wraps a native message dialog window. Type, text and auto-modal flag are stored as properties on
 * the window handle, and SelectionMade subscribes through UIManager by event id. Create only wraps
 * an existing handle.
 */
namespace Sims3.UI
{
	public class MessageDialog : Dialog
	{
		public enum MessageDialogTypes : uint
		{
			OK = 1u,
			OKCancel,
			YesNo,
			YesNoCancel,
			Custom
		}

		public enum MessageDialogResults : uint
		{
			OK,
			Yes,
			No,
			Cancel
		}

		public enum MessageDialogEvents : uint
		{
			kEventMessageDialogSelectionMade = 2404192897u
		}

		protected enum PropertyID : uint
		{
			kPropMessageDialogType = 4005740544u,
			kPropMessageDialogText = 4005740545u,
			kPropMessageDialogAutoModal = 4005740562u
		}

		internal const uint ClassId = 1865951275u;

		/// <summary>
		/// Add and remove register the handler with UIManager under the
		/// kEventMessageDialogSelectionMade id, not in a managed field.
		/// </summary>
		public event UIEventHandler<UIDialogFinishedEventArgs> SelectionMade
		{
			add
			{
				UIManager.RegisterEvent(this, 2404192897u, value);
			}
			remove
			{
				UIManager.DeRegisterEvent(this, 2404192897u, value);
			}
		}

		public MessageDialogTypes MessageDialogType
		{
			get
			{
				return (MessageDialogTypes)UIManager.GetUInt32Property(base.WinHandle, 4005740544u);
			}
			set
			{
				UIManager.SetUInt32Property(base.WinHandle, 4005740544u, (uint)value);
			}
		}

		public string MessageText
		{
			get
			{
				return UIManager.GetStringProperty(base.WinHandle, 4005740545u);
			}
			set
			{
				UIManager.SetStringProperty(base.WinHandle, 4005740545u, value);
			}
		}

		public bool AutoModal
		{
			get
			{
				// Stored as a uint: any non-zero value reads as true, and writes use 1 or 0.
				return UIManager.GetUInt32Property(base.WinHandle, 4005740562u) != 0;
			}
			set
			{
				UIManager.SetUInt32Property(base.WinHandle, 4005740562u, (uint)(value ? 1 : 0));
			}
		}

		protected internal MessageDialog(uint winHandle)
			: base(winHandle)
		{
		}

		internal static MessageDialog Create(uint winHandle)
		{
			return new MessageDialog(winHandle);
		}
	}
}
