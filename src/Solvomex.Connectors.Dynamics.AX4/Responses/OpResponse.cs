namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    #region Using References

    using System.Xml;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    #endregion

    /// <summary>
    /// Response for an operation
    /// </summary>
    [XmlRootAttribute("returntype")]
    [DataContract]
    public class OpResponse
    {
        #region Public Properties

        /// <summary>
        /// Operation Name
        /// </summary>
        [XmlElement("name")]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Root Element
        /// </summary>
        [XmlElement("rootelement")]
        [DataMember]
        public string RootElement { get; set; }

        /// <summary>
        /// Root Namespace
        /// </summary>
        [XmlElement("rootnamespace")]
        [DataMember]
        public string RootNamespace { get; set; }

        /// <summary>
        /// Schema list
        /// </summary>
        [XmlArray("schemaset")]
        [XmlArrayItem("schema")]
        [DataMember]
        public Schema[] SchemaSet { get; set; }

        #endregion

    }
}
