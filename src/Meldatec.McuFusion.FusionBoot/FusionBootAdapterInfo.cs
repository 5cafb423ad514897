/*
 * Describes the default FusionBoot adapter and creates it. It accepts any hardware interface whose
 * info reports IFusionBootInterface, wraps that interface in a FusionBootAdapter, and lists
 * IFusionBootAdapter as the interface the adapter offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	/// <summary>
	/// Contains information about FusionBoot adapter.
	/// </summary>
	[Serializable]
	public class FusionBootAdapterInfo
		: HardwareAdapterInfo
	{
		#region HardwareAdapterInfo Members

		public override string Name
		{
			get { return "FusionBoot Adapter"; }
		}

		public override string Description
		{
			get { return "Default adapter for FusionBoot interface."; }
		}

		public override bool Supports(HardwareInterfaceInfo hardwareInterface)
		{
			return hardwareInterface.Implements<IFusionBootInterface>();
		}

		public override IHardwareAdapter CreateAdapter(IHardwareInterface hardwareInterface)
		{
			Assert.NotNull(hardwareInterface, "hardwareInterface");
			Assert.OfType<IFusionBootInterface>(hardwareInterface, "hardwareInterface");

			// The info passes itself, so the adapter's Info points back here.
			return new FusionBootAdapter((IFusionBootInterface)hardwareInterface, this);
		}

		#endregion

		/// <summary>
		/// FusionBootProgrammerInfo.Supports checks adapter infos for IFusionBootAdapter, the type
		/// listed here.
		/// </summary>
		protected override IList<Type> ImplementedInterfaces
		{
			get
			{
				return new Type[] { typeof(IFusionBootAdapter) };
			}
		}
	}
}
