/*
 * Names the REST operations, with NotInitialized as the default value.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    public enum RESTOps
    {
        NotInitialized,
        WSDLs,
        Operations,
        OperationSchemas,
        ExecuteOperation,
        RefreshCache,
        TestConnection
    }
}
