/*
 * WCF article command contract with two operations. Both declare
 * AIT2NotSupportedInDSModeException, whose ServerMode reports the data service mode that refused
 * the call, and AIT2CouldNotWriteToDataStoreException as typed faults.
 */
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Exceptions;

namespace VelviTix.Service.v6
{
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceCommand
    {
        /// <summary>
        /// Takes the new stock levels as an AIT2LagerstaendeLightPocoV1, together with a
        /// LagerkorrekturGrundLightPocoV1 grund and a UserLightPocoV1.
        /// </summary>
        [OperationContract]
        [FaultContract( typeof (AIT2CouldNotWriteToDataStoreException) )]
        [FaultContract(typeof(AIT2NotSupportedInDSModeException))]
        void ExecuteLagerkorrektur( AIT2LagerstaendeLightPocoV1 neueLagerstaende, LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user );

        /// <summary>
        /// Identifies the article by ArtikelTypNr only and additionally declares
        /// AIT2ElementNotFoundException as a fault.
        /// </summary>
        [OperationContract]
        [FaultContract( typeof( AIT2ElementNotFoundException ) )]
        [FaultContract( typeof( AIT2CouldNotWriteToDataStoreException ) )]
        [FaultContract(typeof(AIT2NotSupportedInDSModeException))]
        void CreateInventurvormerkung( int artikelTypNr );
    }
}
