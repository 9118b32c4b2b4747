/*
 * Describes the request and response shapes of one operation. A Parameter names a root element and
 * namespace together with the schemas that define them. OperationSchemasResponse groups the
 * service and operation names, the request and response descriptions, and a flag for a changed
 * WSDL. All members are plain settable properties, mapped both to lowercase XML elements and to
 * data contract members.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needs to be public.")]

    [DataContract]
    public class Parameter
    {
        #region Constructors

        public Parameter()
        {
        }

        /// <summary>
        /// Stores the schema array passed in, not a copy of it.
        /// </summary>
        public Parameter(string name, Schema[] schemata, string rootElement, string rootNamespace)
        {
            this.Name = name;
            this.SchemaSet = schemata;
            this.RootElement = rootElement;
            this.RootNamespace = rootNamespace;
        }

        #endregion Constructors

        #region Properties

        [DataMember]
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("rootelement")]
        [DataMember]
        public string RootElement { get; set; }

        [DataMember]
        [XmlElement("rootnamespace")]
        public string RootNamespace { get; set; }

        /// <summary>
        /// Serialized as a "schemaset" wrapper element holding one "schema" element per entry.
        /// </summary>
        [XmlArray("schemaset")]
        [DataMember]
        [XmlArrayItem("schema")]
        public Schema[] SchemaSet { get; set; }

        #endregion Properties
    }

    [DataContract]
    public class OperationSchemasResponse : Response
    {
        #region Properties

        [DataMember]
        [XmlElement("servicename")]
        public string ServiceName { get; set; }

        [DataMember]
        [XmlElement("operationname")]
        public string OperationName { get; set; }

        /// <summary>
        /// Carries only a yes/no flag, with no detail of what changed.
        /// </summary>
        [XmlElement("wsdlchanged")]
        [DataMember]

        public bool WSDLChanged { get; set; }

        [XmlElement("request")]
        [DataMember]

        public OpRequest Request { get; set; }

        [DataMember]
        [XmlElement("response")]

        public OpResponse Response { get; set; }

        #endregion Properties
    }
}
