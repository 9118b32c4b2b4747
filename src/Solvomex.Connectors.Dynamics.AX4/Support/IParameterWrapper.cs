/*
 * Exposes a set of parameters as an object array.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    public interface IParameterWrapper
    {
        object[] Parameters { get; }
    }
}
