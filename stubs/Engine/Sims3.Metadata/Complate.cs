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

		public class Variable
		{
			public static class Types
			{
				public const string Bool = "bool";
				public const string Pattern = "pattern";
			}

			private Dictionary<string, string> mAttributes = new Dictionary<string, string>();

			public string Name { get; set; }

			public string Type { get; }

			public string Value { get; set; }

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

		public string Name { get; }

		public string Category { get; }

		public ResourceKey Key
		{
			get { return ResourceKey.kInvalidResourceKey; }
		}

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

		public void AddToPreset(XmlDocument preset, Dictionary<string, Complate> complates)
		{
		}

		public object Clone()
		{
			Complate copy = new Complate();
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

		public static Complate FromXml(ResourceKey key)
		{
			return null;
		}

		public static string ProcessPreset(XmlDocument preset, Dictionary<string, Complate> complates)
		{
			return null;
		}

		public static void ConvertPresetToResourceKeys(XmlDocument preset, Dictionary<string, Complate> complates)
		{
		}

		public static bool SetupDesignSwap(DesignModeSwap swap, SortedList<string, Complate> modelGroups, string preset, bool useStencils, SortedList<string, bool> stencils)
		{
			return false;
		}
	}
}
