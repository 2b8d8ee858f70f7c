// Stand-in for the host: the game's part that starts the UI, moves between game states, and
// carries out the typed commands of the start and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Game
{
	public static class Host
	{
		public const int kFramesPerCommand = 5;
		private static readonly string[] kQuitCalls = { "MainMenuModel.TransitionToQuit", "OptionsModel.QuitToWindows", "OptionsModel.QuitToWindowsAndSave", "OptionsModel.QuitToWindowsNoCheck", "OptionsModel.QuitToLauncher" };

		private static readonly Dictionary<Responder.GameSubState, CASMode> kCASModes = new Dictionary<Responder.GameSubState, CASMode>
		{
			{ Responder.GameSubState.CASDresserMode, CASMode.Dresser }, { Responder.GameSubState.CASMirrorMode, CASMode.Mirror },
			{ Responder.GameSubState.CASTattooMode, CASMode.Tattoo }, { Responder.GameSubState.CASStylistMode, CASMode.Stylist },
			{ Responder.GameSubState.CASTackMode, CASMode.Tack }, { Responder.GameSubState.CASCollarMode, CASMode.Collar },
			{ Responder.GameSubState.CASSurgeryFaceMode, CASMode.PlasticSurgeryFace }, { Responder.GameSubState.CASSurgeryBodyMode, CASMode.PlasticSurgeryBody }
		};

		public static NativeUIManager NativeUI;
		private static Responder.GameSubState sState = Responder.GameSubState.None;
		private static readonly List<string> sResults = new List<string>();

		// Sets what the game hands the UI, then touches UIManager: its static constructor registers
		// the callbacks, loads the custom controls and builds the window hierarchy.
		public static void Boot()
		{
			if (NativeUI != null)
			{
				return;
			}
			NativeUI = new NativeUIManager(AppContext.BaseDirectory);
			AppDomain.CurrentDomain.SetData("UIManager", NativeUI);
			AppDomain.CurrentDomain.SetData("CASUtils", GameStandIn.Create<ICASUtils>("CASUtils"));
			Responder.Instance = GameStandIn.Create<IResponder>(GameStandIn.RootName);
			// Signed in, the online service holds what was set under its query's name.
			OnlineFeatures.Service = (query, type) => GameStandIn.IsSet(query) ? GameStandIn.Build(type, query) : null;
			UIManager.GetMainWindow();
		}

		// The game loads the main menu's layout itself; its root is the MainMenu custom control.
		public static string ShowMainMenu()
		{
			return ShowGameEntry("MainMenu");
		}

		// A layout the game loads itself, rooted at a custom control: MainMenu, or in launcher mode
		// (-ccinstall, -ccuninstall, -ccenable) ContentInstaller.
		private static string ShowGameEntry(string layout)
		{
			NativeUI.LoadLayoutAndAddToWindowByID(ResourceKey.CreateUILayoutKey(layout, 0), (uint)UICategory.GameEntry);
			return Frames(kFramesPerCommand);
		}

		public static bool QuitRequested
		{
			get
			{
				lock (GameStandIn.Calls)
				{
					foreach (string call in GameStandIn.Calls)
					{
						foreach (string quit in kQuitCalls)
						{
							if (call.StartsWith(quit + "("))
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		public static string Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				NativeUI.RunFrame();
			}
			StringBuilder text = new StringBuilder(NativeUI.Screen());
			lock (sResults)
			{
				foreach (string result in sResults)
				{
					text.Append(result).Append('\n');
				}
				sResults.Clear();
			}
			return text.ToString();
		}

		// One command: show, click ID (or OUTER/ID), type ID TEXT, pick ID ROW, slide ID VALUE, trigger CODE,
		// store ID [TEXT], load LAYOUT, frames N, state STATE [LOT], set Model.Member VALUE, call Type.Method ARGS, calls.
		public static string Execute(string line)
		{
			List<string> words = Split(line);
			if (words.Count == 0)
			{
				return "";
			}
			string rest = words.Count > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
			bool done = true;
			switch (words[0])
			{
				case "show":
					return Frames(0);
				case "click":
					string[] path = words[1].Split('/');
					done = NativeUI.Click(Number(path[path.Length - 1]), path.Length > 1 ? Number(path[0]) : 0);
					break;
				case "type":
					done = NativeUI.Type(Number(words[1]), words.Count > 2 ? words[2] : "");
					break;
				case "pick":
					done = NativeUI.Pick(Number(words[1]), int.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "slide":
					done = NativeUI.Slide(Number(words[1]), int.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "store":
					done = NativeUI.StoreMessage((int)Number(words[1]), words.Count > 2 ? words[2] : "");
					break;
				case "trigger":
					done = NativeUI.Trigger(Number(words[1]));
					break;
				case "load":
					return ShowGameEntry(words[1]);
				case "frames":
					return Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
				case "state":
					Enter((Responder.GameSubState)Enum.Parse(typeof(Responder.GameSubState), words[1], true), words.Count > 2 ? ulong.Parse(words[2], CultureInfo.InvariantCulture) : 0);
					break;
				case "set":
					GameStandIn.Set(words[1], words.Count > 2 ? words[2] : "");
					break;
				case "call":
					Call(words[1], words.GetRange(2, words.Count - 2));
					break;
				case "calls":
					lock (GameStandIn.Calls)
					{
						return string.Join("\n", GameStandIn.Calls) + "\n";
					}
				default:
					return "Unknown command: " + words[0] + "\n";
			}
			return (done ? "" : "Nothing took " + rest + "\n") + Frames(kFramesPerCommand);
		}

		// Moves to a game state the way the game's states bring their modes up and down.
		public static void Enter(Responder.GameSubState state, ulong lotId)
		{
			Responder.GameSubState previous = sState;
			Run(() => Leave(previous));
			GameStandIn.Raise(GameStandIn.RootName + ".GameStateChanging", previous, state);
			sState = state;
			GameStandIn.Set("Responder.InLiveMode", state == Responder.GameSubState.LiveMode);
			GameStandIn.Set("Responder.InBuildMode", state == Responder.GameSubState.BuildMode);
			GameStandIn.Set("Responder.InBuyMode", state == Responder.GameSubState.BuyMode);
			GameStandIn.Set("Responder.InBlueprintMode", state == Responder.GameSubState.BluePrint);
			GameStandIn.Set("Responder.InEditTownMode", state == Responder.GameSubState.EditTown);
			GameStandIn.Set("Responder.InCasMode", state.ToString().StartsWith("CAS"));
			switch (state)
			{
				case Responder.GameSubState.PlayFlow:
					Run(PlayFlowController.Load);
					break;
				case Responder.GameSubState.EditTown:
					Run(() => EditTownController.Load());
					break;
				case Responder.GameSubState.LiveMode:
					Run(() => HudController.Load());
					break;
				case Responder.GameSubState.BuildMode:
					Run(() => BuildController.Load(lotId));
					break;
				case Responder.GameSubState.BuyMode:
					Run(() => BuyController.Load(lotId));
					break;
				case Responder.GameSubState.BluePrint:
					Run(() => BlueprintController.Load(lotId));
					break;
				case Responder.GameSubState.ShoppingMode:
					RunEntry(state, typeof(ShoppingController).GetMethod("Load"));
					break;
				case Responder.GameSubState.CareerSelectionMode:
					RunEntry(state, typeof(CareerSelectionDialog).GetMethod("Show", new[] { typeof(bool) }));
					break;
				default:
					if (state.ToString().StartsWith("CAS"))
					{
						CASMode mode;
						if (kCASModes.TryGetValue(state, out mode))
						{
							GameStandIn.Set("CASModel.CASMode", mode);
						}
						Run(CASController.LoadFullCASMode);
					}
					break;
			}
		}

		private static void Leave(Responder.GameSubState state)
		{
			switch (state)
			{
				case Responder.GameSubState.PlayFlow:
					PlayFlowController.Unload();
					break;
				case Responder.GameSubState.EditTown:
					EditTownController.Unload();
					break;
				case Responder.GameSubState.LiveMode:
					HudController.Unload();
					break;
				case Responder.GameSubState.BuildMode:
					BuildController.Unload();
					break;
				case Responder.GameSubState.BuyMode:
					BuyController.Unload();
					break;
				case Responder.GameSubState.BluePrint:
					BlueprintController.Unload();
					break;
				case Responder.GameSubState.ShoppingMode:
					ShoppingController.Unload();
					break;
				default:
					if (state.ToString().StartsWith("CAS"))
					{
						CASController.Unload();
					}
					break;
			}
		}

		// Runs in a task, as the game runs the UI's entry points.
		private static void Run(Function function)
		{
			Simulator.AddObject(new OneShotFunctionTask(function));
		}

		// A public static entry point of the UI, called inside a task; its result is shown when it returns.
		public static void Call(string name, List<string> args)
		{
			int dot = name.LastIndexOf('.');
			Type type = typeof(UIManager).Assembly.GetType(name.Substring(0, dot), true);
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name != name.Substring(dot + 1) || parameters.Length != args.Count)
				{
					continue;
				}
				object[] values = new object[args.Count];
				try
				{
					for (int i = 0; i < args.Count; i++)
					{
						values[i] = GameStandIn.FromText(parameters[i].ParameterType, args[i]);
					}
				}
				catch (Exception)
				{
					continue;
				}
				RunEntry(method, values);
				return;
			}
			throw new ArgumentException("No public static " + name + " takes " + args.Count + " such arguments");
		}

		// Runs an entry point in a task; its result, and what it wrote into ref and out arguments, show when it returns.
		private static void RunEntry(MethodInfo method, object[] values)
		{
			Run(() =>
			{
				object result = method.Invoke(null, values);
				string shown = method.DeclaringType.FullName + "." + method.Name + " => " + (method.ReturnType == typeof(void) ? "done" : Convert.ToString(result, CultureInfo.InvariantCulture));
				foreach (ParameterInfo parameter in method.GetParameters())
				{
					if (parameter.ParameterType.IsByRef)
					{
						shown += ", " + parameter.Name + " => " + Convert.ToString(values[parameter.Position], CultureInfo.InvariantCulture);
					}
				}
				lock (sResults)
				{
					sResults.Add(shown);
				}
			});
		}

		// An entry point that a game state calls with what was set for it: "STATE.argument".
		private static void RunEntry(Responder.GameSubState state, MethodInfo method)
		{
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < values.Length; i++)
			{
				string name = state + "." + parameters[i].Name;
				values[i] = GameStandIn.IsSet(name) || !parameters[i].ParameterType.IsInterface ? GameStandIn.Build(parameters[i].ParameterType, name) : null;
			}
			RunEntry(method, values);
		}

		private static uint Number(string text)
		{
			return text.StartsWith("0x") ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text, CultureInfo.InvariantCulture);
		}

		// Words split on spaces; a word in double quotes may hold spaces.
		private static List<string> Split(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach (char c in line.Trim())
			{
				if (c == '"')
				{
					quoted = !quoted;
					word = word ?? new StringBuilder();
				}
				else if (c == ' ' && !quoted)
				{
					if (word != null)
					{
						words.Add(word.ToString());
					}
					word = null;
				}
				else
				{
					word = (word ?? new StringBuilder()).Append(c);
				}
			}
			if (word != null)
			{
				words.Add(word.ToString());
			}
			return words;
		}
	}
}
