// Stand-in for the host: a texture built from a template's layers; there is no renderer, so it holds no pixels.
namespace Sims3.Metadata
{
	public class TextureCompositor
	{
		public byte[] ExportData(string fileName)
		{
			return new byte[0];
		}

		public byte[] ExportData(string fileName, string format, string options)
		{
			return new byte[0];
		}
	}
}
