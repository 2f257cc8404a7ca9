/*
 * v3 inventory command contract: SubmitStichtagsinventurliste takes an InventurLightPocoV1 and
 * declares AIT2CouldNotWriteToDataStoreException, ArgumentException and FormatException as typed
 * faults. The v4 and v5 command contracts inherit it.
 */
using System;
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Exceptions;

namespace VelviTix.Service.v3
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceCommand
    {
        [OperationContract]
        [FaultContract(typeof(AIT2CouldNotWriteToDataStoreException))]
        [FaultContract( typeof( ArgumentException ) )]
        [FaultContract( typeof( FormatException ) )]
        void SubmitStichtagsinventurliste( InventurLightPocoV1 inventur );
    }
}
