using System.ServiceModel;
using System.Collections.Generic;
using SELBENOR.ServiceContract.Common;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	/// <summary>
	/// The contract Name and Namespace form the wire identity. Changing either breaks every client
	/// built against the current WSDL, even if the C# interface stays the same.
	/// </summary>
	[ServiceContract(Name = "IPortalMessageProcessing", 
		Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public interface IPortalMessageProcessing
	{
		/// <summary>
		/// Each Process operation returns an int whose meaning is set by the implementation. Any
		/// failure reaches the caller as a SELBENORServiceFault, not as an unhandled exception.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessLoginDokument(LoginDokumentMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessPortalnachricht(PortalnachrichtMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessBelegstapel(BelegstapelMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessPortalTermin(PortalTerminMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessPortalDaten(PortaldatenMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);
		/// <summary>
		/// This one reuses PortaldatenMetadaten, and its last parameter is a content file path
		/// rather than a file name.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessKassenbuchReport(PortaldatenMetadaten metadaten, string applicationData, string clientType, string messageId, string messageContentFilePath);
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessDategoMessage(DategoMessageMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessDategoMessageLohn(DategoMessageLohnMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);
		
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessMarketplaceResponseMessage(MarketplaceResponseMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// This is the only operation that takes an array of metadata records, so one message can
		/// carry several users. An empty array is still a valid call on the wire.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessPortalBenutzerSynchronisation(PortalBenutzerSynchronisationMetadaten[] metadatenArray, string applicationData,
			string clientType, string messageId, string filename);

		/// <summary>
		/// Eingehende Fakturadaten (Landesrecht) per ADS
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessOneClickAppsFakturaDaten(OneClickAppsFakturaInfo fakturaInfo, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Eingehende Rechnungsdaten (BuyerInvoicing)
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessBuyerInvoicing(OneClickAppsFakturaInfo fakturaInfo, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Eingehende Fakturadaten des Druckdienstleisters
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessDruckdienstleisterFakturaDaten(DruckdienstleisterFakturaInfo fakturaInfo, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Prueft die Verbindung zur Datenbank
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		bool CheckDBConnection(string applicationData, string clientType);

		/// <summary>
		/// Diese Methode sollte einmalig nach dem Start des Onlinequeuelisteners aufgerufen werden.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		bool SetCurrentProcessingInfos(string queueName, string messageId, string messageType);

		/// <summary>
		/// Verarbeitet eine OnPremiseRecall Message.
		/// Aufrufer ist der OnlineQueueListener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessOnPremiseRecall(string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet eine CommunicationEvent Message.
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessCommunicationEvent(string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet eine DocumentUploadEvent-Message.
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessDocumentUploadEvent(string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet einen LocalError aus einem Online-Mitglied.
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessLocalError(LocalErrorMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet einen CPMSync Request.
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessCPMSyncRequest(string applicationData, string clientType, CPMSyncMetadaten metadata, string filename);

		/// <summary>
		/// Verarbeitet eine digitale Steuerdatei.
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessDigitalTaxFileEvent(string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet eine Undelivered-Mail-Nachricht der Kanzlei
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessUndeliveredMailResponseEvent(string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet eine Payroll-Nachricht der Kanzlei
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessPayrollMessage(PayrollMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet eine FinanzmanagerPackage-Nachricht
		/// Aufrufer ist der Onlinequeuelistener.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessFinanzmanagerMessage(FinanzmanagerMetadaten metadaten, string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet eine Rechnung aus der Kanzlei (Faktura)
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessInvoiceResponse(string applicationData, string clientType, string messageId, string filename, Dictionary<string,string> indexJson);
		/// <summary>
		/// Verarbeitet ein SignatureNotificationEvent
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessSignatureNotificationEvent(string applicationData, string clientType, string messageId, string filename);
		/// <summary>
		/// Verarbeitet ein SignatureNotificationEvent-Signer
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessSignatureSignerNotificationEvent(string applicationData, string clientType, string messageId, string filename);

		/// <summary>
		/// Verarbeitet ein Update für persönliche Organizationsdaten
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(SELBENORServiceFault))]
		int ProcessOrganizationDetailsUpdate(string applicationData, string clientType, string messageId, string filename);
	}
}
