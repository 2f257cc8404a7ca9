/*
 * Merges the v3 through v8 Wareneingangs command contracts into one interface and adds
 * CreateOrderFor, so this contract carries all of their operations.
 */
#region Using Directives

using VelviTix.Data;
using System.Collections.Generic;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v9
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceCommand
        : v8.IAIT2WareneingangsLightServiceCommand, v7.IAIT2WareneingangsLightServiceCommand, v6.IAIT2WareneingangsLightServiceCommand, v5.IAIT2WareneingangsLightServiceCommand, v4.IAIT2WareneingangsLightServiceCommand, v3.IAIT2WareneingangsLightServiceCommand
    {
        /// <summary>
        /// Takes a list of NachbestellungInfoLightPocoV1 together with erpUserId and positionsNotiz
        /// strings. It returns nothing and declares no faults.
        /// </summary>
        [OperationContract]
        void CreateOrderFor(IList<NachbestellungInfoLightPocoV1> createOrder, string erpUserId, string positionsNotiz);
    }
}
