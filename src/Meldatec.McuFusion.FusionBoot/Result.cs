/*
 * Status bytes the device replies with after commands and data.
 */
namespace Meldatec.McuFusion.FusionBoot
{
	public enum Result
		: byte
	{
		OK = 0x01,
		NotEnabled = 0x07,
		ControlSumError = 0x0D,
		NonReadable = 0x1B,
		NonWritable = 0x31,
		WriteError = 0x61,
		NotSupported = 0xC1,
	}
}
