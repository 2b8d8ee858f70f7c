// Stand-in for the game: every model interface of the UI is answered by this one proxy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Sims3.UI;
using Sims3.UI.Store;

namespace Sims3.Game
{
	// Answers what was set for a member ("Model.Member"), else an empty default; records every call;
	// keeps the handlers of the model's events so that the start or a test can raise them.
	public class GameStandIn : DispatchProxy
	{
		public static readonly List<string> Calls = new List<string>();
		public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
		private static readonly Dictionary<string, GameStandIn> sByName = new Dictionary<string, GameStandIn>();
		private static readonly Dictionary<string, object> sObjects = new Dictionary<string, object>();
		private static readonly Dictionary<string, int> sCallCounts = new Dictionary<string, int>();
		private static readonly HashSet<string> sSetByStart = new HashSet<string>();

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
			sSetByStart.Clear();
			sObjects.Clear();
			sCallCounts.Clear();
		}

		// Sets the answer of "Model.Member"; text is converted to the member's type when it is asked.
		public static void Set(string member, object value)
		{
			Answers[member] = value;
			sSetByStart.Remove(member);
		}

		// An answer the start's command sets: a plain value (a number, an enum) must parse as what the model answers;
		// no purchase of the game's store answers by it.
		public static void SetFromStart(string member, string value)
		{
			Type answered = AnswerType(member);
			if (answered != null && (answered.IsEnum || answered.IsPrimitive))
			{
				FromText(answered, value);
			}
			Set(member, value);
			sSetByStart.Add(member);
		}

		// What "Model.Member" (or "Model.Member.K") answers, where the model is a stand-in's or one of the game's; else null.
		private static Type AnswerType(string name)
		{
			string[] parts = name.Split('.');
			int member = parts.Length - (parts.Length > 2 && char.IsDigit(parts[parts.Length - 1][0]) ? 2 : 1);
			string model = string.Join(".", parts, 0, member);
			GameStandIn known;
			PropertyInfo root = typeof(IResponder).GetProperty(model);
			IEnumerable<Type> types = sByName.TryGetValue(model, out known) ? known.GetType().GetInterfaces() : root != null ? root.PropertyType.GetInterfaces().Append(root.PropertyType) : new Type[0];
			MethodInfo method = types.SelectMany(t => t.GetMethods()).FirstOrDefault(m => m.Name == parts[member] || m.Name == "get_" + parts[member]);
			return method == null ? null : method.ReturnType;
		}

		// Raises event "Model.Event" with the given arguments (text as in FromText); false if nobody listens.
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
				converted[i] = i >= args.Length ? Default(parameters[i].ParameterType, null) : args[i] is string ? FromText(parameters[i].ParameterType, (string)args[i]) : Convert(args[i], parameters[i].ParameterType);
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
			// A purchase of the game's store answers unpaid, whatever the start set for it under any name: only a test's own call may set one.
			if (method.DeclaringType == typeof(IStoreUIModel) && member.StartsWith("Purchase") && sSetByStart.Any(k => k == key || k.StartsWith(key + ".") || k.StartsWith(key + "(")))
			{
				Record(key + "(" + ShowArgs(args) + ") => unpaid");
				return returnType == typeof(void) ? null : Default(returnType, null);
			}
			if (!(name.StartsWith("get_") && returnType.IsInterface && !Answers.ContainsKey(key)))
			{
				object shown;
				Record(key + (name.StartsWith("get_") ? "" : "(" + ShowArgs(args) + ")") + (Answers.TryGetValue(key, out shown) ? " => " + System.Convert.ToString(shown, CultureInfo.InvariantCulture) : ""));
			}
			FillByRef(key, method.GetParameters(), args);
			CallBack(key, method.GetParameters(), args);
			if (returnType == typeof(void))
			{
				return null;
			}
			// An answer set for the call as "calls" shows it, "Model.Method(arguments)", before one for every call.
			string call = key + "(" + ShowArgs(args) + ")";
			if (!name.StartsWith("get_") && IsSet(call))
			{
				return Build(returnType, call);
			}
			// A plain answer for the K-th call only: "Model.Member.K".
			string nth = key + "." + sCallCounts[key];
			if (Answers.ContainsKey(nth) && !IsCollection(returnType) && !IsComposite(returnType) && !returnType.IsInterface)
			{
				return Build(returnType, nth);
			}
			if (IsSet(key))
			{
				return Build(returnType, key);
			}
			if (member == "LocalizeString" || member == "FillInTokens")
			{
				return Localized(args);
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

		// The game fills out and ref arguments with what was set for "Model.Method.argument", or on the
		// K-th call with what was set for "Model.Method.argument.K"; it adds to a list handed to it the
		// items set for "Model.Method.argument".
		private static void FillByRef(string key, ParameterInfo[] parameters, object[] args)
		{
			int count;
			sCallCounts.TryGetValue(key, out count);
			sCallCounts[key] = ++count;
			for (int i = 0; i < parameters.Length; i++)
			{
				string name = key + "." + parameters[i].Name;
				if (parameters[i].ParameterType.IsByRef && IsSet(IsSet(name + "." + count) ? name += "." + count : name))
				{
					args[i] = Build(parameters[i].ParameterType.GetElementType(), name, args[i]);
				}
				else if (args[i] is IList && !((IList)args[i]).IsFixedSize && IsSet(name))
				{
					foreach (object item in (IList)Build(parameters[i].ParameterType, name))
					{
						((IList)args[i]).Add(item);
					}
				}
				else if (parameters[i].ParameterType.IsByRef && args[i] == null)
				{
					args[i] = Default(parameters[i].ParameterType.GetElementType(), null);
				}
			}
		}

		// The game calls back a delegate handed to it when "Model.Method.argument" is set: with that value
		// for a one-argument delegate, else with what is set under "Model.Method.argument.parameter".
		private static void CallBack(string key, ParameterInfo[] parameters, object[] args)
		{
			for (int i = 0; i < parameters.Length; i++)
			{
				string name = key + "." + parameters[i].Name;
				Delegate callback = args[i] as Delegate;
				if (callback == null || !IsSet(name))
				{
					continue;
				}
				ParameterInfo[] callbackParameters = callback.GetType().GetMethod("Invoke").GetParameters();
				object[] values = new object[callbackParameters.Length];
				for (int j = 0; j < values.Length; j++)
				{
					string valueName = callbackParameters.Length == 1 && Answers.ContainsKey(name) ? name : name + "." + callbackParameters[j].Name;
					values[j] = IsSet(valueName) ? Build(callbackParameters[j].ParameterType, valueName) : Default(callbackParameters[j].ParameterType, null);
				}
				callback.DynamicInvoke(values);
			}
		}

		// Without an answer the game's text is its key followed by its parameters, so each screen shows
		// which text the code chose.
		private static string Localized(object[] args)
		{
			object[] parameters = args[args.Length - 1] as object[] ?? new object[0];
			string entry = args.OfType<string>().FirstOrDefault() ?? "0x" + System.Convert.ToUInt64(args[0]).ToString("X");
			return parameters.Length == 0 ? entry : entry + " (" + string.Join(", ", parameters) + ")";
		}

		// True if an answer was set for the name or for anything under it ("name.Member", "name.K").
		public static bool IsSet(string name)
		{
			return Answers.ContainsKey(name) || Answers.Keys.Any(k => k.StartsWith(name + "."));
		}

		// What the game hands over under a name: the answer set for it, converted to the type; for a
		// collection, as many items as the answer says, item K built under "name.K" (a dictionary's key
		// under "name.K.Key" if set, else under "name.K" if it is an object, else K); a stand-in of that name for an interface; a delegate that records
		// its calls; else an object (the one given, or one kept under that name) with each public field
		// and property that has something set under "name.Member" built the same way.
		public static object Build(Type type, string name, object into = null)
		{
			object answer;
			int count = 0;
			// An item of an untyped list (object), or of a class with subclasses, is built as the type named under "name.Type".
			if (Answers.TryGetValue(name + ".Type", out answer) && type.IsAssignableFrom(TypeNamed((string)answer)))
			{
				type = TypeNamed((string)answer);
			}
			if (Answers.TryGetValue(name, out answer) && !(answer is string && IsCollection(type) && int.TryParse((string)answer, out count)))
			{
				return answer is string && (string)answer != name ? FromText(type, (string)answer, into) : Convert(answer, type);
			}
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), count);
				for (int i = 0; i < count; i++)
				{
					array.SetValue(Build(type.GetElementType(), name + "." + (i + 1)), i);
				}
				return array;
			}
			if (IsCollection(type))
			{
				Type[] arguments = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object) };
				object collection = Default(type, null);
				for (int i = 1; i <= count; i++)
				{
					string item = name + "." + i;
					if (collection is IDictionary)
					{
						object key = IsSet(item + ".Key") ? Build(arguments[0], item + ".Key") : IsComposite(arguments[0]) || arguments[0].IsInterface ? Build(arguments[0], item) : Convert(i.ToString(CultureInfo.InvariantCulture), arguments[0]);
						((IDictionary)collection).Add(key, Build(arguments[1], item));
					}
					else
					{
						((IList)collection).Add(Build(arguments[0], item));
					}
				}
				return collection;
			}
			if (type.IsInterface)
			{
				object standIn;
				if (!sObjects.TryGetValue(type.FullName + " " + name, out standIn))
				{
					GameStandIn known;
					standIn = sObjects[type.FullName + " " + name] = sByName.TryGetValue(name, out known) && type.IsInstanceOfType(known) ? known : Create(type, name);
				}
				return standIn;
			}
			if (typeof(Delegate).IsAssignableFrom(type))
			{
				return Recorder(type, name);
			}
			if (!IsComposite(type))
			{
				return Default(type, null);
			}
			// An object made through its constructor is kept for the arguments it was made from; a struct is made
			// afresh, so that it holds nothing of an answer since removed.
			string kept = name + (type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType ? "" : Arguments(type, name));
			if (into == null && (type.IsValueType || !sObjects.TryGetValue(kept, out into)) || !type.IsInstanceOfType(into))
			{
				into = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : Construct(type, name);
			}
			sObjects[kept] = into;
			foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				FieldInfo field = member as FieldInfo;
				PropertyInfo property = member as PropertyInfo;
				if (field != null && !field.IsInitOnly && IsSet(name + "." + field.Name))
				{
					field.SetValue(into, Build(field.FieldType, name + "." + field.Name, field.GetValue(into)));
				}
				else if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0 && IsSet(name + "." + property.Name))
				{
					property.SetValue(into, Build(property.PropertyType, name + "." + property.Name));
				}
				// Unset, a text, list or array is empty, as every other answer is.
				else if (field != null && !field.IsInitOnly && (field.FieldType == typeof(string) || IsCollection(field.FieldType)) && field.GetValue(into) == null)
				{
					field.SetValue(into, Default(field.FieldType, null));
				}
				else if (property != null && property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0 && (property.PropertyType == typeof(string) || IsCollection(property.PropertyType)) && property.GetValue(into) == null)
				{
					property.SetValue(into, Default(property.PropertyType, null));
				}
			}
			return into;
		}

		// A class (or struct) without a parameterless constructor: made through its longest constructor when something is set
		// under one of its arguments ("name.argument"; the others default), else left uninitialized.
		private static ConstructorInfo LongestConstructor(Type type)
		{
			return type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
		}

		// The constructor arguments set for a name, as text.
		private static string Arguments(Type type, string name)
		{
			ConstructorInfo constructor = LongestConstructor(type);
			object answer;
			return constructor == null ? "" : "(" + string.Join(", ", constructor.GetParameters().Select(p => Answers.TryGetValue(name + "." + p.Name, out answer) ? p.Name + "=" + answer : "")) + ")";
		}

		private static object Construct(Type type, string name)
		{
			ConstructorInfo constructor = LongestConstructor(type);
			if (constructor == null || !constructor.GetParameters().Any(p => IsSet(name + "." + p.Name)))
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
			return constructor.Invoke(constructor.GetParameters().Select(p => IsSet(name + "." + p.Name) ? Build(p.ParameterType, name + "." + p.Name) : Default(p.ParameterType, null)).ToArray());
		}

		private static Type TypeNamed(string name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		}

		// A value given as text: itself for text, numbers, enums and ids; "null"; what the UI holds, named by a
		// type's public static member and the public members after it ("Sims3.UI.X.Instance.Items()"); else the
		// name under which it was set (a collection's items, a stand-in, a delegate, an object's members).
		public static object FromText(Type type, string text, object into = null)
		{
			if (text == "null")
			{
				return null;
			}
			object held;
			if (type != typeof(string) && HeldByUI(text, out held))
			{
				return Convert(held, type);
			}
			return IsComposite(type) || IsCollection(type) || type.IsInterface || typeof(Delegate).IsAssignableFrom(type) ? Build(type, text, into) : Convert(text, type);
		}

		// Reads "Type.Member.Member()...": the first member static, each next one of the value before it (null on null).
		private static bool HeldByUI(string text, out object value)
		{
			value = null;
			string[] parts = text.Split('.');
			for (int i = parts.Length - 1; i > 0; i--)
			{
				Type type = TypeNamed(string.Join(".", parts, 0, i));
				if (type == null)
				{
					continue;
				}
				for (int j = i; j < parts.Length && (value != null || j == i); j++)
				{
					string member = parts[j].EndsWith("()") ? parts[j].Substring(0, parts[j].Length - 2) : parts[j];
					BindingFlags flags = BindingFlags.Public | (j == i ? BindingFlags.Static : BindingFlags.Instance);
					Type owner = j == i ? type : value.GetType();
					PropertyInfo property = owner.GetProperty(member, flags);
					FieldInfo field = owner.GetField(member, flags);
					MethodInfo method = owner.GetMethod(member, flags, Type.EmptyTypes);
					if (property == null && field == null && method == null)
					{
						return false;
					}
					value = property != null ? property.GetValue(value) : field != null ? field.GetValue(value) : method.Invoke(value, null);
				}
				return true;
			}
			return false;
		}

		private static bool IsCollection(Type type)
		{
			return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && (type.IsArray || (type.IsGenericType || typeof(IList).IsAssignableFrom(type)) && Default(type, null) is ICollection);
		}

		// A class or struct with members of its own, as against text, numbers, enums, ids and plain objects (given as text).
		private static bool IsComposite(Type type)
		{
			return !type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(object) && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
				&& !TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string)) && type.GetConstructor(new[] { typeof(ulong) }) == null;
		}

		// A delegate that the game hands in: it records its call and its arguments, and returns the default.
		private static Delegate Recorder(Type type, string name)
		{
			MethodInfo invoke = type.GetMethod("Invoke");
			ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			Expression record = Expression.Call(typeof(GameStandIn).GetMethod(nameof(Record), BindingFlags.NonPublic | BindingFlags.Static),
				Expression.Call(typeof(string).GetMethod(nameof(string.Concat), new[] { typeof(string), typeof(string), typeof(string) }), Expression.Constant(name + "("),
					Expression.Call(typeof(GameStandIn).GetMethod(nameof(ShowArgs), BindingFlags.NonPublic | BindingFlags.Static), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))))),
					Expression.Constant(")")));
			return Expression.Lambda(type, Expression.Block(invoke.ReturnType, record, Expression.Default(invoke.ReturnType)), parameters).Compile();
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
				ConstructorInfo id = target.GetConstructor(new[] { typeof(ulong) });
				if (id != null)
				{
					return id.Invoke(new[] { TypeDescriptor.GetConverter(typeof(ulong)).ConvertFromInvariantString(text) });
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

		// A value as the output shows it: text quoted, a collection's items, an object or struct that has no
		// text of its own by its public fields and properties (at the top level).
		public static string Show(object value)
		{
			return Show(value, true);
		}

		private static string Show(object value, bool members)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is string)
			{
				return "\"" + value + "\"";
			}
			if (value is IEnumerable)
			{
				return "[" + ShowArgs(((IEnumerable)value).Cast<object>().ToArray()) + "]";
			}
			// An object the game handed over shows as the name it was set under; another of the UI's, by its fields.
			string name = sObjects.FirstOrDefault(p => ReferenceEquals(p.Value, value) && !(p.Value is GameStandIn)).Key;
			Type type = value.GetType();
			if (name != null && !type.IsValueType)
			{
				return name;
			}
			// A key and value pair shows as both, each as a value shows.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
			{
				return "[" + Show(type.GetProperty("Key").GetValue(value), false) + ", " + Show(type.GetProperty("Value").GetValue(value), false) + "]";
			}
			Type declaring = type.GetMethod("ToString", Type.EmptyTypes).DeclaringType;
			if (members && IsComposite(type) && (declaring == typeof(object) || declaring == typeof(ValueType)))
			{
				IEnumerable<string> fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + Show(f.GetValue(value), false));
				IEnumerable<string> properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Select(p => p.Name + "=" + Show(p.GetValue(value), false));
				return "{" + string.Join(", ", fields.Concat(properties)) + "}";
			}
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		// The name it answers under, as a result shows it.
		public override string ToString()
		{
			return mName;
		}
	}
}
