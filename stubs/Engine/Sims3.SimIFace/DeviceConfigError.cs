// Stand-in for the host: errors met while reading the device configuration.
namespace Sims3.SimIFace
{
	public enum DeviceConfigError
	{
		// 0 is no error.
		kSgrParsingError = 1
	}
}
