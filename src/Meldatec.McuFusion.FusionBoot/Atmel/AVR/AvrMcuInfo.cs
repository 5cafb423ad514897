/*
 * Describes one AVR microcontroller for the FusionBoot programmer and loads the full catalogue of
 * them. GetAllDevices reads a JSON file next to the assembly on its first call, orders the entries
 * by Model and caches the list in a static field, so later calls return that same list.
 * FusionBootProgrammerInfo finds this static method by reflection. Instances are built through the
 * protected internal constructor, which AvrMcuInfoSurrogate calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.Serialization;

namespace Meldatec.McuFusion.FusionBoot.Atmel.AVR
{
	/// <summary>
	/// Contains information about AVR microcontroller working with FusionBoot protocol.
	/// </summary>
	[Serializable]
	[DeviceInfoSurrogate(typeof(AvrMcuInfoSurrogate))]
	public class AvrMcuInfo
		: FusionBootMcuInfo
	{
		protected internal AvrMcuInfo(string model, IList<byte> modelCode, params MemoryClassInfo[] memory)
		{
			this.model = model;
			this.modelCode = modelCode;
			// Memory is exposed read-only over the params array; model and modelCode are kept as
			// given.
			this.memory = new System.Collections.ObjectModel.ReadOnlyCollection<MemoryClassInfo>(memory);
		}

		private readonly string model;
		private readonly IList<MemoryClassInfo> memory;
		private readonly IList<byte> modelCode;

		public static IList<FusionBootMcuInfo> GetAllDevices()
		{
			if (devices == null)
			{
				var reader = new JsonDeviceInfoListReader<AvrMcuInfo>();
				var assemblyDir = Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
				var dbPath = Path.Combine(assemblyDir, "FusionBoot.Atmel.AVR.json");
				var deviceList = reader.ReadList(dbPath);
				// Ordered by Model so callers get the devices in a stable order.
				devices = deviceList.OrderBy(d => d.Model).Cast<FusionBootMcuInfo>().ToList();
			}

			return devices;
		}

		private static IList<FusionBootMcuInfo> devices;


		#region FusionBootMcuInfo Members

		public sealed override string Vendor
		{
			get { return "Atmel"; }
		}

		public sealed override string Model
		{
			get { return model; }
		}

		public override IList<MemoryClassInfo> Memory
		{
			get { return memory; }
		}

		public override IList<byte> ModelCode
		{
			get { return modelCode; }
		}

		#endregion
	}
}
