using System.Xml.Linq;

namespace Ixviro.Core
{
    /// <summary>
    /// Typed reads of the attributes and child elements of the settings files.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// The attribute's value as a T, or defaultValue when the attribute is missing or its
        /// text does not convert.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement node, XName name, T defaultValue)
        {
            var attribute = node == null ? null : node.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value.ConvertTo(defaultValue);
        }

        /// <summary>
        /// The text of the child element as a T, or defaultValue when the element is missing or
        /// its text does not convert.
        /// </summary>
        public static T GetNodeValue<T>(this XElement node, XName name, T defaultValue)
        {
            var child = node == null ? null : node.Element(name);
            return child == null ? defaultValue : child.Value.ConvertTo(defaultValue);
        }
    }
}
