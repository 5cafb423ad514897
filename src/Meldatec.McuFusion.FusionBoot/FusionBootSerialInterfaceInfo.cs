/*
 * Describes the serial-port FusionBoot interface and creates FusionBootSerialInterface instances
 * that keep this info as their Info.
 */
using System;
using System.Collections.Generic;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	/// <summary>
	/// Contains information about FusionBoot serial port interface.
	/// </summary>
	[Serializable]
	public class FusionBootSerialInterfaceInfo
		: HardwareInterfaceInfo
	{
		#region HardwareInterfaceInfo Members

		public override string Name
		{
			get { return "FusionBoot Serial Interface"; }
		}

		public override string Description
		{
			get
			{
				return
					"Supports communication with the device via a physical or virtual COM port. " +
					"USB-to-COM adapters are supported.";
			}
		}

		/// <summary>
		/// Each call makes a new, unopened interface with SerialPort defaults apart from the 5000
		/// ms time-outs.
		/// </summary>
		public override IHardwareInterface CreateInterface()
		{
			return new FusionBootSerialInterface(this);
		}

		#endregion

		protected override IList<Type> ImplementedInterfaces
		{
			get
			{
				// FusionBootAdapterInfo.Supports asks for IFusionBootInterface, the type listed
				// here.
				return new Type[] { typeof(IFusionBootInterface) };
			}
		}
	}
}
