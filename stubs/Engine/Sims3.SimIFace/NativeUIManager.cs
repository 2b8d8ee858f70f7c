// Stand-in for the host: the native UI manager. Windows, layouts, effects, drawables and images
// live in memory under stable numeric handles; layouts are read from the plain layout files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace Sims3.SimIFace
{
	public class NativeUIManager : IUIManager
	{
		// The class IDs of the UI's wrapper map (UIManager.InitInstancePools).
		private static readonly Dictionary<string, uint> kClassIds = new Dictionary<string, uint>
		{
			{ "Window", 0x4EC19AD8 }, { "Button", 0xEEEED8C3 }, { "Text", 0x6F15D11B }, { "TextEdit", 0x6F4270F0 },
			{ "Scrollbar", 0x8EF3E36D }, { "Dialog", 0x0F0B8A73 }, { "MessageDialog", 0x6F37E92B }, { "Slider", 0x2F00DAB3 },
			{ "Spinner", 0x4F0624B3 }, { "ComboBox", 0xAF550D4B }, { "Grid", 0x6F1EE0A6 }, { "SceneMgrWindow", 0x0396200B }
		};

		private const uint kPropFlags = 0xEEC1B000, kPropID = 0xEEC1B001, kPropCommandID = 0xEEC1B002, kPropArea = 0xEEC1B005;
		private const uint kPropCaption = 0xEEC1B00A, kPropCustomControlID = 0x03AA2000, kPropCustomControlFlags = 0x03AA2001, kDisposeOnDetach = 0x1, kPropButtonState = 0xEEC1D001;
		private const uint kPropButtonType = 0xEEC1D003, kPropButtonGroup = 0xEEC1D005, kButtonToggle = 2, kButtonRadio = 3;
		private const uint kPropGridColumns = 0xEEC2B00E, kPropGridRows = 0xEEC2B00F, kPropSliderValue = 0xEEC1E001;
		private const uint kFlagVisible = 0x1, kFlagEnabled = 0x2, kFlagIgnoreMouse = 0x10, kButtonSelected = 0x4;
		private const uint kEventMouseDown = 0x06, kEventMouseUp = 0x07, kEventMouseMove = 0x08, kEventTick = 0x0C, kEventAttach = 0x10, kEventDetach = 0x11, kEventTriggerDown = 0x18, kEventTriggerUp = 0x19, kEventFocusAcquired = 0x1A, kEventVisibilityChange = 0x21;
		private const uint kEventFadeFinished = 0x10002, kEventEffectFinished = 0x10003;
		private const uint kEventPreLoad = 0x036997E5, kEventLoad = 0x036997E6, kEventClick = 0x287259F6;
		private const uint kEventTextChange = 0x9B1552D8, kEventTextValidate = 0x9B1552DA, kEventTextAccept = 0x16, kEventSliderChange = 0xEF00A884, kEventComboChange = 0x4F13B7E8;
		private const uint kEventGridSelection = 0x9A1552D2, kEventGridClick = 0x9A1552D3;
		private const uint kPropGridGutter = 0xEEC2B001, kPropGridColumnWidth = 0xEEC2B00C, kPropGridRowHeight = 0xEEC2B00D;
		private const uint kMainWindowID = 0x0, kSceneWindowID = 0x034B248B, kTopWindowID = 0x0372D500;
		private const uint kFadeEffect = 0, kCellArea = 5, kMouseLeft = 1000, kMouseRight = 1002, kPropEffectDuration = 0x4F2B0000;

		private class Node
		{
			public uint Handle;
			public uint ClassId;
			public uint Refs;
			public Node Parent;
			public List<Node> Children = new List<Node>();
			public Dictionary<uint, object> Props = new Dictionary<uint, object>();
			public HashSet<uint> Events = new HashSet<uint>();
			public List<uint> Effects = new List<uint>();
			public List<string> Items = new List<string>();
			public Dictionary<uint, string> Designed = new Dictionary<uint, string>();
			public Dictionary<uint, Delegate> Setters = new Dictionary<uint, Delegate>();
			public int Selection = -1;
			public Dictionary<long, uint> CellWindows = new Dictionary<long, uint>();
			public Dictionary<long, object> Cells = new Dictionary<long, object>();
			public List<long> Selected = new List<long>();
			public int FirstColumn, FirstRow;
			public int ExportID = -1;
			public bool IsWindow;
			public bool Sized;
			public UIDrawableType? Drawable;
			public List<UIDrawableType> Parts = new List<UIDrawableType>();
		}

		private class Hook
		{
			public uint Window;
			public bool Active = true;
		}

		private readonly Dictionary<uint, Node> mNodes = new Dictionary<uint, Node>();
		private readonly Dictionary<uint, List<Node>> mLayouts = new Dictionary<uint, List<Node>>();
		private readonly Dictionary<uint, Hook> mHooks = new Dictionary<uint, Hook>();
		private readonly Dictionary<ulong, string> mLayoutFiles = new Dictionary<ulong, string>();
		private readonly Dictionary<string, uint> mCustomControlIds = new Dictionary<string, uint>();
		private readonly Dictionary<uint, uint> mFocus = new Dictionary<uint, uint>();
		private readonly List<uint> mModal = new List<uint>();
		private readonly List<KeyValuePair<uint, uint>> mPending = new List<KeyValuePair<uint, uint>>();
		// What the UI lets go of, and what its finalizers ask from another thread: done between frames.
		private readonly ConcurrentQueue<Action> mDeferred = new ConcurrentQueue<Action>();
		private uint mNextHandle = 1;
		private Node mMain;
		private UIEventCallback mEventCallback;
		private UIWindowShutdownCallback mWindowShutdownCallback;
		private UIResolutionChangedCallback mResolutionChangedCallback;
		private UIInGameStoreCallback mInGameStoreCallback;
		private Vector2 mCursor = new Vector2(-1f, -1f);
		private uint mCapture;

		// The host's answer under a name, for what only the engine knows (null: none given).
		public Func<string, Type, object> HostAnswer;

		public NativeUIManager(string dataFolder)
		{
			string layouts = Path.Combine(dataFolder, "Layouts");
			if (Directory.Exists(layouts))
			{
				foreach (string file in Directory.GetFiles(layouts, "*.xml"))
				{
					mLayoutFiles[ResourceUtils.HashString64(Path.GetFileNameWithoutExtension(file))] = file;
				}
			}
			string customControls = Path.Combine(dataFolder, "Data", "CustomControls.xml");
			if (File.Exists(customControls))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(customControls);
				foreach (XmlElement element in doc.GetElementsByTagName("CustomControl"))
				{
					mCustomControlIds[element.GetAttribute("typeName")] = Convert.ToUInt32(element.GetAttribute("typeID"), 16);
				}
			}
			mMain = NewWindow("Window", kMainWindowID);
		}

		// ---- Host side: frames and input, as the game's native UI sends them ----

		// One frame: every ready task once, then finished effects, then Tick to the windows that asked, oldest first.
		public void RunFrame()
		{
			Action deferred;
			while (mDeferred.TryDequeue(out deferred))
			{
				deferred();
			}
			Simulator.RunFrame();
			List<KeyValuePair<uint, uint>> pending = new List<KeyValuePair<uint, uint>>(mPending);
			mPending.Clear();
			foreach (KeyValuePair<uint, uint> item in pending)
			{
				Send(item.Key, item.Value, 0, 0, 0, 0, null);
			}
			List<uint> handles = new List<uint>(mNodes.Keys);
			handles.Sort();
			foreach (uint handle in handles)
			{
				Node node;
				if (mNodes.TryGetValue(handle, out node) && node.IsWindow && node.Events.Contains(kEventTick))
				{
					Send(handle, kEventTick, 0, 0, 0, 0, null);
				}
			}
		}

		// A call from outside the turn (the finalizers' thread), done at the start of the next frame.
		public void Defer(Action call)
		{
			mDeferred.Enqueue(call);
		}

		public bool Click(uint id)
		{
			return Click(0, id, null);
		}

		// A click on the control with that ID inside the window with parentId (if not 0) and under
		// the point (if given).
		public bool Click(uint parentId, uint id, Vector2? position)
		{
			Node button = Find(parentId, id, position);
			if (button == null)
			{
				return false;
			}
			// A toggle flips its Selected bit; a radio button takes it from the others of its group.
			uint state = Get<uint>(button, kPropButtonState);
			if (Get<uint>(button, kPropButtonType) == kButtonToggle)
			{
				button.Props[kPropButtonState] = state ^ kButtonSelected;
			}
			else if (Get<uint>(button, kPropButtonType) == kButtonRadio && button.Parent != null)
			{
				foreach (Node other in button.Parent.Children)
				{
					if (Get<uint>(other, kPropButtonType) == kButtonRadio && Get<uint>(other, kPropButtonGroup) == Get<uint>(button, kPropButtonGroup))
					{
						other.Props[kPropButtonState] = Get<uint>(other, kPropButtonState) & ~kButtonSelected;
					}
				}
				button.Props[kPropButtonState] = state | kButtonSelected;
			}
			uint selected = (Get<uint>(button, kPropButtonState) & kButtonSelected) != 0 ? 1u : 0u;
			Send(button.Handle, kEventClick, (int)id, (int)Get<uint>(button, kPropCommandID), (int)selected, 0, null);
			return true;
		}

		// A message of the engine's store and online services, through the store callback.
		public bool StoreMessage(int messageId, string text)
		{
			if (mInGameStoreCallback == null)
			{
				return false;
			}
			mInGameStoreCallback(messageId, text);
			return true;
		}

		// A field still disabled (showing its hint) is clicked into first, as the player does before typing.
		public bool Type(uint id, string text)
		{
			Node edit = Find(id);
			if (edit == null)
			{
				// A disabled edit (a hint until it is clicked) is clicked into first.
				edit = FindIn(mMain, n => n.IsWindow && Get<uint>(n, kPropID) == id);
				if (edit == null)
				{
					return false;
				}
				Send(edit.Handle, kEventMouseDown, (int)kMouseLeft, 0, 0, 0, null);
			}
			if (!Validate(edit, text))
			{
				return false;
			}
			edit.Props[kPropCaption] = text;
			Send(edit.Handle, kEventTextChange, (int)id, text.Length, 0, 0, text);
			return true;
		}

		// Enter pressed in a text edit accepts its text.
		public bool Enter(uint id)
		{
			Node edit = Find(id);
			if (edit == null)
			{
				return false;
			}
			Send(edit.Handle, kEventTextAccept, (int)id, 0, 0, 0, null);
			return true;
		}

		public bool Pick(uint id, int index)
		{
			Node node = Find(id);
			while (node != null && node.ClassId != kClassIds["ComboBox"] && node.ClassId != kClassIds["Grid"])
			{
				node = FindIn(node, n => n.ClassId == kClassIds["ComboBox"] || n.ClassId == kClassIds["Grid"]);
			}
			if (node == null)
			{
				return false;
			}
			if (node.ClassId == kClassIds["ComboBox"])
			{
				node.Selection = index;
				Send(node.Handle, kEventComboChange, (int)Get<uint>(node, kPropID), index, 0, 0, null);
				return true;
			}
			int columns = Math.Max(1, (int)Get<uint>(node, kPropGridColumns));
			int column = index % columns, row = index / columns;
			node.Selected.Clear();
			node.Selected.Add(Cell(column, row));
			Send(node.Handle, kEventGridSelection, (int)Get<uint>(node, kPropID), index, 0, 0, null);
			Send(node.Handle, kEventGridClick, column, row, (int)kCellArea, kMouseLeft, null);
			// The button comes up over the middle of the cell.
			Rect gutter = Get<Rect>(node, kPropGridGutter);
			float width = Get<float>(node, kPropGridColumnWidth), height = Get<float>(node, kPropGridRowHeight);
			Vector2 point = new Vector2(gutter.TopLeft.x + (column - node.FirstColumn + 0.5f) * width, gutter.TopLeft.y + (row - node.FirstRow + 0.5f) * height);
			Send(node, kEventMouseUp, node, (int)kMouseLeft, 0, 0, point.x, null, point.y);
			return true;
		}

		public bool Slide(uint parentId, uint id, int value)
		{
			Node slider = Find(parentId, id, null);
			if (slider == null)
			{
				return false;
			}
			int old = (int)Get<uint>(slider, kPropSliderValue);
			slider.Props[kPropSliderValue] = (uint)value;
			Send(slider.Handle, kEventSliderChange, (int)id, old, value, 0, null);
			return true;
		}

		// The left (or right) mouse button goes down or up (or the mouse moves) over the control with
		// that ID (inside the window with parentId, if not 0; under the point, if one is given, where the
		// cursor goes; moved without one, over its middle); a window that holds the mouse capture gets it wherever it is.
		public bool Mouse(uint parentId, uint id, uint eventType, bool right, Vector2? position)
		{
			// The mouse moves over a disabled control too (its tooltip shows).
			Node over = Find(parentId, id, position, eventType == kEventMouseMove);
			Node node = (mCapture != 0 ? NodeOf(mCapture) : null) ?? over;
			if (position != null || over != null && eventType == kEventMouseMove)
			{
				mCursor = position ?? GetPhysicalArea(over.Handle).Center();
			}
			if (node == null || mEventCallback == null || !node.Events.Contains(eventType))
			{
				return node != null;
			}
			// The pointer comes over the control first: it takes the mouse focus.
			Send(node, kEventFocusAcquired, node, 0, 0, 0, 0f, null);
			Vector2 at = position ?? Vector2.Zero;
			bool result = false;
			mEventCallback(Give(node), eventType, Give(node), 0, (int)(right ? kMouseRight : kMouseLeft), 0, 0, at.x, at.y, 0f, 0f, ref result, null);
			return true;
		}

		// A key pressed and let go: the trigger goes down, then up; each goes to the newest active hook,
		// the modal window's first.
		public bool Trigger(uint code)
		{
			bool down = Trigger(code, kEventTriggerDown);
			return Trigger(code, kEventTriggerUp) || down;
		}

		private bool Trigger(uint code, uint eventType)
		{
			List<uint> handles = new List<uint>(mHooks.Keys);
			handles.Sort();
			handles.Reverse();
			uint modal = mModal.Count > 0 ? mModal[mModal.Count - 1] : 0;
			if (modal != 0)
			{
				handles.Sort((a, b) => (mHooks[b].Window == modal ? 1 : 0) - (mHooks[a].Window == modal ? 1 : 0));
			}
			foreach (uint handle in handles)
			{
				Hook hook;
				if (mHooks.TryGetValue(handle, out hook) && hook.Active && mNodes.ContainsKey(hook.Window)
					&& Send(hook.Window, eventType, 0, (int)code, 0, 0, null))
				{
					return true;
				}
			}
			return false;
		}

		// The visible window tree as text: class, ID, caption, how much a fill fills, a slider's value, whether disabled or selected, and the object it follows (empty plain windows left out).
		public string Screen()
		{
			StringBuilder text = new StringBuilder();
			Print(mMain, 0, text);
			return text.ToString();
		}

		private void Print(Node node, int depth, StringBuilder text)
		{
			if ((Get<uint>(node, kPropFlags) & kFlagVisible) == 0)
			{
				return;
			}
			StringBuilder children = new StringBuilder();
			foreach (Node child in node.Children)
			{
				Print(child, depth + 1, children);
			}
			string name = "Window";
			foreach (KeyValuePair<string, uint> pair in kClassIds)
			{
				if (pair.Value == node.ClassId)
				{
					name = pair.Key;
				}
			}
			uint custom = Get<uint>(node, kPropCustomControlID);
			foreach (KeyValuePair<string, uint> pair in mCustomControlIds)
			{
				if (pair.Value == custom && custom != 0)
				{
					name = pair.Key.Substring(pair.Key.LastIndexOfAny(new char[] { '.', '+' }) + 1);
				}
			}
			string caption = Get<string>(node, kPropCaption);
			// A bar's fill keeps the bar's height (or width) and fills part of its width (or height).
			Rect area = Get<Rect>(node, kPropArea), whole = Get<Rect>(node.Parent, kPropArea);
			float? fill = area.Height == whole.Height && whole.Width > 0f ? area.Width / whole.Width : area.Width == whole.Width && whole.Height > 0f ? area.Height / whole.Height : (float?)null;
			fill = name == "Window" && string.IsNullOrEmpty(caption) && children.Length == 0 && node.Sized ? fill : null;
			if (name == "Window" && string.IsNullOrEmpty(caption) && children.Length == 0 && fill == null)
			{
				return;
			}
			text.Append(' ', depth * 2).Append(name).Append(" 0x").Append(Get<uint>(node, kPropID).ToString("X"));
			if (!string.IsNullOrEmpty(caption))
			{
				text.Append(" \"").Append(caption).Append('"');
			}
			if (fill != null)
			{
				text.Append(" [filled ").Append(Math.Round(100f * fill.Value)).Append("%]");
			}
			if (node.ClassId == kClassIds["Slider"])
			{
				text.Append(" = ").Append((int)Get<uint>(node, kPropSliderValue));
			}
			if ((Get<uint>(node, kPropFlags) & kFlagEnabled) == 0)
			{
				text.Append(" [disabled]");
			}
			if ((Get<uint>(node, kPropButtonState) & kButtonSelected) != 0)
			{
				text.Append(" [selected]");
			}
			ObjectGuid attachedTo;
			if (World.WinGetAttachedObj(node.Handle, out attachedTo))
			{
				text.Append(" [on ").Append(attachedTo).Append(']');
			}
			text.Append('\n').Append(children);
		}

		// The newest visible, enabled (or, disabledToo, any) window with that control ID, in the modal window only while one is up.
		private Node Find(uint id, bool disabledToo = false)
		{
			Predicate<Node> match = n => n.IsWindow && Get<uint>(n, kPropID) == id && (disabledToo || (Get<uint>(n, kPropFlags) & kFlagEnabled) != 0);
			Node modal = Modal();
			return FindIn(modal ?? mMain, match);
		}

		// The newest visible control with that ID inside the newest window with parentId (if not 0; else
		// in the modal dialog only, while one is up) and under the point (if given).
		private Node Find(uint parentId, uint id, Vector2? position, bool disabledToo = false)
		{
			if (parentId == 0 && position == null)
			{
				return Find(id, disabledToo);
			}
			Predicate<Node> match = n => n.IsWindow && Get<uint>(n, kPropID) == id && (disabledToo || (Get<uint>(n, kPropFlags) & kFlagEnabled) != 0)
				&& (position == null || GetPhysicalArea(n.Handle).Contains(position.Value));
			if (parentId != 0)
			{
				Node parent = Find(parentId);
				return parent != null ? FindIn(parent, match) : null;
			}
			Node modal = Modal();
			return FindIn(modal ?? mMain, match);
		}

		// The modal dialog that is up: the newest visible one of those begun (a progress dialog stays hidden).
		private Node Modal()
		{
			for (int i = mModal.Count - 1; i >= 0; i--)
			{
				Node modal = NodeOf(mModal[i]);
				if ((Get<uint>(modal, kPropFlags) & kFlagVisible) != 0)
				{
					return modal;
				}
			}
			return null;
		}

		private Node FindIn(Node parent, Predicate<Node> match)
		{
			for (int i = parent.Children.Count - 1; i >= 0; i--)
			{
				Node child = parent.Children[i];
				if ((Get<uint>(child, kPropFlags) & kFlagVisible) == 0)
				{
					continue;
				}
				Node found = FindIn(child, match);
				if (found != null)
				{
					return found;
				}
				if (match(child))
				{
					return child;
				}
			}
			return null;
		}

		// Calls the UI's event callback with fresh references, as the native side does.
		private bool Send(uint handle, uint eventType, int arg1, int arg2, int arg3, float f1, string text)
		{
			Node node = NodeOf(handle);
			return node != null && Send(node, eventType, node, arg1, arg2, arg3, f1, text);
		}

		private bool Send(Node target, uint eventType, Node source, int arg1, int arg2, int arg3, float f1, string text, float f2 = 0f)
		{
			if (mEventCallback == null || !target.Events.Contains(eventType))
			{
				return false;
			}
			bool result = false;
			return mEventCallback(Give(target), eventType, Give(source), 0, arg1, arg2, arg3, f1, f2, 0f, 0f, ref result, text);
		}

		// The edit's validate handlers see the text first; text that they refuse is not typed.
		private bool Validate(Node edit, string text)
		{
			bool result = true;
			if (mEventCallback != null && edit.Events.Contains(kEventTextValidate))
			{
				mEventCallback(Give(edit), kEventTextValidate, Give(edit), 0, text.Length, 0, 0, 0f, 0f, 0f, 0f, ref result, text);
			}
			return result;
		}

		// ---- Windows and handles ----

		private uint Give(Node node)
		{
			node.Refs++;
			return node.Handle;
		}

		private uint Give(uint handle)
		{
			Node node;
			return handle != 0 && mNodes.TryGetValue(handle, out node) ? Give(node) : 0;
		}

		private Node NewNode(uint classId)
		{
			Node node = new Node();
			node.Handle = mNextHandle++;
			node.ClassId = classId;
			mNodes[node.Handle] = node;
			return node;
		}

		private Node NewWindow(string className, uint id)
		{
			Node node = NewNode(kClassIds.ContainsKey(className) ? kClassIds[className] : kClassIds["Window"]);
			node.IsWindow = true;
			node.Props[kPropID] = id;
			node.Props[kPropFlags] = kFlagVisible | kFlagEnabled;
			node.Props[kPropArea] = new Rect(0f, 0f, 1024f, 768f);
			return node;
		}

		private T Get<T>(Node node, uint propID)
		{
			object value;
			return node != null && node.Props.TryGetValue(propID, out value) && value is T ? (T)value : default(T);
		}

		private Node NodeOf(uint handle)
		{
			Node node;
			mNodes.TryGetValue(handle, out node);
			return node;
		}

		private bool IsAttached(Node node)
		{
			while (node != null && node != mMain)
			{
				node = node.Parent;
			}
			return node == mMain;
		}

		private void Attach(Node parent, Node child)
		{
			Attach(parent, new List<Node> { child });
		}

		// The windows join the parent together, then hear Attach: each one's Init sees the others there.
		private void Attach(Node parent, List<Node> children)
		{
			foreach (Node child in children)
			{
				if (child.Parent != null)
				{
					child.Parent.Children.Remove(child);
				}
				child.Parent = parent;
				parent.Children.Add(child);
			}
			if (IsAttached(parent))
			{
				foreach (Node child in children)
				{
					Walk(child, n => Send(n, kEventAttach, n, 0, 0, 0, 0f, null));
				}
			}
		}

		private void Detach(Node child)
		{
			if (child.Parent == null)
			{
				return;
			}
			bool attached = IsAttached(child);
			child.Parent.Children.Remove(child);
			child.Parent = null;
			if (attached)
			{
				Walk(child, n => Send(n, kEventDetach, n, 0, 0, 0, 0f, null));
			}
		}

		private void Walk(Node node, Action<Node> action)
		{
			foreach (Node child in new List<Node>(node.Children))
			{
				Walk(child, action);
			}
			action(node);
		}

		private void Destroy(Node node)
		{
			Detach(node);
			Walk(node, n =>
			{
				mNodes.Remove(n.Handle);
				if (mWindowShutdownCallback != null)
				{
					mWindowShutdownCallback(n.Handle);
				}
			});
		}

		private Node FindByID(Node parent, uint id, bool recursive)
		{
			foreach (Node child in parent.Children)
			{
				if (Get<uint>(child, kPropID) == id)
				{
					return child;
				}
			}
			if (recursive)
			{
				foreach (Node child in parent.Children)
				{
					Node found = FindByID(child, id, true);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		// ---- Layout files ----

		private uint Load(ResourceKey key, Node parent)
		{
			string file;
			if (!mLayoutFiles.TryGetValue(key.InstanceId, out file))
			{
				return 0;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			List<Node> roots = new List<Node>();
			List<Node> customControls = new List<Node>();
			foreach (XmlNode xml in doc.DocumentElement.ChildNodes)
			{
				if (xml is XmlElement)
				{
					roots.Add(Build((XmlElement)xml, customControls));
				}
			}
			uint layout = NewNode(0).Handle;
			mLayouts[layout] = roots;
			foreach (Node control in customControls)
			{
				Send(mMain, kEventPreLoad, control, 0, 0, 0, 0f, null);
			}
			foreach (Node control in customControls)
			{
				Send(mMain, kEventLoad, control, 0, 0, 0, 0f, null);
			}
			// Then each control takes the values the layout gives its designer properties, and the layout
			// joins its window: the controls' Init runs as they are attached.
			foreach (Node control in customControls)
			{
				foreach (KeyValuePair<uint, string> property in control.Designed)
				{
					Delegate setter;
					if (control.Setters.TryGetValue(property.Key, out setter))
					{
						setter.DynamicInvoke(PropertyValue(setter.Method.GetParameters()[0].ParameterType, property.Value));
					}
				}
			}
			if (parent != null)
			{
				Attach(parent, roots);
			}
			return layout;
		}

		// A window element: class (one of the wrapper classes), control (a custom control's type name),
		// id, export, caption, tooltip, visible, enabled, selected, buttonType (Toggle, Radio) and group,
		// area ("left top right bottom"), drawable (and the types of a multi drawable's parts),
		// columns and rows (grids), and child windows, Effect elements (type), Item elements (combo boxes) and
		// Property elements (id, value: a custom control's designer property).
		private Node Build(XmlElement xml, List<Node> customControls)
		{
			Node node = NewWindow(xml.HasAttribute("class") ? xml.GetAttribute("class") : "Window", Number(xml.GetAttribute("id")));
			if (xml.HasAttribute("export"))
			{
				node.ExportID = (int)Number(xml.GetAttribute("export"));
			}
			if (xml.HasAttribute("caption"))
			{
				node.Props[kPropCaption] = xml.GetAttribute("caption");
			}
			if (xml.HasAttribute("tooltip"))
			{
				node.Props[0xEEC1B00F] = xml.GetAttribute("tooltip");
			}
			node.Props[kPropArea] = new Rect(0f, 0f, 0f, 0f);
			uint flags = (xml.GetAttribute("visible") == "false" ? 0 : kFlagVisible) | (xml.GetAttribute("enabled") == "false" ? 0 : kFlagEnabled);
			node.Props[kPropFlags] = flags;
			node.Props[kPropButtonState] = xml.GetAttribute("selected") == "true" ? kButtonSelected : 0u;
			if (xml.HasAttribute("area"))
			{
				string[] parts = xml.GetAttribute("area").Split(' ');
				node.Props[kPropArea] = new Rect(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture),
					float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
			}
			if (xml.HasAttribute("buttonType"))
			{
				node.Props[kPropButtonType] = xml.GetAttribute("buttonType") == "Toggle" ? kButtonToggle : xml.GetAttribute("buttonType") == "Radio" ? kButtonRadio : 1u;
				node.Props[kPropButtonGroup] = Number(xml.GetAttribute("group"));
			}
			if (xml.HasAttribute("drawable"))
			{
				node.Drawable = (UIDrawableType)Enum.Parse(typeof(UIDrawableType), "k" + xml.GetAttribute("drawable") + "Drawable");
			}
			foreach (string part in xml.GetAttribute("parts").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				node.Parts.Add((UIDrawableType)Enum.Parse(typeof(UIDrawableType), "k" + part + "Drawable"));
			}
			if (xml.HasAttribute("columns"))
			{
				node.Props[kPropGridColumns] = Number(xml.GetAttribute("columns"));
			}
			if (xml.HasAttribute("rows"))
			{
				node.Props[kPropGridRows] = Number(xml.GetAttribute("rows"));
			}
			foreach (XmlNode child in xml.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element == null)
				{
					continue;
				}
				if (element.Name == "Effect")
				{
					Node effect = NewNode((uint)Enum.Parse(typeof(UIEffectType), "k" + element.GetAttribute("type") + "Effect"));
					if (element.HasAttribute("duration"))
					{
						effect.Props[kPropEffectDuration] = float.Parse(element.GetAttribute("duration"), CultureInfo.InvariantCulture);
					}
					node.Effects.Add(effect.Handle);
				}
				else if (element.Name == "Item")
				{
					node.Items.Add(element.InnerText);
				}
				else if (element.Name == "Property")
				{
					node.Designed[Number(element.GetAttribute("id"))] = element.GetAttribute("value");
				}
				else
				{
					Node built = Build(element, customControls);
					built.Parent = node;
					node.Children.Add(built);
				}
			}
			uint customID;
			if (xml.HasAttribute("control") && mCustomControlIds.TryGetValue(xml.GetAttribute("control"), out customID))
			{
				node.Props[kPropCustomControlID] = customID;
				node.Props[kPropCustomControlFlags] = kDisposeOnDetach;
				customControls.Add(node);
			}
			return node;
		}

		// A designer property's value as text: numbers (hex with 0x), true/false, text, "x y" points and "l t r b" rectangles.
		private static object PropertyValue(Type type, string text)
		{
			string[] parts = text.Split(' ');
			if (type == typeof(Vector2))
			{
				return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
			}
			if (type == typeof(Rect))
			{
				return new Rect(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture),
					float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			return text.StartsWith("0x") ? Convert.ChangeType(Number(text), type, CultureInfo.InvariantCulture) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		private static uint Number(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}
			return text.StartsWith("0x") ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text, CultureInfo.InvariantCulture);
		}

		// Shutting a layout down destroys its windows; destroying it releases the layout and only those
		// of its windows that are in no window tree.
		private void DestroyLayoutWindows(uint layoutHandle, bool attachedToo)
		{
			List<Node> roots;
			if (mLayouts.TryGetValue(layoutHandle, out roots))
			{
				foreach (Node root in roots)
				{
					if (mNodes.ContainsKey(root.Handle) && (attachedToo || root.Parent == null))
					{
						Destroy(root);
					}
				}
				roots.Clear();
			}
		}

		// A grid's default column width or row height, at least one point.
		private static long Cell(int column, int row)
		{
			return ((long)row << 32) | (uint)column;
		}

		// ---- IUIManager ----

		public void SetUICallbacks(UIEventCallback eventCallback, UILocaleChangedCallback localeChangedCallback, UIResolutionChangedCallback resolutionChangedCallback, UIWindowShutdownCallback windowShutdownCallback, UINewContentInstalledCallback newContentInstalledCallback, UIInGameStoreCallback inGameStoreCallback, UINewHotInstallDataCallback newHotInstallDataCallback)
		{
			mEventCallback = eventCallback;
			mResolutionChangedCallback = resolutionChangedCallback;
			mWindowShutdownCallback = windowShutdownCallback;
			mInGameStoreCallback = inGameStoreCallback;
		}

		public void RegisterShutdownCallback(UIShuttingDownCallback callback)
		{
		}

		// The main window holds the scene window and the UI's top window, whose children are the layers
		// (the mouse passes through the top window and the layers).
		public void InitUIHierarchy()
		{
			Attach(mMain, NewWindow("SceneMgrWindow", kSceneWindowID));
			Node top = NewWindow("Window", kTopWindowID);
			top.Props[kPropFlags] = kFlagVisible | kFlagEnabled | kFlagIgnoreMouse;
			Attach(mMain, top);
			for (uint id = kTopWindowID + 1; id <= kTopWindowID + 0x16; id++)
			{
				Node layer = NewWindow("Window", id);
				layer.Props[kPropFlags] = kFlagVisible | kFlagEnabled | kFlagIgnoreMouse;
				Attach(top, layer);
			}
		}

		public void InitUserToolHelper()
		{
		}

		public void RegisterCustomControlFactory(uint customControlID, bool register)
		{
		}

		// A designer property that the layout gives (numbers apart by spaces for a vector or rect) is set as the control registers it.
		public void RegisterCustomControlDelegates(uint winHandle, uint propID, ushort typeID, Delegate getDelegate, Delegate setDelegate)
		{
			Node node = NodeOf(winHandle);
			if (node != null && setDelegate != null)
			{
				node.Setters[propID] = setDelegate;
			}
		}

		public void RegisterEvent(uint winHandle, uint eventType)
		{
			Node node = NodeOf(winHandle);
			if (node != null)
			{
				node.Events.Add(eventType);
			}
		}

		public void DeRegisterEvent(uint winHandle, uint eventType)
		{
			Node node = NodeOf(winHandle);
			if (node != null)
			{
				node.Events.Remove(eventType);
			}
		}

		public void DeRegisterAllEvents(uint winHandle)
		{
			Node node = NodeOf(winHandle);
			if (node != null)
			{
				node.Events.Clear();
			}
		}

		public uint LoadLayout(ResourceKey key)
		{
			return Load(key, null);
		}

		public uint LoadLayoutAndAddToWindow(ResourceKey key, uint parentHandle)
		{
			return Load(key, NodeOf(parentHandle));
		}

		public uint LoadLayoutAndAddToWindowByID(ResourceKey key, uint parentID)
		{
			return Load(key, FindByID(mMain, parentID, true));
		}

		// The layout lets go of its windows: those in no window and held by nothing go (Shutdown takes the rest down).
		public void DestroyLayout(uint layoutHandle)
		{
			mDeferred.Enqueue(() =>
			{
				List<Node> roots;
				if (mLayouts.TryGetValue(layoutHandle, out roots))
				{
					foreach (Node root in roots)
					{
						if (root.Parent == null && root.Refs == 0 && mNodes.ContainsKey(root.Handle))
						{
							Destroy(root);
						}
					}
				}
				mLayouts.Remove(layoutHandle);
				mNodes.Remove(layoutHandle);
			});
		}

		public void ShutdownLayout(uint layoutHandle)
		{
			DestroyLayoutWindows(layoutHandle, true);
		}

		public uint LoadUIImage(ResourceKey key)
		{
			return NewNode(0).Handle;
		}

		public uint LoadUIHitMask(ResourceKey key)
		{
			return NewNode(0).Handle;
		}

		public void DestroyUIImage(uint imageHandle)
		{
			mDeferred.Enqueue(() => mNodes.Remove(imageHandle));
		}

		public void DestroyUIHitMask(uint hitMaskHandle)
		{
			mDeferred.Enqueue(() => mNodes.Remove(hitMaskHandle));
		}

		// No thumbnails are rendered here: the placeholder stands.
		public uint GetThumbnailImage(ThumbnailKey key, uint placeholderImageHandle)
		{
			return placeholderImageHandle;
		}

		public uint GetCASThumbnailImage(ThumbnailKey key)
		{
			return 0;
		}

		public uint CaptureSceneAsImage(uint style, uint x, uint y, uint width, uint height, uint skill)
		{
			return 0;
		}

		public void ToggleDebugLayoutNamesVisible()
		{
		}

		public uint GetMainWindow()
		{
			return Give(mMain);
		}

		public uint GetChildByID(uint parentHandle, uint id, bool recursive)
		{
			Node parent = NodeOf(parentHandle);
			Node child = parent != null ? FindByID(parent, id, recursive) : null;
			return child != null ? Give(child) : 0;
		}

		public uint GetChildByIndex(uint parentHandle, uint index)
		{
			Node parent = NodeOf(parentHandle);
			return parent != null && index < parent.Children.Count ? Give(parent.Children[(int)index]) : 0;
		}

		public uint GetParentWindow(uint winHandle)
		{
			Node node = NodeOf(winHandle);
			return node != null && node.Parent != null ? Give(node.Parent) : 0;
		}

		public uint GetWindowByExportID(uint layoutHandle, int exportID)
		{
			List<Node> roots;
			if (mLayouts.TryGetValue(layoutHandle, out roots))
			{
				foreach (Node root in roots)
				{
					// Hidden windows are found too; an ancestor before the windows of layouts added under it later.
					Node found = null;
					Walk(root, n => found = n.ExportID == exportID ? n : found);
					if (found != null)
					{
						return Give(found);
					}
				}
			}
			return 0;
		}

		public void AddChild(uint parentHandle, uint childHandle)
		{
			Node parent = NodeOf(parentHandle), child = NodeOf(childHandle);
			if (parent != null && child != null)
			{
				Attach(parent, child);
			}
		}

		public void RemoveChild(uint parentHandle, uint childHandle)
		{
			Node child = NodeOf(childHandle);
			if (child != null && child.Parent != null && child.Parent.Handle == parentHandle)
			{
				Detach(child);
			}
		}

		public void DestroyAllChildren(uint parentHandle)
		{
			Node parent = NodeOf(parentHandle);
			if (parent != null)
			{
				foreach (Node child in new List<Node>(parent.Children))
				{
					Destroy(child);
				}
			}
		}

		// A handle is a counted reference: this releases one; the window itself lives in its tree.
		public void DestroyWindow(uint winHandle)
		{
			mDeferred.Enqueue(() =>
			{
				Node node = NodeOf(winHandle);
				if (node != null && node.Refs > 0)
				{
					node.Refs--;
				}
			});
		}

		public void MoveDrawOrder(uint winHandle, bool front)
		{
			Node node = NodeOf(winHandle);
			if (node != null && node.Parent != null)
			{
				node.Parent.Children.Remove(node);
				node.Parent.Children.Insert(front ? node.Parent.Children.Count : 0, node);
			}
		}

		public void AddToTopWindow(uint winHandle, uint category)
		{
			Node layer = FindByID(mMain, category, true), node = NodeOf(winHandle);
			if (layer != null && node != null)
			{
				Attach(layer, node);
			}
		}

		public void RemoveFromTopWindow(uint winHandle, uint category)
		{
			Node node = NodeOf(winHandle);
			if (node != null)
			{
				Detach(node);
			}
		}

		public uint GetClassID(uint handle)
		{
			Node node = NodeOf(handle);
			return node != null ? node.ClassId : 0;
		}

		public uint GetCustomControlID(uint winHandle)
		{
			return Get<uint>(NodeOf(winHandle), kPropCustomControlID);
		}

		public bool IsCustomProxyControl(uint winHandle)
		{
			return false;
		}

		public uint GetInstanceID(uint winHandle)
		{
			return winHandle;
		}

		public bool IsWindowAttached(uint winHandle)
		{
			return IsAttached(NodeOf(winHandle));
		}

		public uint GetUInt32Property(uint handle, uint propID)
		{
			return Get<uint>(NodeOf(handle), propID);
		}

		public void SetUInt32Property(uint handle, uint propID, uint value)
		{
			Node node = NodeOf(handle);
			if (node == null)
			{
				return;
			}
			bool wasVisible = (Get<uint>(node, kPropFlags) & kFlagVisible) != 0;
			node.Props[propID] = value;
			// A visibility change is told to the window, and plays its effects, which finish on the next frame:
			// the effect reports it, and a fade also as the fade transition.
			if (propID == kPropFlags && wasVisible != ((value & kFlagVisible) != 0))
			{
				Send(node, kEventVisibilityChange, node, wasVisible ? 0 : 1, 0, 0, 0f, null);
				if (node.Effects.Exists(effect => GetClassID(effect) == kFadeEffect))
				{
					mPending.Add(new KeyValuePair<uint, uint>(handle, kEventFadeFinished));
				}
				if (node.Effects.Count > 0)
				{
					mPending.Add(new KeyValuePair<uint, uint>(handle, kEventEffectFinished));
				}
			}
		}

		public float GetFloatProperty(uint handle, uint propID)
		{
			return Get<float>(NodeOf(handle), propID);
		}

		public void SetFloatProperty(uint handle, uint propID, float value)
		{
			Set(handle, propID, value);
		}

		public Rect GetRectFloatProperty(uint handle, uint propID)
		{
			return Get<Rect>(NodeOf(handle), propID);
		}

		public void SetRectFloatProperty(uint handle, uint propID, Rect value)
		{
			Node node = NodeOf(handle);
			if (node != null && propID == kPropArea && (value.Width != Get<Rect>(node, kPropArea).Width || value.Height != Get<Rect>(node, kPropArea).Height))
			{
				// Sized by the code (a bar's fill): the screen shows how much of its parent it fills.
				node.Sized = true;
			}
			Set(handle, propID, value);
		}

		public Vector2 GetVector2FloatProperty(uint handle, uint propID)
		{
			return Get<Vector2>(NodeOf(handle), propID);
		}

		public void SetVector2FloatProperty(uint handle, uint propID, Vector2 value)
		{
			Set(handle, propID, value);
		}

		public string GetStringProperty(uint handle, uint propID)
		{
			return Get<string>(NodeOf(handle), propID) ?? "";
		}

		public void SetStringProperty(uint handle, uint propID, string value)
		{
			Set(handle, propID, value);
		}

		public uint GetImageProperty(uint handle, uint imagePropID, uint componentID)
		{
			return Get<uint>(NodeOf(handle), imagePropID ^ (componentID << 24));
		}

		public void SetImageProperty(uint handle, uint imagePropID, uint componentID, uint imageHandle)
		{
			Set(handle, imagePropID ^ (componentID << 24), imageHandle);
		}

		// One drawable per window and property, of the kind that the window's class draws with.
		public uint GetDrawableProperty(uint handle, uint drawablePropID, uint componentID)
		{
			Node node = NodeOf(handle);
			if (node == null)
			{
				return 0;
			}
			uint key = drawablePropID ^ 0x5A5A0000 ^ componentID;
			uint drawable = Get<uint>(node, key);
			if (drawable == 0)
			{
				// A multi drawable's component K is of the K-th type in the window's "parts", else an icon; else a
				// control's own kind of drawable unless the layout names one.
				UIDrawableType type = !node.IsWindow && componentID < node.Parts.Count ? node.Parts[(int)componentID] : node.ClassId == (uint)UIDrawableType.kMultiDrawable ? UIDrawableType.kIconDrawable : node.Drawable ?? UIDrawableType.kStdDrawable;
				if (node.IsWindow && node.Drawable == null)
				{
					if (node.ClassId == kClassIds["Button"]) type = UIDrawableType.kButtonDrawable;
					else if (node.ClassId == kClassIds["ComboBox"]) type = UIDrawableType.kComboBoxDrawable;
					else if (node.ClassId == kClassIds["Scrollbar"]) type = UIDrawableType.kScrollbarDrawable;
					else if (node.ClassId == kClassIds["Slider"]) type = UIDrawableType.kSliderDrawableWin;
				}
				Node made = NewNode((uint)type);
				made.Parts = node.Parts;
				drawable = made.Handle;
				node.Props[key] = drawable;
			}
			return drawable;
		}

		private void Set(uint handle, uint propID, object value)
		{
			Node node = NodeOf(handle);
			if (node != null)
			{
				node.Props[propID] = value;
			}
		}

		public Vector2 WindowScreenTransform(uint winHandle, Vector2 inPos, bool winToScreen)
		{
			Rect area = GetPhysicalArea(winHandle);
			return winToScreen ? new Vector2(inPos.x + area.TopLeft.x, inPos.y + area.TopLeft.y) : new Vector2(inPos.x - area.TopLeft.x, inPos.y - area.TopLeft.y);
		}

		public Rect GetPhysicalArea(uint winHandle)
		{
			Node node = NodeOf(winHandle);
			Rect area = Get<Rect>(node, kPropArea);
			for (Node parent = node != null ? node.Parent : null; parent != null; parent = parent.Parent)
			{
				Rect parentArea = Get<Rect>(parent, kPropArea);
				area = Rect.Offset(area, parentArea.TopLeft.x, parentArea.TopLeft.y);
			}
			return area;
		}

		public void Invalidate(uint winHandle)
		{
		}

		public void InvalidateCursor(uint winHandle)
		{
		}

		public void SetupScrollbars(uint winHandle, uint hScrollbarSetting, uint vScrollbarSetting)
		{
		}

		public void ButtonAutoSize(uint winHandle)
		{
		}

		public void TextAutoSize(uint winHandle, bool vertical)
		{
		}

		public bool GridGeneric(uint winHandle, uint funcID, ref int int1, ref int int2, ref uint uint1, ref float float1)
		{
			Node grid = NodeOf(winHandle);
			if (grid == null)
			{
				return false;
			}
			long cell = Cell(int1, int2);
			uint window;
			switch (funcID)
			{
				case 9: // get selection
					if (grid.Selected.Count == 0)
					{
						int1 = int2 = -1;
						return false;
					}
					int1 = (int)(grid.Selected[0] & 0xFFFFFFFF);
					int2 = (int)(grid.Selected[0] >> 32);
					return true;
				case 10: // set selection
					grid.Selected.Clear();
					grid.Selected.Add(cell);
					return true;
				case 11: // clear selection
					grid.Selected.Clear();
					return true;
				case 12: // clear cell
					if (grid.CellWindows.TryGetValue(cell, out window) && NodeOf(window) != null)
					{
						Detach(NodeOf(window));
					}
					grid.CellWindows.Remove(cell);
					return true;
				case 13: // clear all cells
					foreach (uint cellWindow in grid.CellWindows.Values)
					{
						if (NodeOf(cellWindow) != null)
						{
							Detach(NodeOf(cellWindow));
						}
					}
					grid.CellWindows.Clear();
					grid.Cells.Clear();
					grid.Selected.Clear();
					return true;
				case 14: // get cell window
					uint1 = grid.CellWindows.TryGetValue(cell, out window) ? Give(window) : 0;
					return uint1 != 0;
				case 15: // set cell window: it goes to its cell, by the default cell size past the gutter
					Node placed = NodeOf(uint1);
					if (placed == null)
					{
						return false;
					}
					grid.CellWindows[cell] = uint1;
					Attach(grid, placed);
					Rect cellGutter = Get<Rect>(grid, kPropGridGutter), cellArea = Get<Rect>(placed, kPropArea);
					float cellWidth = Get<float>(grid, kPropGridColumnWidth), cellHeight = Get<float>(grid, kPropGridRowHeight);
					if (cellWidth > 0f && cellHeight > 0f)
					{
						Vector2 at = cellGutter.TopLeft + new Vector2((int1 - grid.FirstColumn) * cellWidth, (int2 - grid.FirstRow) * cellHeight);
						placed.Props[kPropArea] = new Rect(at.x, at.y, at.x + cellArea.Width, at.y + cellArea.Height);
					}
					return true;
				case 16: // get cell image
					object image;
					uint1 = grid.Cells.TryGetValue(cell ^ (1L << 62), out image) ? (uint)image : 0;
					return uint1 != 0;
				case 17: // set cell image
					grid.Cells[cell ^ (1L << 62)] = uint1;
					return true;
				case 18: // get column width
				case 20: // get row height
					object size;
					float1 = grid.Cells.TryGetValue(((long)funcID << 40) ^ int1, out size) ? (float)size : 0f;
					return true;
				case 19: // set column width
				case 21: // set row height
					for (int i = int1; i < int1 + Math.Max(1, int2); i++)
					{
						grid.Cells[((long)(funcID - 1) << 40) ^ i] = float1;
					}
					return true;
				case 22: // get extra data (target in float1)
					object data;
					uint1 = grid.Cells.TryGetValue(cell ^ ((long)(float1 + 4) << 56), out data) ? (uint)data : 0;
					return true;
				case 23: // set extra data
					grid.Cells[cell ^ ((long)(float1 + 4) << 56)] = uint1;
					return true;
				case 26: // delete columns
				case 27: // delete rows
					uint prop = funcID == 26 ? kPropGridColumns : kPropGridRows;
					grid.Props[prop] = (uint)Math.Max(0, (int)Get<uint>(grid, prop) - int2);
					return true;
				case 28: // get first visible cell
					int1 = grid.FirstColumn;
					int2 = grid.FirstRow;
					return true;
				case 29: // set first visible cell
					grid.FirstColumn = int1;
					grid.FirstRow = int2;
					return true;
				case 30: // cursor hit test: the cell under the point, by the default cell size past the gutter
					Rect gutter = Get<Rect>(grid, kPropGridGutter);
					float width = Get<float>(grid, kPropGridColumnWidth), height = Get<float>(grid, kPropGridRowHeight);
					int1 = width > 0f ? (int)Math.Floor((int1 - gutter.TopLeft.x) / width) + grid.FirstColumn : -1;
					int2 = height > 0f ? (int)Math.Floor((int2 - gutter.TopLeft.y) / height) + grid.FirstRow : -1;
					uint1 = grid.CellWindows.ContainsKey(Cell(int1, int2)) ? kCellArea : 0;
					return uint1 != 0;
				case 31: // add to (1) or remove from (0) the selection
					grid.Selected.Remove(cell);
					if (uint1 != 0)
					{
						grid.Selected.Add(cell);
					}
					return true;
				case 32: // visible count
					int1 = (int)Get<uint>(grid, kPropGridColumns);
					int2 = (int)Get<uint>(grid, kPropGridRows);
					return true;
				case 42: // is cell selected
					return grid.Selected.Contains(cell);
				default:
					return true;
			}
		}

		public string GridGetCellTextValue(uint winHandle, int column, int row)
		{
			Node grid = NodeOf(winHandle);
			object text;
			return grid != null && grid.Cells.TryGetValue(Cell(column, row), out text) ? (string)text : "";
		}

		public void GridSetCellTextValue(uint winHandle, int column, int row, string text)
		{
			Node grid = NodeOf(winHandle);
			if (grid != null)
			{
				grid.Cells[Cell(column, row)] = text;
			}
		}

		public int ComboBoxGeneric(uint winHandle, uint funcID, int index, string value)
		{
			Node combo = NodeOf(winHandle);
			if (combo == null)
			{
				return -1;
			}
			List<string> items = combo.Items;
			switch (funcID)
			{
				case 0: // add (the first entry added to an empty box is selected)
					items.Add(value);
					combo.Selection = Math.Max(combo.Selection, 0);
					return items.Count - 1;
				case 1: // insert
					items.Insert(Math.Min(Math.Max(index, 0), items.Count), value);
					return index;
				case 2: // remove
					if (index >= 0 && index < items.Count)
					{
						items.RemoveAt(index);
					}
					combo.Selection = Math.Min(combo.Selection, items.Count - 1);
					return items.Count;
				case 3: // remove all
					items.Clear();
					combo.Selection = -1;
					return 0;
				case 4: // set value
					if (index >= 0 && index < items.Count)
					{
						items[index] = value;
					}
					return index;
				case 5: // has value
					return items.IndexOf(value);
				case 6: // count
					return items.Count;
				case 7: // get selection
					return combo.Selection;
				case 8: // set selection
					combo.Selection = index < items.Count ? index : -1;
					return combo.Selection;
				default:
					return 0;
			}
		}

		public string ComboBoxGetValue(uint winHandle, int index)
		{
			Node combo = NodeOf(winHandle);
			return combo != null && index >= 0 && index < combo.Items.Count ? combo.Items[index] : "";
		}

		public uint FrameDrawableGeneric(uint drawableHandle, uint funcID, uint state, uint value)
		{
			return 0;
		}

		public void DestroyDrawable(uint drawableHandle)
		{
		}

		public uint NewEffect(uint effectType)
		{
			return NewNode(effectType).Handle;
		}

		public void DestroyEffect(uint effectHandle)
		{
			mDeferred.Enqueue(() => mNodes.Remove(effectHandle));
		}

		// An effect plays out on the next frame: its windows hear EffectFinished then.
		public void TriggerEffect(uint effectHandle, bool reverse)
		{
			foreach (Node node in mNodes.Values)
			{
				if (node.Effects.Contains(effectHandle))
				{
					mPending.Add(new KeyValuePair<uint, uint>(node.Handle, kEventEffectFinished));
				}
			}
		}

		public void ResetEffect(uint effectHandle, bool reverse)
		{
		}

		public int EffectListGeneric(uint winHandle, uint funcID, int index, uint effectHandle)
		{
			Node node = NodeOf(winHandle);
			if (node == null)
			{
				return 0;
			}
			switch (funcID)
			{
				case 0:
					node.Effects.Add(effectHandle);
					return 1;
				case 1:
					node.Effects.Remove(effectHandle);
					return 1;
				case 2:
					node.Effects.Clear();
					return 1;
				case 3:
					return index >= 0 && index < node.Effects.Count ? (int)node.Effects[index] : 0;
				case 4:
					return node.Effects.Contains(effectHandle) ? 1 : 0;
				default:
					return node.Effects.Count;
			}
		}

		public void WinAttachToCycle(uint winHandle, float secondsPerFrame)
		{
		}

		public void WinDetachFromCycle(uint winHandle)
		{
		}

		public void AttachCameraFlashWinProc(uint winHandle)
		{
		}

		public uint GetFocus(uint inputContext)
		{
			uint handle;
			return mFocus.TryGetValue(inputContext, out handle) ? Give(handle) : 0;
		}

		public void SetFocus(uint inputContext, uint winHandle)
		{
			mFocus[inputContext] = winHandle;
		}

		public uint GetCaptureTarget(uint inputContext)
		{
			return Give(mCapture);
		}

		public void SetCaptureTarget(uint inputContext, uint winHandle, bool captureOnlyMouseButtons)
		{
			mCapture = NodeOf(winHandle) != null ? NodeOf(winHandle).Handle : 0;
		}

		public void ReleaseCapture(uint inputContext, uint winHandle)
		{
			if (NodeOf(winHandle) != null && NodeOf(winHandle).Handle == mCapture)
			{
				mCapture = 0;
			}
		}

		public Vector2 GetCursorPosition()
		{
			return mCursor;
		}

		public void SetCursorPosition(Vector2 pos)
		{
			mCursor = pos;
		}

		public void FreezeMouse(bool freeze)
		{
		}

		// The deepest visible window under the point, the newest first.
		public uint GetWindowFromPoint(Vector2 pos)
		{
			Node hit = FindIn(mMain, n => n.IsWindow && (Get<uint>(n, kPropFlags) & kFlagIgnoreMouse) == 0 && GetPhysicalArea(n.Handle).Contains(pos));
			if (hit == null && GetPhysicalArea(mMain.Handle).Contains(pos))
			{
				hit = mMain;
			}
			return hit != null ? Give(hit) : 0;
		}

		public void SetOverrideCursor(uint cursorID)
		{
		}

		public void RegisterWindowCursor(uint cursorID, uint winHandle, Vector2 pickPoint, bool register)
		{
		}

		public uint GetWindowCursor(uint cursorID)
		{
			return 0;
		}

		public bool BeginModal(uint winHandle)
		{
			mModal.Add(winHandle);
			return true;
		}

		public bool EndModal(uint winHandle)
		{
			return mModal.Remove(winHandle);
		}

		public bool IsModal(uint winHandle)
		{
			return mModal.Contains(winHandle);
		}

		public uint GetModalWindow()
		{
			return mModal.Count > 0 ? Give(mModal[mModal.Count - 1]) : 0;
		}

		public uint AddTriggerHook(uint winHandle, string map, int activationMode, int priority, bool modal)
		{
			uint handle = NewNode(0).Handle;
			Hook hook = new Hook();
			hook.Window = winHandle;
			// A hook of manual activation (2) takes triggers only once it is activated.
			hook.Active = activationMode != 2;
			mHooks[handle] = hook;
			return handle;
		}

		public bool RemoveTriggerHook(uint triggerHandle)
		{
			mNodes.Remove(triggerHandle);
			return mHooks.Remove(triggerHandle);
		}

		public bool ActivateTriggerHook(uint triggerHandle)
		{
			return SetHookActive(triggerHandle, true);
		}

		public bool DeactivateTriggerHook(uint triggerHandle)
		{
			return SetHookActive(triggerHandle, false);
		}

		private bool SetHookActive(uint triggerHandle, bool active)
		{
			Hook hook;
			if (!mHooks.TryGetValue(triggerHandle, out hook))
			{
				return false;
			}
			hook.Active = active;
			return true;
		}

		// The display (the engine's device config) takes the mode at once and tells the UI, which lays itself out again.
		public void SetResolution(uint width, uint height, uint refresh, bool fullScreen)
		{
			bool oldFullScreen;
			Resolution old = DeviceConfig.GetCurrentResolution(out oldFullScreen);
			DeviceConfig.SetCurrentResolution(new Resolution { mWidth = width, mHeight = height, mRefresh = refresh }, fullScreen);
			if (mResolutionChangedCallback != null)
			{
				mResolutionChangedCallback(old.mWidth, old.mHeight, old.mRefresh, oldFullScreen, width, height, refresh, fullScreen, width, height);
			}
		}

		public void UpdateResolution(uint width, uint height, uint refresh, bool fullScreen)
		{
			Rect area = new Rect(0f, 0f, width, height);
			mMain.Props[kPropArea] = area;
			Node top = FindByID(mMain, kTopWindowID, false);
			if (top != null)
			{
				top.Props[kPropArea] = area;
			}
		}

		public void InitMapTagSystem(Vector2 default2DOffset, float outsideBounds, float radius, float pushForce, float collisionDamping, float mass, float pullDamping, float pullForce, float timeStep, float idealSeparation, Rect innerBorder, float minFadeDistance, float maxFadeDistance, uint maxFade)
		{
		}

		public void UpdateMapTagCamera()
		{
		}

		// Whether a map tag's place lies in view: what the host gives as "UIManager.CullMapTagByPosition", else not.
		public bool CullMapTagByPosition(Vector3 position)
		{
			return (bool)(HostAnswer?.Invoke("UIManager.CullMapTagByPosition", typeof(bool)) ?? false);
		}

		public void UpdateMapTags()
		{
		}

		public void ShutdownMapTagSystem()
		{
		}

		// The bounds of a map tag's lot or object: what the host gives as "UIManager.GetMapTagInfo.bbMin" and ".bbMax", else none.
		public bool GetMapTagInfo(ulong objectId, ref Vector3 bbMin, ref Vector3 bbMax)
		{
			object min = HostAnswer?.Invoke("UIManager.GetMapTagInfo.bbMin", typeof(Vector3)), max = HostAnswer?.Invoke("UIManager.GetMapTagInfo.bbMax", typeof(Vector3));
			bbMin = (Vector3)(min ?? bbMin);
			bbMax = (Vector3)(max ?? bbMax);
			return min != null || max != null;
		}

		// What lies under the cursor in the scene: the cursor's place in the window, and what the host gives as
		// "UIManager.GetPickInfo.ARGUMENT" (objectId, objectType, worldPos), else nothing.
		public void GetPickInfo(uint winHandle, ref int x, ref int y, ref ulong objectId, ref uint objectType, ref Vector3 worldPos, ref Vector3 displayPos, ref int casId)
		{
			Vector2 cursor = WindowScreenTransform(winHandle, mCursor, false);
			x = (int)cursor.x;
			y = (int)cursor.y;
			if (HostAnswer != null)
			{
				objectId = (ulong)(HostAnswer("UIManager.GetPickInfo.objectId", typeof(ulong)) ?? objectId);
				objectType = (uint)(HostAnswer("UIManager.GetPickInfo.objectType", typeof(uint)) ?? objectType);
				worldPos = (Vector3)(HostAnswer("UIManager.GetPickInfo.worldPos", typeof(Vector3)) ?? worldPos);
				displayPos = worldPos;
			}
		}

		public string GetSaveGameMetadata(string saveFile, ref uint householdThumbnailHandle, ref uint lotThumbnailHandle)
		{
			return "";
		}

		public void SetSaveGameMetadata(string saveFile, string householdName, string householdBio, string homeworldName, ulong householdId, ulong lotId, bool travelSave)
		{
		}

		public string GetWorldMetadata(string worldFile, ref uint lotCount, ref uint worldThumbnailHandle, ref ulong worldNameKey, ref uint worldType, ref uint worldName)
		{
			return "";
		}

		public string GetWorldNameMetadata(string worldFile)
		{
			return "";
		}

		public string GetCustomMusicInfo(uint songNumber)
		{
			return "";
		}

		// A colour picker swatch's colours (ARGB): what the host gives as "UIManager.GetColorPickerSwatches", else none.
		public uint[] GetColorPickerSwatches(ulong id)
		{
			return (uint[])(HostAnswer?.Invoke("UIManager.GetColorPickerSwatches", typeof(uint[])) ?? new uint[0]);
		}

		public bool SendBrowserCommand(uint command)
		{
			return false;
		}

		public Color PickPixel(ResourceKey imageKey, float x, float y)
		{
			return new Color(0u);
		}
	}
}
