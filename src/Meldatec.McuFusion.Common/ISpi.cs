/*
 * Models SPI signal lines as boolean properties; Miso is read-only, the others settable.
 */
using System;
using System.ComponentModel.Design;

namespace Meldatec.McuFusion.Common {
	public interface ISpi: IHardwareInterface, IDisposable {
		bool Mosi {get; set;}
		bool Miso {get; }
		bool Sck {get; set;}
		bool Reset {get; set;}
		bool HardwareResetSupported {get; }
	}
}
