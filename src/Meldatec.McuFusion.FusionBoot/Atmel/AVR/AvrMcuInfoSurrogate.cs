/*
 * Mutable builder for AvrMcuInfo: its settable properties are filled first, then CreateInstance
 * builds each memory surrogate and passes everything to the AvrMcuInfo constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.Serialization;

namespace Meldatec.McuFusion.FusionBoot.Atmel.AVR
{
	public class AvrMcuInfoSurrogate
		: BuilderBase<AvrMcuInfo>
	{
		protected override AvrMcuInfo CreateInstance()
		{
			return new AvrMcuInfo(
				Model, 
				ModelCode, 
				Memory.Select(s => s.Build()).ToArray()
			);
		}

		public List<MemoryClassInfoSurrogate> Memory
		{
			get;
			set;
		}

		public string Model
		{
			get;
			set;
		}

		public IList<byte> ModelCode
		{
			get;
			set;
		}
	}
}
