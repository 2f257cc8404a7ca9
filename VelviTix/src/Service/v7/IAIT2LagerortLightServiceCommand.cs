/*
 * WCF contract with one void operation that takes an UmlagerungPocoV1 and declares no fault
 * contracts.
 */
#region Using Directives

using VelviTix.Data;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v7
{
    [ServiceContract]
    public interface IAIT2LagerortLightServiceCommand
    {
        [OperationContract]
        void UpdateLagerortForArtikelList(UmlagerungPocoV1 umlagerungPoco);
    }
}
