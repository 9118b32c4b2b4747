/*
 * Attaches one ErrorHandler to every channel dispatcher of a WCF service host, and lets
 * configuration enable that behavior through a behavior extension element. Once
 * ApplyDispatchBehavior has run, errors from any endpoint of the host pass through the same
 * handler instance.
 */
namespace Solvomex.Connectors.Dynamics.AX4.ErrorHandling
{
    using System;
    using System.Collections.ObjectModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    public class ErrorServiceBehavior : IServiceBehavior
    {
        #region Methods

        /// <summary>
        /// The behavior needs no description checks or binding parameters, so both of these hooks
        /// are left empty.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // A single instance is shared by every dispatcher rather than one being created per
            // dispatcher.
            var handler = new ErrorHandler();

            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(handler);
            }
        }

        #endregion Methods
    }

    public class ErrorHandlerBehavior : BehaviorExtensionElement
    {
        #region Properties

        /// <summary>
        /// WCF matches this type against the configured element, and CreateBehavior supplies a new
        /// instance of it.
        /// </summary>
        public override Type BehaviorType
        {
            get
            {
                return typeof(ErrorServiceBehavior);
            }
        }

        #endregion Properties

        #region Methods

        protected override object CreateBehavior()
        {
            return new ErrorServiceBehavior();
        }

        #endregion Methods
    }
}
