// Stand-in for the host: a list file of the store's downloads, read by rows. Signed in, the file is what the
// online service holds under "CSVFile_List.PATH": its lines, the labels first, the fields apart by commas;
// else there is no such file.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public class CSVFile_List
	{
		// The engine's reader keeps a row's fields apart by this character.
		private const char kSeparator = '\uE000';

		private string[] mLines;

		public CSVFile_List(string path)
		{
			mLines = OnlineFeatures.Ask("CSVFile_List." + path, new string[0]);
		}

		public string GetLabels()
		{
			return mLines.Length > 0 ? mLines[0].Replace(',', kSeparator) : string.Empty;
		}

		public IEnumerator<string> GetEnumerator()
		{
			for (int i = 1; i < mLines.Length; i++)
			{
				yield return mLines[i].Replace(',', kSeparator);
			}
		}
	}
}
