namespace SellaNia.DataContracts.Exceptions.v9
{
    /// <summary>
    /// Messages of the exceptions that the clients throw for failures on their side of the connection.
    /// </summary>
    public static class AIT2ClientExceptionResource
    {
        public static string AIT2DataServiceConfigurationException => "Die Verbindung zum DataService ist falsch konfiguriert.";

        public static string AIT2LostWCFRemoteException => "Die Verbindung zum DataService wurde unterbrochen.";
    }
}
