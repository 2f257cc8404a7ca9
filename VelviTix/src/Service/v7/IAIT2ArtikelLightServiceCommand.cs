/*
 * Extends the v6 article command contract with one void operation that takes an
 * ArtikelVerkaufsLagerLightKapazitaetPoco.
 */
#region Using Directives

using VelviTix.Data;
using VelviTix.Exceptions;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v7
{
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceCommand : v6.IAIT2ArtikelLightServiceCommand
    {
        /// <summary>
        /// Declares AIT2ElementNotFoundException and AIT2CouldNotWriteToDataStoreException as
        /// faults, so clients must handle either detail type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AIT2ElementNotFoundException))]
        [FaultContract(typeof(AIT2CouldNotWriteToDataStoreException))]
        void UpdateVerkaufsLagerKapazitaet(ArtikelVerkaufsLagerLightKapazitaetPoco capacity);
    }
}
