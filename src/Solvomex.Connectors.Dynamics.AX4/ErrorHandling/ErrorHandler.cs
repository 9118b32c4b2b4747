/*
 * Hooks into WCF error handling so that each processing exception is logged with its message and
 * details, while the fault message sent back is left as WCF built it.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Solvomex.Connectors.Dynamics.AX4.Support;

namespace Solvomex.Connectors.Dynamics.AX4.ErrorHandling
{
    class ErrorHandler : LogBase, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            Log.Error("Error occurred during processing: " + error.Message, error);
            // Returning true tells WCF the error has been handled.
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            //Nothing to be done.
        }
    }
}
