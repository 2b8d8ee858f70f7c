// Stand-in for the host: a list file of the store's downloads, read by rows; there is no such file here.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public class CSVFile_List
	{
		public CSVFile_List(string path)
		{
		}

		public string GetLabels()
		{
			return string.Empty;
		}

		public IEnumerator<string> GetEnumerator()
		{
			yield break;
		}
	}
}
