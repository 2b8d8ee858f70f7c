// Stand-in for the game: every model interface of the UI is answered by this one proxy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Sims3.Game
{
	// Answers what was set for a member ("Model.Member"), else an empty default; records every call;
	// keeps the handlers of the model's events so that the start or a test can raise them.
	public class GameStandIn : DispatchProxy
	{
		public static readonly List<string> Calls = new List<string>();
		public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
		private static readonly Dictionary<string, GameStandIn> sByName = new Dictionary<string, GameStandIn>();

		public const string RootName = "Responder";

		private string mName;
		private readonly Dictionary<string, Delegate> mEvents = new Dictionary<string, Delegate>();
		private readonly Dictionary<string, object> mNested = new Dictionary<string, object>();

		public static T Create<T>(string name)
		{
			return (T)Create(typeof(T), name);
		}

		public static object Create(Type interfaceType, string name)
		{
			object proxy = DispatchProxy.Create(interfaceType, typeof(GameStandIn));
			GameStandIn standIn = (GameStandIn)proxy;
			standIn.mName = name;
			sByName[name] = standIn;
			return proxy;
		}

		public static void Reset()
		{
			lock (Calls)
			{
				Calls.Clear();
			}
			Answers.Clear();
		}

		// Sets the answer of "Model.Member"; text is converted to the member's type when it is asked.
		public static void Set(string member, object value)
		{
			Answers[member] = value;
		}

		// Raises event "Model.Event" with the given arguments; false if nobody listens.
		public static bool Raise(string modelEvent, params object[] args)
		{
			int dot = modelEvent.LastIndexOf('.');
			GameStandIn standIn;
			Delegate handler;
			if (dot < 0 || !sByName.TryGetValue(modelEvent.Substring(0, dot), out standIn)
				|| !standIn.mEvents.TryGetValue(modelEvent.Substring(dot + 1), out handler) || handler == null)
			{
				return false;
			}
			ParameterInfo[] parameters = handler.Method.GetParameters();
			object[] converted = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				converted[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : Default(parameters[i].ParameterType, null);
			}
			handler.DynamicInvoke(converted);
			return true;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			string name = method.Name;
			if (method.IsSpecialName && (name.StartsWith("add_") || name.StartsWith("remove_")))
			{
				string eventName = name.Substring(name.IndexOf('_') + 1);
				Delegate current;
				mEvents.TryGetValue(eventName, out current);
				mEvents[eventName] = name.StartsWith("add_") ? Delegate.Combine(current, (Delegate)args[0]) : Delegate.Remove(current, (Delegate)args[0]);
				return null;
			}
			string member = name.StartsWith("get_") || name.StartsWith("set_") ? name.Substring(4) : name;
			string key = mName + "." + member;
			if (name.StartsWith("set_"))
			{
				Record(key + " = " + Show(args[args.Length - 1]));
				Answers[key] = args[args.Length - 1];
				return null;
			}
			Type returnType = method.ReturnType;
			if (!(name.StartsWith("get_") && returnType.IsInterface && !Answers.ContainsKey(key)))
			{
				Record(key + (name.StartsWith("get_") ? "" : "(" + ShowArgs(args) + ")"));
			}
			if (returnType == typeof(void))
			{
				return null;
			}
			object answer;
			if (Answers.TryGetValue(key, out answer))
			{
				return Convert(answer, returnType);
			}
			object nested;
			if (!mNested.TryGetValue(key, out nested))
			{
				nested = Default(returnType, mName == RootName ? member : key);
				if (returnType.IsInterface && nested != null)
				{
					mNested[key] = nested;
				}
			}
			return nested;
		}

		private static void Record(string call)
		{
			lock (Calls)
			{
				Calls.Add(call);
			}
		}

		private static object Default(Type type, string name)
		{
			if (type == typeof(string))
			{
				return "";
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			if (type.IsInterface)
			{
				if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
				{
					Type[] arguments = type.GetGenericArguments();
					Type list = arguments.Length == 2 ? typeof(Dictionary<,>).MakeGenericType(arguments) : typeof(List<>).MakeGenericType(arguments[0]);
					return type.IsAssignableFrom(list) ? Activator.CreateInstance(list) : null;
				}
				return name != null && !typeof(IEnumerable).IsAssignableFrom(type) ? Create(type, name) : null;
			}
			if (typeof(IEnumerable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}

		private static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			string text = value as string;
			if (text != null)
			{
				if (target.IsEnum)
				{
					return Enum.Parse(target, text, true);
				}
				TypeConverter converter = TypeDescriptor.GetConverter(target);
				if (converter.CanConvertFrom(typeof(string)))
				{
					return converter.ConvertFromInvariantString(text);
				}
			}
			return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}

		private static string ShowArgs(object[] args)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; args != null && i < args.Length; i++)
			{
				text.Append(i == 0 ? "" : ", ").Append(Show(args[i]));
			}
			return text.ToString();
		}

		private static string Show(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is string)
			{
				return "\"" + value + "\"";
			}
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
