/*
 * Describes the FusionBoot programmer. It pairs with adapters whose info reports
 * IFusionBootAdapter, builds FusionBootProgrammer objects, and gathers supported microcontrollers
 * from every FusionBootMcuInfo type that AssemblyLoader returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.Utils;

namespace Meldatec.McuFusion.FusionBoot
{
	/// <summary>
	/// Contains information about FusionBoot programmer.
	/// </summary>
	[Serializable]
	public class FusionBootProgrammerInfo
		: ProgrammerInfo
	{
		public override string Name
		{
			get { return "FusionBoot Programmer"; }
		}

		public override string Description
		{
			get { return string.Empty; }
		}

		public override IList<DeviceInfo> SupportedMicrocontrollers
		{
			get
			{
				// Found once and cached, but each call still returns a fresh read-only copy.
				if (supportedDevices == null)
					supportedDevices = FindSupportedDevices();

				return supportedDevices.Cast<DeviceInfo>().ToList().AsReadOnly();
			}
		}

		public override IProgrammer CreateProgrammer(DeviceInfo mcu, IHardwareAdapter adapter)
		{
			Assert.NotNull(mcu, "mcu");
			Assert.NotNull(adapter, "adapter");
			Assert.OfType<FusionBootMcuInfo>(mcu, "mcu");
			Assert.OfType<IFusionBootAdapter>(adapter, "adapter");

			return new FusionBootProgrammer((FusionBootMcuInfo)mcu, this, (IFusionBootAdapter)adapter);
		}

		public override bool Supports(HardwareAdapterInfo hardwareAdapter)
		{
			return hardwareAdapter.Implements<IFusionBootAdapter>();
		}

		private IList<FusionBootMcuInfo> FindSupportedDevices()
		{
			var list = new List<FusionBootMcuInfo>();

			var types = AssemblyLoader.GetTypes<FusionBootMcuInfo>();
			foreach (var type in types)
			{
				// Any type whose lookup or call throws, including one with no such method, is
				// skipped silently.
				try
				{
					// Each type should expose a public static GetAllDevices returning
					// IList<FusionBootMcuInfo>, as AvrMcuInfo does; Invoke with a null target
					// works only for static methods.
					var method = type.GetMethod("GetAllDevices");
					var result = (IList<FusionBootMcuInfo>)method.Invoke(null, null);
					
					list.AddRange(result);
				}
				catch
				{ }
			}

			return list;
		}

		private IList<FusionBootMcuInfo> supportedDevices;
	}
}
