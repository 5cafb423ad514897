using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Meldatec.McuFusion.Common.Xml
{
    /// <summary>
    /// Provides helper extension methods for XML nodes.
    /// </summary>
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// Gets all child elements of the node.
        /// </summary>
        public static IEnumerable<XmlElement> Elements(this XmlNode node)
        {
            return node.ChildNodes.OfType<XmlElement>();
        }

        /// <summary>
        /// Gets child elements of the node with the specified local name.
        /// </summary>
        public static IEnumerable<XmlElement> Elements(this XmlNode node, string localName)
        {
            // Only direct children are searched. LocalName ignores prefix and namespace, so
            // same-named elements from different namespaces all match.
            return node.ChildNodes.OfType<XmlElement>().Where(n => n.LocalName == localName);
        }

        /// <summary>
        /// Gets the first child element of the node or null if there is none.
        /// </summary>
        public static XmlElement Element(this XmlNode node)
        {
            return node.ChildNodes.OfType<XmlElement>().FirstOrDefault();
        }

        /// <summary>
        /// Gets the first child element with the specified local name or null if there is none.
        /// </summary>
        public static XmlElement Element(this XmlNode node, string localName)
        {
            return node.ChildNodes.OfType<XmlElement>().FirstOrDefault(n => n.LocalName == localName);
        }

        /// <summary>
        /// Gets the node value as a 32-bit integer.
        /// </summary>
        public static int ValueAsInt32(this XmlNode node)
        {
            // Convert.ToInt32 parses with the current culture; a null Value gives 0 and
            // non-numeric text throws FormatException.
            return Convert.ToInt32(node.Value);
        }

        /// <summary>
        /// Gets the node value parsed as a hexadecimal byte.
        /// </summary>
        public static byte ValueAsHexByte(this XmlNode node)
        {
            // Only bare hex digits parse: "FF" gives 255, while a "0x" prefix throws
            // FormatException and "100" overflows.
            return byte.Parse(node.Value, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Gets the node value as a boolean; "1" and "true" give true, anything else false.
        /// </summary>
        public static bool ValueAsBool(this XmlNode node)
        {
            switch (node.Value.ToLowerInvariant())
            {
                case "0":
                case "false":
                    return false;
                case "1":
                case "true":
                    return true;
            }
            // Matching ignores case, and unrecognised text such as "yes" gives false.
            return false;
        }

        /// <summary>
        /// Gets the value of the specified attribute converted to T, or null if the attribute is missing.
        /// </summary>
        public static T? AttributeValue<T>(this XmlNode node, string name) where T : struct
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
                return null;
            // An attribute that exists but fails to convert throws; only a missing attribute gives
            // null.
            return (T) TypeDescriptor.GetConverter(typeof (T)).ConvertFromString(attribute.Value);
        }

        /// <summary>
        /// Gets the value of the specified attribute converted to T, or the default value if the attribute is missing.
        /// </summary>
        public static T AttributeValue<T>(this XmlNode node, string name, T @default) where T : struct
        {
            // The default applies only to a missing attribute, not to one that fails to convert.
            T? value = AttributeValue<T>(node, name);
            if (!value.HasValue)
                return @default;
            return value.GetValueOrDefault();
        }
    }
}
