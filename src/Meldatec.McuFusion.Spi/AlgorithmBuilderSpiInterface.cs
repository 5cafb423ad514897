using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.ComponentModel;
using Meldatec.McuFusion.Common.Utils;

namespace Meldatec.McuFusion.Spi {
    /// <summary>
    /// Specifies the configuration and dynamic data that both a <see cref="ISpiInterface"/> and associated presenter (UI) need.
    /// </summary>
    [Serializable]
    public class AlgorithmBuilderSpiInterfaceInfo : HardwareInterfaceInfo {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name {
            get { return "Algorithm Builder compatible serial interface."; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description {
            get { return ""; }
        }

        /// <summary>
        /// Creates the interface.
        /// </summary>
        /// <returns></returns>
        public override IHardwareInterface CreateInterface() {
            return new AlgorithmBuilderSpiInterface(this);
        }

        /// <summary>
        /// Gets a collection of hardware interface types that this <see cref="HardwareInterfaceInfo"/> implements
        /// (play part of the Extrinsic Interface pattern).
        /// </summary>
        /// <value>A collection of hardware interface types that this <see cref="HardwareInterfaceInfo"/> implements.</value>
        protected override IList<Type> ImplementedInterfaces {
            get { return new Type[] {typeof (ISpiInterface)}; }
        }
    }

    /// <summary>
    /// Common SPI interface.
    /// </summary>
    [Serializable]
    public class AlgorithmBuilderSpiInterface : ISpiInterface, ISerializable {
        /// <summary>
        /// Specifies how output pins (RTS and DTR) are mapped to other SPI signals (SCK and RESET).
        /// </summary>
        [TypeConverter(typeof (EnumTypeConverter))]
        public enum OutputPinMapping {
            /// <summary>
            /// RTS->SCK, DTR->RESET
            /// </summary>
            [Description("RTS→SCK, DTR→RESET")] RtsSck_DtrReset,
            /// <summary>
            /// RTS->RESET, DTR->SCK
            /// </summary>
            [Description("RTS→RESET, DTR→SCK")] RtsReset_DtrSck
        }

        private const int defaultBaudRate = 57600;
        private const string portNameKey = "PortName";
        private const string baudRateKey = "BaudRate";
        private const string infoKey = "Info";
        private const string invertMosiKey = "InvertMosi";
        private const string invertMisoKey = "InvertMiso";
        private const string invertSckKey = "InvertSck";
        private const string invertResetKey = "InvertReset";
        private const string outputPinsKey = "OutputPins";
        private Func<bool> getReset;
        private Action<bool> setReset;
        private Func<bool> getSck;
        private Action<bool> setSck;
        private OutputPinMapping outputPins;
        private readonly SerialPort port;
        private bool mosi;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlgorithmBuilderSpiInterface"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        internal AlgorithmBuilderSpiInterface(AlgorithmBuilderSpiInterfaceInfo info) {
            // The port is created with its default name and only configured here; it is not opened
            // until Open is called.
            Info = info;
            port = new SerialPort();
            Init(port.PortName, defaultBaudRate);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlgorithmBuilderSpiInterface"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected AlgorithmBuilderSpiInterface(SerializationInfo info, StreamingContext context) {
            // Init runs first so the port and the default RTS→SCK, DTR→RESET delegates exist
            // before the stored settings are applied on top.
            port = new SerialPort();
            Init(info.GetString(portNameKey), info.GetInt32(baudRateKey));
            Info = (AlgorithmBuilderSpiInterfaceInfo) info.GetValue(infoKey, typeof (AlgorithmBuilderSpiInterfaceInfo));
            InvertMiso = info.GetBoolean(invertMisoKey);
            InvertMosi = info.GetBoolean(invertMosiKey);
            InvertReset = info.GetBoolean(invertResetKey);
            InvertSck = info.GetBoolean(invertSckKey);
            // This is set after Init on purpose. If the stored mapping equals the default, the
            // setter changes nothing and the delegates from Init stay in place.
            OutputPins = (OutputPinMapping) info.GetValue(outputPinsKey, typeof (OutputPinMapping));
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            if (port != null)
                port.Dispose();
        }

        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>The info.</value>
        public HardwareInterfaceInfo Info { get; private set; }

        /// <summary>
        /// Opens underlying serial port.
        /// </summary>
        public void Open() {
            port.Open();
        }

        /// <summary>
        /// Closes the underlying serial port.
        /// </summary>
        public void Close() {
            port.Close();
        }

        /// <summary>
        /// Gets or sets the value of SCK pin.
        /// </summary>
        /// <value>The SCK pin value.</value>
        [Browsable(false)]
        public bool Sck {
            // Whichever control line is mapped to SCK is read back from the port's own RTS/DTR
            // flag, not sensed from the wire. The inversion is applied with XOR in both
            // directions.
            get { return getSck() ^ InvertSck; }
            set { setSck(value ^ InvertSck); }
        }

        /// <summary>
        /// Gets the value of MISO pin.
        /// </summary>
        /// <value>The MISO pin value.</value>
        [Browsable(false)]
        public bool Miso {
            // CTS is the only input line used. It serves as MISO, so InvertMiso affects reads
            // only.
            get { return port.CtsHolding ^ InvertMiso; }
        }

        /// <summary>
        /// Gets or sets the value of MOSI pin.
        /// </summary>
        /// <value>The MOSI pin value.</value>
        [Browsable(false)]
        public bool Mosi {
            get { return mosi ^ InvertMosi; }
            set {
                // The stored field holds the line level after inversion, which is why the getter
                // XORs again to return the logical value.
                mosi = value ^ InvertMosi;
                if (mosi)
                {
                    // When the line level is true, a zero byte is written on TX and flushed. The
                    // UART start bit and eight zero data bits hold TX low for one character time
                    // at the current baud rate. A false level writes nothing, leaving TX idle.
                    port.BaseStream.WriteByte(0);
                    port.BaseStream.Flush();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of RESET pin.
        /// </summary>
        /// <value>The RESET pin value.</value>
        [Browsable(false)]
        public bool Reset {
            // RESET is stored negated before inversion. With InvertReset false, logical Reset =
            // true drives the mapped line false, and the getter undoes the same negation.
            get { return !getReset() ^ InvertReset; }
            set { setReset(!value ^ InvertReset); }
        }

        /// <summary>
        /// Inverts the logical level of output signal on SCK pin (inverter).
        /// </summary>
        /// <value><c>true</c> if SCK signal should be inverted; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [DisplayName("Invert SCK")]
        public bool InvertSck { get; set; }

        /// <summary>
        /// Inverts the logical level of input signal on MISO pin (inverter).
        /// </summary>
        /// <value><c>true</c> if MISO signal should be inverted; otherwise, <c>false</c>.</value>
        [DisplayName("Invert MISO")]
        [DefaultValue(false)]
        public bool InvertMiso { get; set; }

        /// <summary>
        /// Inverts the logical level of output signal on MOSI pin (inverter).
        /// </summary>
        /// <value><c>true</c> if MOSI signal should be inverted; otherwise, <c>false</c>.</value>
        [DisplayName("Invert MOSI")]
        [DefaultValue(false)]
        public bool InvertMosi { get; set; }

        /// <summary>
        /// Inverts the logical level of output signal on RESET pin (inverter).
        /// </summary>
        /// <value><c>true</c> if RESET signal should be inverted; otherwise, <c>false</c>.</value>
        [DisplayName("Invert RESET")]
        [DefaultValue(false)]
        public bool InvertReset { get; set; }

        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        /// <value>The name of the port.</value>
        [TypeConverter(typeof (SerialPortNameTypeConverter))]
        [Description("The name of a COM port to use.")]
        public string Port {
            // SerialPort rejects renaming an open port, so change this only while the port is
            // closed.
            get { return port.PortName; }
            set { port.PortName = value; }
        }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        [Description("Baud Rate.")]
        [DefaultValue(defaultBaudRate)]
        public int BaudRate {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        /// <summary>
        /// Gets or sets the pins mapping.
        /// </summary>
        /// <value>The pins mapping.</value>
        [Description("Output Pins Mapping.")]
        [DisplayName("Output Pins Mapping")]
        [DefaultValue(OutputPinMapping.RtsSck_DtrReset)]
        public OutputPinMapping OutputPins {
            get { return outputPins; }
            set {
                // Delegates are rebuilt only when the value changes. Init must therefore have set
                // delegates matching the field's initial value, RtsSck_DtrReset.
                if (outputPins != value) {
                    outputPins = value;
                    switch (value) {
                        case OutputPinMapping.RtsSck_DtrReset:
                            getSck = GetRts;
                            setSck = SetRts;
                            getReset = GetDtr;
                            setReset = SetDtr;
                            break;
                        case OutputPinMapping.RtsReset_DtrSck:
                            getSck = GetDtr;
                            setSck = SetDtr;
                            getReset = GetRts;
                            setReset = SetRts;
                            break;
                        default:
                            // Reached only for a numeric value outside the two defined mappings,
                            // for example a cast integer. The field has already been overwritten
                            // by then.
                            throw new ArgumentException("The argument has invalid value.");
                    }
                }
            }
        }

        /// <summary>
        /// Fixed 8-N-1 framing. These settings decide how long a single written byte holds TX in
        /// the Mosi setter.
        /// </summary>
        private void Init(string portName, int baudRate) {
            Port = portName;
            BaudRate = baudRate;
            port.DataBits = 8;
            port.Parity = Parity.None;
            port.StopBits = StopBits.One;
            getSck = GetRts;
            setSck = SetRts;
            getReset = GetDtr;
            setReset = SetDtr;
        }

        private bool GetRts() {
            return port.RtsEnable;
        }

        private void SetRts(bool value) {
            port.RtsEnable = value;
        }

        private bool GetDtr() {
            return port.DtrEnable;
        }

        private void SetDtr(bool value) {
            port.DtrEnable = value;
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // These keys must stay identical to the ones read in the serialization constructor, or
            // saved configurations will fail to load.
            info.AddValue(portNameKey, Port);
            info.AddValue(baudRateKey, BaudRate);
            info.AddValue(infoKey, Info);
            info.AddValue(invertMisoKey, InvertMiso);
            info.AddValue(invertMosiKey, InvertMosi);
            info.AddValue(invertSckKey, InvertSck);
            info.AddValue(invertResetKey, InvertReset);
            info.AddValue(outputPinsKey, OutputPins);
        }
    }
}
