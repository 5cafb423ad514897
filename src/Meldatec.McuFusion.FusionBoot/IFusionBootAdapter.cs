/*
 * Byte-level operations the programmer uses. The ControlSum variants add or check one trailing XOR
 * byte, seeded with controlSumInitial or with 0, and a failed read check returns false.
 */
using System;
using System.Collections.Generic;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	public interface IFusionBootAdapter
		: IHardwareAdapter, IDisposable
	{
		void WriteByte(byte value);
		void Write(IList<byte> data);
		void WriteWithControlSum(IList<byte> data);
		void WriteWithControlSum(IList<byte> data, byte controlSumInitial);
		byte ReadByte();
		void Read(IList<byte> data);
		bool ReadWithControlSum(IList<byte> data);
		bool ReadWithControlSum(IList<byte> data, byte controlSumInitial);
		void DiscardInputBuffer();
		void DiscardOutputBuffer();
	}
}
