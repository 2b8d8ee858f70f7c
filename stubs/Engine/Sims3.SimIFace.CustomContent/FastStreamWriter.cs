// Stand-in for the host: writes values into a byte buffer for the engine.
using System.IO;

namespace Sims3.SimIFace.CustomContent
{
	public class FastStreamWriter
	{
		private MemoryStream mStream = new MemoryStream();
		private BinaryWriter mWriter;

		public FastStreamWriter()
		{
			mWriter = new BinaryWriter(mStream);
		}

		public void Write(int value)
		{
			mWriter.Write(value);
		}

		public void Write(uint value)
		{
			mWriter.Write(value);
		}

		public void Write(ulong value)
		{
			mWriter.Write(value);
		}

		public byte[] ToArray()
		{
			mWriter.Flush();
			return mStream.ToArray();
		}
	}
}
