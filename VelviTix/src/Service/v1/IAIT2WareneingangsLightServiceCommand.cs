/*
 * WCF command contract with one operation, CreateWareneingang, which takes an
 * AIT2WareneingangLightPoco. Its FaultContract attributes declare
 * AIT2CouldNotWriteWareneingangToDataStoreException, ArgumentException and FormatException as
 * typed faults a client may receive.
 */
using System;
using System.ServiceModel;
using AIT2.Poco.Light;
using VelviTix.Data;
using VelviTix.Exceptions;

namespace VelviTix.Service.v1
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceCommand
    {
        [OperationContract]
        [FaultContract( typeof( AIT2CouldNotWriteWareneingangToDataStoreException ) )]
        [FaultContract( typeof( ArgumentException ) )]
        [FaultContract( typeof( FormatException ) )]
        void CreateWareneingang( AIT2WareneingangLightPoco wareneingang );
    }
}
