using System;
using System.Collections.Generic;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	/// <summary>
	/// Contains information about a microcontroller supporting FusionBoot protocol.
	/// </summary>
	[Serializable]
	public abstract class FusionBootMcuInfo
		: DeviceInfo
	{
		/// <summary>
		/// Gets the device's model code.
		/// </summary>
		public abstract IList<byte> ModelCode
		{
			// Compared byte for byte with the payload of GetDeviceInfo, so length and order must
			// match the device exactly.
			get;
		}
	}
}
