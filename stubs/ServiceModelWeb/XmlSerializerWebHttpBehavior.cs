// Stand-in for what .NET's WebHttpBehavior does for an [XmlSerializerFormat] contract and Mono
// 6.8's does not: the operation's parameter and return value go through XmlSerializer, so the
// XmlElement and XmlRoot names reach the wire. Mono reads a text/xml body as Raw and then fails,
// so XmlContentTypeMapper reads every body as XML.
using System.IO;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Serialization;

namespace System.ServiceModel.Web
{
    public class XmlSerializerWebHttpBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new XmlSerializerDispatchFormatter(operationDescription);
        }

        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new XmlSerializerDispatchFormatter(operationDescription);
        }
    }

    public class XmlContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Xml;
        }
    }

    internal class XmlSerializerDispatchFormatter : IDispatchMessageFormatter
    {
        private readonly XmlSerializer _parameterSerializer;
        private readonly XmlSerializer _resultSerializer;

        public XmlSerializerDispatchFormatter(OperationDescription operation)
        {
            _parameterSerializer = new XmlSerializer(operation.SyncMethod.GetParameters()[0].ParameterType);
            _resultSerializer = new XmlSerializer(operation.SyncMethod.ReturnType);
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            parameters[0] = _parameterSerializer.Deserialize(message.GetReaderAtBodyContents());
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            var body = new MemoryStream();
            _resultSerializer.Serialize(body, result);
            body.Position = 0;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/xml; charset=utf-8";
            return Message.CreateMessage(messageVersion, null, XmlReader.Create(body));
        }
    }
}
