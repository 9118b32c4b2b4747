/*
 * Acts as the operation invoker for a request that matches no operation. It answers with a
 * Response whose message says the operation is invalid and sets the reply's content type to
 * text/xml. Only the synchronous path is supported.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    using System;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;

    using Solvomex.Connectors.Dynamics.AX4.Responses;

    public class UnknownUriDispatcher : IOperationInvoker
    {
        #region Methods

        public object[] AllocateInputs()
        {
            // Provides a single input slot, which Invoke never reads.
            return new object[1];
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            var response = new Response { Message = "Invalid operation attempted." };
            // MessageVersion.None produces a plain body with no SOAP envelope. The Response object
            // is serialized as that body.
            var message = Message.CreateMessage(MessageVersion.None, null, response);
            // Needs a current WebOperationContext, so this works only while a web HTTP request is
            // being handled.
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/xml";
            // Also returns the same Response object through outputs, alongside the message.
            outputs = new object[] { response };

            return message;
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            // Never reached while IsSynchronous returns true.
            throw new NotSupportedException();
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            throw new NotSupportedException();
        }

        #endregion Methods

        #region Properties

        public bool IsSynchronous
        {
            get
            {
                return true;
            }
        } 

        #endregion Properties
    }
}
