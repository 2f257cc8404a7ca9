/*
 * Query contract whose GetInvGebuchtFor returns an integer for one ArtikelTypNr and a DateTime
 * inventory start.
 */
using System;
using System.ServiceModel;

namespace VelviTix.Service.v3
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceQuery
    {
        [OperationContract]
        int GetInvGebuchtFor( int artikelTypNr, DateTime utcInventurStart );
    }
}
