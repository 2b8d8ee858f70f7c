// Stand-in for the host: conversion between design preset strings and their parsed templates.
using System.Collections.Generic;
using Sims3.Metadata;

namespace Sims3.SimIFace.CAS
{
	public static class SimBuilder
	{
		public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntryFromPresetString(string preset)
		{
			return new KeyValuePair<string, Dictionary<string, Complate>>(string.Empty, null);
		}

		public static string GetPresetStringFromPresetEntry(KeyValuePair<string, Dictionary<string, Complate>> entry)
		{
			return string.Empty;
		}
	}
}
