/*
 * v3 Wareneingang command with the same signature as the v1 contract. It declares
 * AIT2CouldNotWriteToDataStoreException in place of
 * AIT2CouldNotWriteWareneingangToDataStoreException, alongside ArgumentException and
 * FormatException.
 */
using System;
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Exceptions;
using AIT2.Poco.Light;

namespace VelviTix.Service.v3
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceCommand
    {
        [OperationContract]
        [FaultContract(typeof(AIT2CouldNotWriteToDataStoreException))]
        [FaultContract(typeof(ArgumentException))]
        [FaultContract(typeof(FormatException))]
        void CreateWareneingang( AIT2WareneingangLightPoco wareneingang );
    }
}
