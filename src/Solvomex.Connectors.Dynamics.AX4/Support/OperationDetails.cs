/*
 * Holds the metadata for one proxy operation: its parameters keyed by string, its return type, and
 * the schemas, root element and namespace that describe the return value.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    using System.Collections.Generic;

    public class OperationDetails
    {
        #region Constructors

        public OperationDetails()
        {
        }

        #endregion Constructors

        #region Properties

        public IDictionary<string, ParameterDetails> Parameters { get; set; }

        public System.Type ReturnType { get; set; }

        public List<SchemaContainer> ReturnTypeSchemata { get; set; }

        public string ReturnTypeRootElement { get; set; }

        public string ReturnTypeRootNamespace { get; set; }

        #endregion Properties
    }
}
