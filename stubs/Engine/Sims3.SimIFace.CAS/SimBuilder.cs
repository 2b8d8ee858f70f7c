// Stand-in for the host: conversion between design preset strings and their parsed templates.
using System.Collections.Generic;
using System.Xml;
using Sims3.Metadata;

namespace Sims3.SimIFace.CAS
{
	public static class SimBuilder
	{
		// The templates a preset string parses to: what the start set under SimBuilder.GetPresetEntryFromPresetString
		// (its key and value), else none.
		public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntryFromPresetString(string preset)
		{
			return UserToolUtils.CatalogAnswer("SimBuilder.GetPresetEntryFromPresetString", new KeyValuePair<string, Dictionary<string, Complate>>(string.Empty, null));
		}

		// The preset text of the entry's design (Complate.AddToPreset), empty when the entry has none.
		public static string GetPresetStringFromPresetEntry(KeyValuePair<string, Dictionary<string, Complate>> entry)
		{
			Complate design;
			if (entry.Value == null || entry.Key == null || !entry.Value.TryGetValue(entry.Key, out design))
			{
				return string.Empty;
			}
			XmlDocument preset = new XmlDocument();
			preset.LoadXml("<preset />");
			design.AddToPreset(preset, entry.Value);
			return preset.OuterXml;
		}
	}
}
