/*
 * A barcode string with its symbology; BarcodeTools branches on Typ and throws on a null Code.
 */
using System.Runtime.Serialization;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2StrichcodeLightPoco
    {
        [DataMember]
        public virtual AIT2StrichcodeEnum Typ { get; set; }
        [DataMember]
        public virtual string Code { get; set; }
    }
}
