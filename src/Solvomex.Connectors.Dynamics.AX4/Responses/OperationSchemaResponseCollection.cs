namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    #region Using References

    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    #endregion

    /// <summary>
    /// Operation Schemas Responses
    /// </summary>
    [XmlRootAttribute("operationSchemasResponses")]
    public class OperationSchemaResponseCollection : ResponseCollection
    {
        #region Public Properties

        /// <summary>
        /// List of Operation Responses
        /// </summary>
        [XmlElement("operationSchemasResponse")]
        [DataMember]
        public OperationSchemasResponse[] Responses { get; set; }

        #endregion

    }
}
