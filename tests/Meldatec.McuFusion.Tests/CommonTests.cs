/*
 * Checks shared helpers. These cover the enum converter's display text, the port name converter,
 * the labels of info objects in the property grid, the XML value readers and
 * CollectionHelper.ToArray.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Meldatec.McuFusion.Atmel.AVR;
using Meldatec.McuFusion.Common.ComponentModel;
using Meldatec.McuFusion.Common.Utils;
using Meldatec.McuFusion.Common.Xml;
using Meldatec.McuFusion.FusionBoot;
using Meldatec.McuFusion.Spi;
using Xunit;

namespace Meldatec.McuFusion.Tests
{
    public class CommonTests
    {
        [Fact]
        public void PropertyGridConvertersShowDescriptionsPortNamesAndLabels()
        {
            var converter = TypeDescriptor.GetProperties(typeof(AvrSpiProgrammer))["ReliableReading"].Converter;
            Assert.IsType<EnumTypeConverter>(converter);
            Assert.Equal("5 attempts", converter.ConvertToString(AvrSpiProgrammer.ReliableReadingMode.FiveAttempts));
            // 7 has no named member, so the converter falls back to the number's text.
            Assert.Equal("7", converter.ConvertToString((AvrSpiProgrammer.ReliableReadingMode) 7));
            Assert.Equal(AvrSpiProgrammer.ReliableReadingMode.FiveAttempts, converter.ConvertFromString("5 attempts"));
            // The member name is accepted as well as the display text "5 attempts".
            Assert.Equal(AvrSpiProgrammer.ReliableReadingMode.ThreeSame, converter.ConvertFromString("ThreeSame"));
            // Matching is case-sensitive, so "5 Attempts" is refused.
            Assert.Throws<ArgumentException>(() => converter.ConvertFromString("5 Attempts"));

            var port = TypeDescriptor.GetProperties(typeof(AlgorithmBuilderSpiInterface))["Port"].Converter;
            // The list offers the ports but is not exclusive, so a port name that is not listed
            // can still be typed.
            Assert.True(port.GetStandardValuesSupported() && !port.GetStandardValuesExclusive());
            Assert.Equal(System.IO.Ports.SerialPort.GetPortNames(), port.GetStandardValues().Cast<string>());

            // Each info object converts to its fixed parenthesised label rather than to its type
            // name.
            Assert.Equal(new[] { "(Programmer Info)", "(Protocol Adapter Info)", "(Hardware Interface Info)" },
                new object[] { new FusionBootProgrammerInfo(), new SpiAdapterInfo(), new FusionBootSerialInterfaceInfo() }
                    .Select(i => TypeDescriptor.GetConverter(i).ConvertToString(i)));
        }

        [Fact]
        public void XmlNodeValuesAreReadAsTheirTypes()
        {
            var document = new XmlDocument();
            document.LoadXml("<mcu size='1024' code='1E'><flag>TRUE</flag><flag>yes</flag><other/></mcu>");
            var mcu = document.DocumentElement;

            Assert.Equal(1024, mcu.Attributes["size"].ValueAsInt32());
            Assert.Equal(0x1E, mcu.Attributes["code"].ValueAsHexByte());
            // "TRUE" gives true, so case is ignored, while "yes" gives false rather than an error.
            Assert.Equal(new[] { true, false }, mcu.Elements("flag").Select(f => f.FirstChild.ValueAsBool()));
            Assert.Equal("other", mcu.Elements().Last().Name);
            Assert.Equal(1024, mcu.AttributeValue<int>("size"));
            // The generic form gives null for a missing attribute; the overload with a default
            // gives that default, 7.
            Assert.Null(mcu.AttributeValue<int>("pages"));
            Assert.Equal(7, mcu.AttributeValue("pages", 7));
        }

        [Fact]
        public void CollectionToArrayCopiesAListAndKeepsAnArray()
        {
            var array = new byte[] { 1, 2 };
            // An array comes back as the same instance, a list is copied into a new array, and
            // null stays null.
            Assert.Same(array, CollectionHelper.ToArray(array));
            Assert.Equal(new byte[] { 3, 4 }, CollectionHelper.ToArray(new List<byte> { 3, 4 }));
            Assert.Null(CollectionHelper.ToArray<byte>(null));
        }
    }
}
