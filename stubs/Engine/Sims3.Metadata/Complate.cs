// Stand-in for the host: a texture composition template (pattern, material or preset) and its variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
	public class Complate : ICloneable
	{
		public const string kNameAttribute = "name";
		public const string kTypeAttribute = "type";
		public const string kEnabledAttribute = "enabled";
		private const string kVariableAttribute = "variable";
		private const string kCategoryAttribute = "category";
		private const string kKeyAttribute = "key";

		public class Variable
		{
			public static class Types
			{
				public const string Bool = "bool";
				public const string Pattern = "pattern";
			}

			private Dictionary<string, string> mAttributes = new Dictionary<string, string>();

			public string Name { get; set; }

			public string Type { get; set; }

			public string Value { get; set; }

			// An attribute the variable does not have reads as empty.
			public string this[string attribute]
			{
				get
				{
					string value;
					return mAttributes.TryGetValue(attribute, out value) ? value : string.Empty;
				}
				set { mAttributes[attribute] = value; }
			}
		}

		public class TextureStep
		{
			private Dictionary<string, string> mAttributes = new Dictionary<string, string>();

			public string this[string attribute]
			{
				get
				{
					string value;
					mAttributes.TryGetValue(attribute, out value);
					return value;
				}
				set { mAttributes[attribute] = value; }
			}
		}

		public class TextureDestination
		{
			public TextureStep[] Steps = new TextureStep[0];
		}

		public class TexturePart
		{
			public TextureDestination[] Destinations = new TextureDestination[0];
		}

		private Dictionary<string, string> mParameters = new Dictionary<string, string>();

		public string Name { get; set; }

		public string Category { get; set; }

		public ResourceKey Key { get; set; } = ResourceKey.kInvalidResourceKey;

		public uint SoundMaterial
		{
			get { return 0u; }
		}

		public Variable[] Variables { get; set; } = new Variable[0];

		public TexturePart[] Parts { get; } = new TexturePart[0];

		public TexturePart[] ProcessedParts { get; } = new TexturePart[0];

		public string this[string parameter]
		{
			get
			{
				string value;
				mParameters.TryGetValue(parameter, out value);
				return value;
			}
			set { mParameters[parameter] = value; }
		}

		public Variable FindVariable(string name)
		{
			foreach (Variable variable in Variables)
			{
				if (variable.Name == name)
				{
					return variable;
				}
			}
			return null;
		}

		public void Parse(XmlDocument document)
		{
		}

		public void Process()
		{
		}

		// Adds this design to the preset: its name, and each of its patterns under its variable (see ProcessPreset).
		public void AddToPreset(XmlDocument preset, Dictionary<string, Complate> complates)
		{
			XmlElement design = preset.CreateElement("complate");
			design.SetAttribute(kNameAttribute, Name);
			foreach (Variable variable in Variables)
			{
				Complate pattern;
				if (variable.Type == Variable.Types.Pattern && complates.TryGetValue(variable.Name, out pattern))
				{
					XmlElement element = preset.CreateElement(Variable.Types.Pattern);
					element.SetAttribute(kVariableAttribute, variable.Name);
					element.SetAttribute(kNameAttribute, pattern.Name);
					element.SetAttribute(kCategoryAttribute, pattern.Category);
					element.SetAttribute(kKeyAttribute, pattern.Key.ToString());
					design.AppendChild(element);
				}
			}
			preset.DocumentElement.AppendChild(design);
		}

		public object Clone()
		{
			Complate copy = (Complate)MemberwiseClone();
			copy.mParameters = new Dictionary<string, string>(mParameters);
			return copy;
		}

		public TextureCompositor CreateTextureCompositor()
		{
			return new TextureCompositor();
		}

		public TextureCompositor CreateTextureCompositor(string destination, string step, uint index)
		{
			return new TextureCompositor();
		}

		public Hashtable CreateTextureCompositors(uint index)
		{
			return new Hashtable();
		}

		// A template shows as its name.
		public override string ToString()
		{
			return Name;
		}

		public static Complate FromXml(ResourceKey key)
		{
			return null;
		}

		// A preset holds a design, <preset><complate name="Chair"><pattern variable="Pattern A" name="Plain"
		// category="Fabric" key="TYPE:GROUP:INSTANCE"/></complate></preset>: the design goes into the lookup
		// under its name, which is returned, with a pattern variable for each pattern, put in under it.
		public static string ProcessPreset(XmlDocument preset, Dictionary<string, Complate> complates)
		{
			XmlElement design = preset.DocumentElement.FirstChild as XmlElement;
			if (design == null)
			{
				return null;
			}
			List<Variable> variables = new List<Variable>();
			foreach (XmlNode node in design.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == Variable.Types.Pattern)
				{
					string variable = element.GetAttribute(kVariableAttribute);
					variables.Add(new Variable { Name = variable, Type = Variable.Types.Pattern });
					complates[variable] = new Complate { Name = element.GetAttribute(kNameAttribute), Category = element.GetAttribute(kCategoryAttribute), Key = ResourceKey.FromString(element.GetAttribute(kKeyAttribute)) };
				}
			}
			string name = design.GetAttribute(kNameAttribute);
			complates[name] = new Complate { Name = name, Variables = variables.ToArray() };
			return name;
		}

		public static void ConvertPresetToResourceKeys(XmlDocument preset, Dictionary<string, Complate> complates)
		{
		}

		// The swap holds the preset's design.
		public static bool SetupDesignSwap(DesignModeSwap swap, SortedList<string, Complate> modelGroups, string preset, bool useStencils, SortedList<string, bool> stencils)
		{
			swap.Preset = preset;
			return true;
		}
	}
}
