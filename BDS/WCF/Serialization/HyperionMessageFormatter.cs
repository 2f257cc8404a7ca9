/*
 * Turns an operation's arguments or return value into a SOAP message body and back, using one
 * shared Hyperion serializer. Outgoing messages go through Create, which serializes an object
 * array and wraps the bytes in a HyperionBodyWriter that writes them as one base64 element.
 * Incoming messages go through Read, which takes that element's text, decodes the base64 and
 * deserializes the same array shape. Requests carry the whole parameter array and the first
 * message's action; replies carry a one-element array holding the result.
 */
using System;
using System.IO;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using Hyperion;

namespace BDS.WCF.Serialization
{
    /// <summary>
    /// The wire format of <see cref="HyperionFormatterOperationBehavior"/>: the body of a SOAP message is one
    /// element named after the operation (its reply: operation name + "Response") holding, as base64,
    /// the Hyperion bytes of an object array: the arguments of a request, the return value of a reply.
    /// The client uses SerializeRequest/DeserializeReply, a service DeserializeRequest/SerializeReply.
    /// </summary>
    public class HyperionMessageFormatter : IClientMessageFormatter
    {
        public const string Namespace = "urn:bds:wcf:serialization:hyperion";

        /// <summary>
        /// One serializer serves all instances and both directions, so writer and reader always use
        /// the same options.
        /// </summary>
        private static readonly Serializer Serializer = new Serializer(new SerializerOptions(versionTolerance: true, preserveObjectReferences: true));

        private readonly OperationDescription _operation;

        public HyperionMessageFormatter(OperationDescription operation)
        {
            _operation = operation;
        }

        public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
        {
            return Create(messageVersion, _operation.Messages[0].Action, _operation.Name, parameters);
        }

        public object DeserializeReply(Message message, object[] parameters)
        {
            // A reply is written as a one-element array (see SerializeReply), so element 0 is the
            // return value; the parameters array is left unfilled.
            return Read(message)[0];
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            object[] values = Read(message);
            // Copies only as many values as both arrays hold: 3 values into 2 parameters copies 2,
            // and 1 value into 2 parameters leaves the second untouched.
            Array.Copy(values, parameters, Math.Min(values.Length, parameters.Length));
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // Messages[1] describes the reply when the operation has one; without it the reply
            // goes out with a null action.
            string action = _operation.Messages.Count > 1 ? _operation.Messages[1].Action : null;
            return Create(messageVersion, action, _operation.Name + "Response", new[] { result });
        }

        private static Message Create(MessageVersion version, string action, string element, object[] values)
        {
            using (var stream = new MemoryStream())
            {
                // A null array is written as an empty one, so Read finds an array to deserialize.
                Serializer.Serialize(values ?? new object[0], stream);
                return Message.CreateMessage(version, action, new HyperionBodyWriter(element, stream.ToArray()));
            }
        }

        private static object[] Read(Message message)
        {
            using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                byte[] bytes = Convert.FromBase64String(reader.ReadElementContentAsString());
                using (var stream = new MemoryStream(bytes))
                {
                    return Serializer.Deserialize<object[]>(stream);
                }
            }
        }

        private class HyperionBodyWriter : BodyWriter
        {
            private readonly string _element;
            private readonly byte[] _bytes;

            /// <summary>
            /// Passing true marks the body as buffered, which fits because the bytes are already
            /// held in memory.
            /// </summary>
            public HyperionBodyWriter(string element, byte[] bytes) : base(true)
            {
                _element = element;
                _bytes = bytes;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(_element, Namespace);
                writer.WriteBase64(_bytes, 0, _bytes.Length);
                writer.WriteEndElement();
            }
        }
    }
}
