// Stand-in for the host: the game's part that starts the UI, moves between game states, and
// carries out the typed commands of the start and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
		private const string kInteractiveLoadScreens = "LoadingScreenController.sInteractiveLoadScreens";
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
		private static uint sMainMenuLayout;
		private static readonly List<string> sResults = new List<string>();
		private static ObjectGuid sMapTags = ObjectGuid.InvalidObjectGuid;
		private static bool sSceneReady;

		// Sets what the game hands the UI, then touches UIManager: its static constructor registers
		// the callbacks, loads the custom controls and builds the window hierarchy.
		public static void Boot()
		{
			if (NativeUI != null)
			{
				return;
			}
			NativeUI = new NativeUIManager(AppContext.BaseDirectory);
			NativeUI.HostAnswer = (name, type) => GameStandIn.IsSet(name) ? GameStandIn.Build(type, name) : null;
			UserToolUtils.Catalog = NativeUI.HostAnswer;
			AppDomain.CurrentDomain.SetData("UIManager", FinalizerSafeUIManager.Create(NativeUI));
			AppDomain.CurrentDomain.SetData("CASUtils", GameStandIn.Create<ICASUtils>("CASUtils"));
			Responder.Instance = GameStandIn.Create<IResponder>(GameStandIn.RootName);
			// Signed in, the online service holds what was set under its query's name.
			OnlineFeatures.Service = (query, type) => GameStandIn.IsSet(query) ? GameStandIn.Build(type, query) : null;
			UserToolUtils.OnCollectionChanged += LoadCollections;
			UIManager.GetMainWindow();
		}

		// The game's collection info follows the engine's collections: one created or renamed there is named so in it.
		private static void LoadCollections()
		{
			const string data = "BuyModel.CollectionInfo.CollectionData";
			object given;
			int count = GameStandIn.Answers.TryGetValue(data, out given) ? int.Parse(given.ToString(), CultureInfo.InvariantCulture) : 0;
			foreach (KeyValuePair<ulong, string> collection in UserToolUtils.CollectionNames)
			{
				string id = collection.Key.ToString(CultureInfo.InvariantCulture);
				int item = Enumerable.Range(1, count).FirstOrDefault(k => GameStandIn.Answers.TryGetValue(data + "." + k + ".CollectionId", out given) && given.ToString() == id);
				if (item == 0)
				{
					item = ++count;
					GameStandIn.Set(data, count.ToString(CultureInfo.InvariantCulture));
					GameStandIn.Set(data + "." + item + ".CollectionId", id);
				}
				GameStandIn.Set(data + "." + item + ".CollectionName", collection.Value);
			}
		}

		// The game loads the main menu's layout itself; its root is the MainMenu custom control.
		public static string ShowMainMenu()
		{
			sMainMenuLayout = LoadGameEntry("MainMenu");
			return Frames(kFramesPerCommand);
		}

		// A layout the game loads itself, rooted at a custom control: MainMenu, or in launcher mode
		// (-ccinstall, -ccuninstall, -ccenable) ContentInstaller.
		private static uint LoadGameEntry(string layout)
		{
			return NativeUI.LoadLayoutAndAddToWindowByID(ResourceKey.CreateUILayoutKey(layout, 0), (uint)UICategory.GameEntry);
		}

		// The game takes the main menu's layout down when it leaves the menu.
		public static void LeaveMainMenu()
		{
			NativeUI.ShutdownLayout(sMainMenuLayout);
			NativeUI.DestroyLayout(sMainMenuLayout);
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

		// One command: show, click [PARENT/]ID [X Y], type ID TEXT, enter ID, pick ID N, slide ID VALUE, trigger CODE, mouse [PARENT/]ID [right]down|up|move [X Y],
		// store ID [TEXT], load LAYOUT, frames N, state STATE [LOT], set Model.Member VALUE, raise Model.Event ARGS, call Type.Method ARGS, calls.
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
					done = NativeUI.Click(Parent(words[1]), Number(Last(words[1])), Point(words, 2));
					break;
				case "type":
					done = NativeUI.Type(Number(words[1]), words.Count > 2 ? words[2] : "");
					break;
				case "enter":
					done = NativeUI.Enter(Number(words[1]));
					break;
				case "pick":
					done = NativeUI.Pick(Number(words[1]), int.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "slide":
					done = NativeUI.Slide(Parent(words[1]), Number(Last(words[1])), int.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "store":
					done = NativeUI.StoreMessage((int)Number(words[1]), words.Count > 2 ? words[2] : "");
					break;
				case "trigger":
					done = NativeUI.Trigger(Number(words[1]));
					break;
				case "mouse":
					done = NativeUI.Mouse(Parent(words[1]), Number(Last(words[1])), words[2].EndsWith("down") ? 0x06u : words[2].EndsWith("up") ? 0x07u : 0x08u, words[2].StartsWith("right"), Point(words, 3));
					break;
				case "load":
					LoadGameEntry(words[1]);
					break;
				case "frames":
					return Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
				case "state":
					Enter((Responder.GameSubState)Enum.Parse(typeof(Responder.GameSubState), words[1], true), words.Count > 2 ? ulong.Parse(words[2], CultureInfo.InvariantCulture) : 0);
					break;
				case "set":
					// The store answers unpaid: no purchase answer (nor its result callback) that the start sets is answered.
					GameStandIn.SetFromStart(words[1], words.Count > 2 ? words[2] : "");
					// The game hands the loader its interactive screens (layout, findable objects) as they are set.
					if (words[1].StartsWith(kInteractiveLoadScreens))
					{
						LoadingScreenController.sInteractiveLoadScreens = (List<InteractiveLoadingData>)GameStandIn.Build(typeof(List<InteractiveLoadingData>), kInteractiveLoadScreens);
					}
					break;
				case "raise":
					done = GameStandIn.Raise(words[1], words.GetRange(2, words.Count - 2).ToArray());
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
			if (state != Responder.GameSubState.None && state != Responder.GameSubState.LiveMode && MapTagController.Instance == null)
			{
				// The game's world keeps its map tags from the first mode that shows it (live mode makes its own).
				sMapTags = Simulator.AddObject(new MapTagController());
			}
			switch (state)
			{
				case Responder.GameSubState.PlayFlow:
					Run(PlayFlowController.Load);
					break;
				case Responder.GameSubState.EditTown:
					Run(() => EditTownController.Load());
					break;
				case Responder.GameSubState.LiveMode:
					Run(LoadLiveMode);
					break;
				case Responder.GameSubState.BuildMode:
					// The game builds, buys and places blueprints over the live-mode HUD; its auto-roof product is the default one unless given.
					if (!GameStandIn.IsSet("BuildModel.GetAutoRoofProduct"))
					{
						GameStandIn.Set("BuildModel.GetAutoRoofProduct", new Sims3.SimIFace.BuildBuy.BuildBuyProduct());
					}
					Run(LoadHud);
					Run(ReadyScene);
					Run(() => BuildController.Load(lotId));
					Run(ForwardSceneToUserTools);
					break;
				case Responder.GameSubState.BuyMode:
					Run(LoadHud);
					Run(ReadyScene);
					Run(() => BuyController.Load(lotId));
					Run(ForwardSceneToUserTools);
					break;
				case Responder.GameSubState.BluePrint:
					Run(LoadHud);
					Run(ReadyScene);
					Run(() => BlueprintController.Load(lotId));
					Run(ForwardSceneToUserTools);
					break;
				case Responder.GameSubState.ShoppingMode:
					RunEntry(state, typeof(ShoppingController).GetMethod("Load"));
					break;
				case Responder.GameSubState.CareerSelectionMode:
					// The game chooses a career over the live-mode HUD.
					Run(LoadHud);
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
				case Responder.GameSubState.CareerSelectionMode:
					UIManager.GetSceneWindow().StopForwardingAllEvents();
					UnloadHud();
					PieMenu.MenuItemSelected -= OnMenuItemSelected;
					PieMenu.Unload();
					Simulator.DestroyObject(sMapTags);
					break;
				case Responder.GameSubState.BuildMode:
					BuildController.Unload();
					UnloadHud();
					UIManager.GetSceneWindow().StopForwardingAllEvents();
					break;
				case Responder.GameSubState.BuyMode:
					BuyController.Unload();
					UnloadHud();
					UIManager.GetSceneWindow().StopForwardingAllEvents();
					break;
				case Responder.GameSubState.BluePrint:
					BlueprintController.Unload();
					UnloadHud();
					UIManager.GetSceneWindow().StopForwardingAllEvents();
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

		// The HUD and its notifications that live mode, and build, buy, blueprint and career choice over it, bring up: the game keeps the sims'
		// image cache and the ranges of the six motives, plain unless given.
		private static void LoadHud()
		{
			if (!GameStandIn.IsSet("HudModel.SimImageCache"))
			{
				GameStandIn.Set("HudModel.SimImageCache", new HUDSimImageCache());
			}
			foreach (string range in new[] { "HudModel.MotiveValueMins", "HudModel.MotiveValueMaxs" })
			{
				if (!GameStandIn.IsSet(range))
				{
					GameStandIn.Set(range, "6");
				}
			}
			HudController.Load();
			NotificationManager.Load();
		}

		private static void UnloadHud()
		{
			HudController.Unload();
			NotificationManager.Unload();
		}

		// The live state: the HUD (its layer shown once it is up), the pie menu and the map tags (with the
		// game's map tag table, plain unless given).
		private static void LoadLiveMode()
		{
			LoadHud();
			UIManager.GetUITopWindow().GetChildByID((uint)UICategory.NewHUD, true).Visible = true;
			ReadyScene();
			UIManager.GetSceneWindow().StartForwardingEventsToGame();
			PieMenu.Load();
			PieMenu.MenuItemSelected += OnMenuItemSelected;
			// The map tags model that the game creates is the one its property answers.
			if (!GameStandIn.IsSet("Responder.CreateMapTagsModel") && Responder.Instance.MapTagsModel != null)
			{
				GameStandIn.Set("Responder.CreateMapTagsModel", "MapTagsModel");
			}
			if (MapTagController.sSpreadsheetData == null)
			{
				Dictionary<MapTagType, MapTagController.MapTagData> data = new Dictionary<MapTagType, MapTagController.MapTagData>();
				foreach (MapTagType type in Enum.GetValues(typeof(MapTagType)))
				{
					data[type] = new MapTagController.MapTagData { TagType = type };
				}
				MapTagController.SetMapTagData(data);
			}
			Simulator.DestroyObject(sMapTags);
			sMapTags = Simulator.AddObject(new MapTagController());
		}

		// The world's scene window sends its mouse events to the game, or to the user tools (its Init starts that).
		private static void ReadyScene()
		{
			if (!sSceneReady)
			{
				UIManager.GetSceneWindow().Init();
				sSceneReady = true;
			}
		}

		// The game's build, buy and blueprint states send the scene window's input (keys, mouse) to the user tools.
		private static void ForwardSceneToUserTools()
		{
			UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
		}

		// The game acts on the pie menu item picked.
		private static void OnMenuItemSelected(MenuItem item)
		{
			lock (sResults)
			{
				sResults.Add("PieMenu.MenuItemSelected => " + item.mName);
			}
		}

		// Runs in a task, as the game runs the UI's entry points.
		private static void Run(Function function)
		{
			// The UI's one-shot task swallows what its function throws: the start shows it, as a failing command.
			Simulator.AddObject(new OneShotFunctionTask(() =>
			{
				try
				{
					function();
				}
				catch (Exception e) when (!((e.InnerException ?? e) is ResetException))
				{
					lock (sResults)
					{
						sResults.Add("Error: " + (e.InnerException ?? e).Message);
					}
				}
			}));
		}

		// A public static entry point of the UI, called inside a task; its result is shown when it returns.
		public static void Call(string name, List<string> args)
		{
			int dot = name.LastIndexOf('.');
			// An entry point of the UI, or of the engine where the game calls it.
			Type type = typeof(UIManager).Assembly.GetType(name.Substring(0, dot)) ?? typeof(World).Assembly.GetType(name.Substring(0, dot), true);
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
						Type given = parameters[i].ParameterType;
						values[i] = GameStandIn.FromText(given.IsByRef ? given.GetElementType() : given, args[i]);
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

		// Runs an entry point in a task; its result is shown when it returns, then what it wrote into ref and out arguments.
		private static void RunEntry(MethodInfo method, object[] values)
		{
			Run(() =>
			{
				object result = method.Invoke(null, values);
				StringBuilder shown = new StringBuilder(method.ReturnType == typeof(void) ? "done" : result as string ?? GameStandIn.Show(result));
				// Then what the UI may have written back: out and ref arguments, lists of numbers.
				foreach (ParameterInfo parameter in method.GetParameters())
				{
					if (parameter.ParameterType.IsByRef || values[parameter.Position] is System.Collections.IList && (parameter.ParameterType.GetElementType() ?? parameter.ParameterType.GetGenericArguments().FirstOrDefault() ?? typeof(object)).IsPrimitive)
					{
						shown.Append(", ").Append(parameter.Name).Append(" = ").Append(GameStandIn.Show(values[parameter.Position]));
					}
				}
				lock (sResults)
				{
					sResults.Add(method.DeclaringType.FullName + "." + method.Name + " => " + shown);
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

		// A control is named by its ID, or PARENT/ID: the one inside the window with ID PARENT.
		private static uint Parent(string path)
		{
			return path.Contains('/') ? Number(path.Substring(0, path.IndexOf('/'))) : 0;
		}

		// A point on screen given as the two words from index (none: null).
		private static Vector2? Point(List<string> words, int index)
		{
			return words.Count > index + 1 ? new Vector2(float.Parse(words[index], CultureInfo.InvariantCulture), float.Parse(words[index + 1], CultureInfo.InvariantCulture)) : (Vector2?)null;
		}

		private static string Last(string path)
		{
			return path.Substring(path.IndexOf('/') + 1);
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
