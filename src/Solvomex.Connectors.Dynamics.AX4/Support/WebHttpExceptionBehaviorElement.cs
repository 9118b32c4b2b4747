/*
 * Lets configuration attach WcfUnkownUriEndpointBehavior to an endpoint. WCF checks BehaviorType
 * against the configured element, and CreateBehavior returns a new instance on each call.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    using System;
    using System.ServiceModel.Configuration;

    public class WebHttpExceptionBehaviorElement : BehaviorExtensionElement
    {
        #region Properties

        public override Type BehaviorType
        {
            get
            {
                return typeof(WcfUnkownUriEndpointBehavior);
            }
        }

        #endregion Properties

        #region Methods

        protected override object CreateBehavior()
        {
            return new WcfUnkownUriEndpointBehavior();
        }

        #endregion Methods
    }
}
