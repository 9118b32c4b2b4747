/*
 * Describes one operation parameter by its CLR type, schemas, root element and namespace, and
 * turns an XML string back into an instance of that type.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    public class ParameterDetails
    {
        #region Constructors

        public ParameterDetails()
        {
        }

        #endregion Constructors

        #region Properties

        public List<SchemaContainer> Schemata { get; set; }

        public Type Type { get; set; }

        public string RootElement { get; set; }

        public string RootNamespace { get; set; }

        #endregion Properties

        #region Methods

        public object Deserialize(string value)
        {
            // Type must be set before this call. If the XML's root does not match what
            // XmlSerializer expects for Type, Deserialize throws InvalidOperationException.
            var serializer = new XmlSerializer(Type);

            return serializer.Deserialize(new StringReader(value));
        }

        #endregion Methods
    }
}
