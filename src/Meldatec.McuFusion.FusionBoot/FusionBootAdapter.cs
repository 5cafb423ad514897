/*
 * Wraps an IFusionBootInterface and adds control-sum framing. Writes append one XOR byte after the
 * data and send both in a single Write call. Reads fetch the data bytes, then one more byte, and
 * compare it with the computed sum. Plain reads and writes, buffer discards, Open, Close and
 * Dispose pass straight to the wrapped interface.
 */
using System;
using System.Collections.Generic;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	[Serializable]
	internal class FusionBootAdapter
		: IFusionBootAdapter
	{
		public FusionBootAdapter(IFusionBootInterface @interface, FusionBootAdapterInfo info)
		{
			Assert.NotNull(@interface, "interface");

			this.fusionInterface = @interface;
			this.Info = info;
		}

		#region IFusionBootAdapter Members

		public void WriteByte(byte value)
		{
			fusionInterface.WriteByte(value);
		}

		public void Write(IList<byte> data)
		{
			fusionInterface.Write(data);
		}

		public void WriteWithControlSum(IList<byte> data)
		{
			WriteWithControlSum(data, 0x00);
		}

		public void WriteWithControlSum(IList<byte> data, byte controlSumInitial)
		{
			var packet = new List<byte>(data);

			// The seed lets a caller fold a command byte it already sent into the sum without
			// resending it.
			byte sum = data.ControlSum(controlSumInitial);
			packet.Add(sum);

			fusionInterface.Write(packet);
		}

		public byte ReadByte()
		{
			return fusionInterface.ReadByte();
		}

		public void Read(IList<byte> data)
		{
			// Fills the caller's list in place, one byte per element; an empty list reads nothing.
			for (int i = 0; i < data.Count; i++)
				data[i] = fusionInterface.ReadByte();
		}

		public bool ReadWithControlSum(IList<byte> data)
		{
			return ReadWithControlSum(data, 0x00);
		}

		public bool ReadWithControlSum(IList<byte> data, byte controlSumInitial)
		{
			this.Read(data);

			byte sum = this.ReadByte();
			// A mismatch is returned as false rather than thrown; callers decide how to fail.
			return (sum == data.ControlSum(controlSumInitial));
		}

		public void DiscardInputBuffer()
		{
			fusionInterface.DiscardInputBuffer();
		}

		public void DiscardOutputBuffer()
		{
			fusionInterface.DiscardOutputBuffer();
		}

		#endregion
		#region IHardwareAdapter Members

		public HardwareAdapterInfo Info
		{
			get;
			private set;
		}

		public void Open()
		{
			fusionInterface.Open();
		}

		public void Close()
		{
			fusionInterface.Close();
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			fusionInterface.Dispose();
		}

		#endregion


		private readonly IFusionBootInterface fusionInterface;
	}
}
