/*
 * Holds one named XSD for output. The schema text sits in Xsd, which XmlSerializer ignores, and is
 * written instead as a CDATA section named xsd so its markup is not escaped.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Solvomex.Connectors.Dynamics.AX4.Support;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [DataContract]
    public class Schema
    {
        public Schema()
        {
        }

        public Schema(SchemaContainer container)
        {
                Xsd = container.Content;
            Name = container.FileName;
        }

        [DataMember]
        [XmlElement("name")]
        public string Name { get; set; }

        [DataMember]
        [XmlElement("xsd")]
        public XmlCDataSection CDataSchema
        {
            // Builds a new CDATA node on each read. The throwaway XmlDocument serves only to
            // create it.
            get { return new XmlDocument().CreateCDataSection(Xsd); }
            set { Xsd = value.Value; }
        }

        [XmlIgnore]
        public string Xsd { get; set; }
    }
}
