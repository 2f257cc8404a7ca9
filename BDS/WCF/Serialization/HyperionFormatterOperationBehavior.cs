using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace BDS.WCF.Serialization
{
    /// <summary>
    /// Lets an operation carry its arguments and its return value as Hyperion bytes instead of
    /// DataContract XML. Added to every operation of a contract before the channel is created.
    /// </summary>
    public class HyperionFormatterOperationBehavior : IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.Formatter = new HyperionMessageFormatter(operationDescription);
            clientOperation.SerializeRequest = true;
            clientOperation.DeserializeReply = true;
        }

        /// <summary>
        /// A service reads and answers the same messages through <see cref="HyperionMessageFormatter"/>.
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }
}
