/*
 * Helpers for required XML children and for serializing to text. The element helpers throw a named
 * error when a direct child is missing. The serialize helper writes any object through
 * XmlSerializer into a string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    static class Extensions
    {
        public static string SafeValue(this XElement root, string elementName)
        {
            return SafeElement(root, elementName).Value;
        }

        /// <summary>
        /// Looks only at direct children with the exact name. For example, a missing child
        /// "endpoint" throws "Required 'endpoint' element is missing."
        /// </summary>
        public static XElement SafeElement(this XElement root, string elementName)
        {
            XElement child = root.Element(elementName);
            if (child == null)
                throw new Exception(String.Format("Required '{0}' element is missing. ", elementName));
            else
                return child;
        }

        public static string SafeValueLowerInvariant(this XElement root, string elementName)
        {
            string result = SafeValue(root, elementName);
            // Empty or whitespace values come back unchanged. Others are lowercased independently
            // of culture.
            return string.IsNullOrWhiteSpace(result) ? result : result.ToLowerInvariant();
        }

        public static string Serialize(this object instance)
        {
            StringBuilder content = new StringBuilder();
            // The serializer uses the runtime type, so a derived instance is written with its own
            // members and root name. The Replace below only covers index 0 up to the '?' of '?>',
            // so "utf-16" appearing later in the content is kept.
            if (instance != null)
            {
                var serializer = new XmlSerializer(instance.GetType());
                var writer = new StringWriter(content);
                serializer.Serialize(writer, instance);
            }

            // StringWriter makes the declaration say utf-16, so the declaration alone is relabelled
            // utf-8. A null instance gives an empty string.
            return content.Replace("utf-16", "utf-8", 0, content.ToString().IndexOf("?>") + 1).ToString();
        }
    }
}
