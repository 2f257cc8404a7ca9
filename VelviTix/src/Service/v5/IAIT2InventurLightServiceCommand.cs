/*
 * Extends the v3 inventory command rather than v4, adding a SubmitPermInventurliste that takes
 * PermInventurLightPocoV2. Its faults add AIT2ElementNotFoundException to the data-store, argument
 * and format faults used in v3.
 */
using System;
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v3;

namespace VelviTix.Service.v5
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceCommand : v3.IAIT2InventurLightServiceCommand
    {
        [OperationContract]
        [FaultContract(typeof(AIT2ElementNotFoundException))]
        [FaultContract(typeof(AIT2CouldNotWriteToDataStoreException))]
        [FaultContract(typeof(ArgumentException))]
        [FaultContract(typeof(FormatException))]
        void SubmitPermInventurliste( PermInventurLightPocoV2 liste );
    }
}
