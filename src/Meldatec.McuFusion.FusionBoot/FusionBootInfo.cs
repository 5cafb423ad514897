/*
 * Parses the device's GetFusionInfo reply: bytes 0–1 give the protocol version and bytes 2–3 the
 * firmware version, minor byte first; fewer than four bytes throws IndexOutOfRangeException.
 */
using System;

namespace Meldatec.McuFusion.FusionBoot
{
	internal class FusionBootInfo
	{
		private FusionBootInfo(byte[] data)
		{
			protocolVersion = new Version(data[1], data[0]);
			firmwareVersion = new Version(data[3], data[2]);
		}

		public static FusionBootInfo Create(byte[] data)
		{
			return new FusionBootInfo(data);
		}

		public Version ProtocolVersion
		{
			get { return protocolVersion; }
		}

		private readonly Version protocolVersion;

		public Version FirmwareVersion
		{
			get { return firmwareVersion; }
		}

		private readonly Version firmwareVersion;
	}
}
