namespace Dorrinex.App.Portal.LmgImportExport
{
    using System;

    /// <summary>
    /// The main system (client type) or its application data of one of the gateway's client
    /// configurations was changed.
    /// </summary>
    public class MainSystemChangedEventArgs : EventArgs
    {
        public MainSystemChangedEventArgs(Guid queueId, string clientType, string applicationData)
        {
            this.QueueId = queueId;
            this.ClientType = clientType;
            this.ApplicationData = applicationData;
        }

        public Guid QueueId { get; }

        public string ClientType { get; }

        public string ApplicationData { get; }
    }
}
