/*
 * Command bytes the host sends to start each FusionBoot exchange.
 */
namespace Meldatec.McuFusion.FusionBoot
{
	public enum Command
		: byte
	{
		Enable = 0x03,
		GetFusionInfo = 0x05,
		GetDeviceInfo = 0x0B,
		ReadMemory = 0x30,
		WriteMemory = 0x50,
		EraseMemory = 0xB0,
	};
}
