/*
 * Raw byte transport under the adapter, with no framing or control sums; FusionBootSerialInterface
 * implements it.
 */
using System;
using System.Collections.Generic;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	public interface IFusionBootInterface
		: IHardwareInterface, IDisposable
	{
		void Write(IList<byte> data);
		void WriteByte(byte data);
		byte ReadByte();

		void DiscardInputBuffer();
		void DiscardOutputBuffer();
	}
}
