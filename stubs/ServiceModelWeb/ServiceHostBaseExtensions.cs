// Stand-in for ServiceHostBase.AddDefaultEndpoints, which Mono 6.8 does not have. It does what
// .NET's WebServiceHost does with it: one WebHttpBinding endpoint for the service's contract at
// each base address, with the web HTTP behaviour. Mono's WebHttpBehavior ignores
// [XmlSerializerFormat], so the endpoints get XmlSerializerWebHttpBehavior in its place.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Description;

namespace System.ServiceModel.Web
{
    public static class ServiceHostBaseExtensions
    {
        public static ReadOnlyCollection<ServiceEndpoint> AddDefaultEndpoints(this ServiceHostBase host)
        {
            var contract = host.Description.ServiceType.GetInterfaces()
                .Single(type => type.IsDefined(typeof(ServiceContractAttribute), false));
            var endpoints = new List<ServiceEndpoint>();
            foreach (var baseAddress in host.BaseAddresses)
            {
                var binding = new WebHttpBinding { ContentTypeMapper = new XmlContentTypeMapper() };
                var endpoint = host.AddServiceEndpoint(contract.FullName, binding, baseAddress);
                endpoint.Behaviors.Add(new XmlSerializerWebHttpBehavior());
                endpoints.Add(endpoint);
            }
            return endpoints.AsReadOnly();
        }
    }
}
