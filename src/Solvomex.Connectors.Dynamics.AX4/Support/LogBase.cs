/*
 * Gives subclasses one shared static log4net logger, named after LogBase rather than after each
 * subclass.
 */
using System.Reflection;
using log4net;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    public class LogBase
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
