/*
 * Implements the FusionBoot byte transport over a System.IO.Ports.SerialPort, with the port name
 * and 5000 ms read and write time-outs exposed as editable properties. The SerialPort field is not
 * serialized, so the class implements ISerializable instead. GetObjectData saves the info, port
 * name and time-outs, and the protected constructor builds a new port from them. The port must be
 * opened with Open before any read or write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.Serialization;

using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.ComponentModel;

namespace Meldatec.McuFusion.FusionBoot
{
	[Serializable]
	internal class FusionBootSerialInterface
		: IFusionBootInterface, ISerializable
	{
		internal FusionBootSerialInterface(FusionBootSerialInterfaceInfo info)
		{
			this.Info = info;

			port = new SerialPort();
			port.ReadTimeout = defaultReadTimeout;
			port.WriteTimeout = defaultWriteTimeout;
		}

		protected FusionBootSerialInterface(SerializationInfo info, StreamingContext context)
		{
			// Time-outs are set after the port is created because the properties write straight
			// through to it.
			port = new SerialPort(info.GetString(portNameKey));
			this.ReadTimeout = info.GetInt32(readTimeoutKey);
			this.WriteTimeout = info.GetInt32(writeTimeoutKey);
			this.Info = (FusionBootSerialInterfaceInfo)info.GetValue(infoKey, typeof(FusionBootSerialInterfaceInfo));
		}

		#region IFusionBootInterface Members

		public void Write(IList<byte> data)
		{
			// SerialPort.Write takes an array, so the list is copied into one first.
			byte[] buffer = new byte[data.Count];
			data.CopyTo(buffer, 0);
			port.Write(buffer, 0, buffer.Length);
		}

		public void WriteByte(byte data)
		{
			byte[] buffer = new byte[1] { data };
			port.Write(buffer, 0, 1);
		}

		public byte ReadByte()
		{
			// On time-out SerialPort.ReadByte throws TimeoutException; its end-of-stream result of
			// -1 is turned into an exception here, so a returned value is always a real byte.
			int value = port.ReadByte();
			if (value == -1)
				throw new InvalidOperationException(
					"The serial port stream has reached the end."
				);

			return (byte)value;
		}

		public void DiscardInputBuffer()
		{
			port.DiscardInBuffer();
		}

		public void DiscardOutputBuffer()
		{
			port.DiscardOutBuffer();
		}

		#endregion
		#region IHardwareInterface Members

		public HardwareInterfaceInfo Info
		{
			get;
			private set;
		}

		public void Open()
		{
			port.Open();
		}

		public void Close()
		{
			port.Close();
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			port.Dispose();
		}

		#endregion
		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These keys must match the ones read by the deserialization constructor.
			info.AddValue(infoKey, this.Info);
			info.AddValue(portNameKey, this.port.PortName);
			info.AddValue(readTimeoutKey, this.port.ReadTimeout);
			info.AddValue(writeTimeoutKey, this.port.WriteTimeout);
		}

		#endregion


		/// <summary>
		/// The setter changes the live port, and SerialPort rejects a name change while the port is
		/// open.
		/// </summary>
		[TypeConverter(typeof(SerialPortNameTypeConverter))]
		[Description("The name of a physical or virtual COM port to use.")]
		public string Port
		{
			get { return port.PortName; }
			set { port.PortName = value; }
		}

		/// <summary>
		/// DefaultValue matches the constructor's initial time-out, so designers show an unchanged
		/// value as the default.
		/// </summary>
		[Description("The number of milliseconds before a time-out occurs when a read operation does not finish.")]
		[DefaultValue(defaultReadTimeout)]
		[DisplayName("Read Time-out, ms")]
		public int ReadTimeout
		{
			get { return port.ReadTimeout; }
			set { port.ReadTimeout = value; }
		}

		[Description("The number of milliseconds before a time-out occurs when a write operation does not finish.")]
		[DefaultValue(defaultWriteTimeout)]
		[DisplayName("Write Time-out, ms")]
		public int WriteTimeout
		{
			get { return port.WriteTimeout; }
			set { port.WriteTimeout = value; }
		}


		private const int defaultReadTimeout = 5000;
		private const int defaultWriteTimeout = 5000;

		private const string infoKey = "Info";
		private const string portNameKey = "PortName";
		private const string readTimeoutKey = "ReadTimeout";
		private const string writeTimeoutKey = "WriteTimeout";

		[NonSerialized]
		private SerialPort port;
	}
}
