// Stand-in for the host: conversion between design preset strings and their parsed templates.
using System.Collections.Generic;
using Sims3.Metadata;

namespace Sims3.SimIFace.CAS
{
	public static class SimBuilder
	{
		// The templates a preset string parses to: what the start set under SimBuilder.GetPresetEntryFromPresetString
		// (its key and value), else none.
		public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntryFromPresetString(string preset)
		{
			object entry = UserToolUtils.Catalog?.Invoke("SimBuilder.GetPresetEntryFromPresetString", typeof(KeyValuePair<string, Dictionary<string, Complate>>));
			return entry != null ? (KeyValuePair<string, Dictionary<string, Complate>>)entry : new KeyValuePair<string, Dictionary<string, Complate>>(string.Empty, null);
		}

		public static string GetPresetStringFromPresetEntry(KeyValuePair<string, Dictionary<string, Complate>> entry)
		{
			return string.Empty;
		}
	}
}
