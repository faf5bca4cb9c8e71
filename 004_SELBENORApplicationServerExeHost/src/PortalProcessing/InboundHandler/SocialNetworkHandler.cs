/*
 * Turns a SocialNetwork login message into login metadata. It parses the description's
 * UserDataXml, takes the first logindata element with a supported type, and hands that metadata to
 * the login-document processor together with the message content written to a temp file. Every
 * parse or validation failure is traced and ends handling before any file is written.
 */
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ServiceContract.PortalProcessing;
using System;
using System.Linq;
using System.Xml.Linq;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for messages about the social network (network membership)
    /// </summary>
    class SocialNetworkHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            if (messageType == "SocialNetwork")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Routes the message to the appropriate processor and conducts post-processing
        /// </summary>
        /// <param name="message">LMG message</param>
        /// <param name="queueName">Message queue name</param>
        /// <param name="clientConfiguration">Connected LMG client</param>
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            LoginDokumentMetadaten metadaten = null;
            try
            {
                // An empty or missing XML string is treated as an error, not as an empty result.
                if (string.IsNullOrEmpty(message.Description.UserDataXml))
                {
                    throw new Exception("SocialNetworkHandler: UserDataXml is empty");
                }

                XDocument xml = XDocument.Parse(message.Description.UserDataXml);

                // Element names are case-sensitive, so a root named socialnetwork, as the
                // user-sync handler expects, is rejected here.
                if (xml.Root != null && xml.Root.Name == "SocialNetwork")
                {
                    // FirstOrDefault stops at the first supported element, so only that element's
                    // attributes are read and later elements are never checked.
                    metadaten = (from logindata in xml.Root.Elements("logindata")
                                 where IsSupportedLoginType(logindata)
                                 select new LoginDokumentMetadaten
                                 {
                                     // id and externalkey are required: a missing attribute throws
                                     // a NullReferenceException and a bad GUID a FormatException,
                                     // both caught below. An absent or empty organizationid gives
                                     // Guid.Empty. An absent multiUserDocument means true; when
                                     // present, only the exact lower-case text true counts.
                                     NetworkMemberId = Guid.Parse(logindata.Attribute("id").Value),
                                     ExternalKey = logindata.Attribute("externalkey").Value,
                                     Typ = logindata.Attribute("type") != null ? logindata.Attribute("type").Value : string.Empty,
                                     Name = logindata.Attribute("name") != null ? logindata.Attribute("name").Value : string.Empty,
                                     OrganizationId = logindata.Attribute("organizationid") != null && string.IsNullOrEmpty(logindata.Attribute("organizationid").Value) == false ? Guid.Parse(logindata.Attribute("organizationid").Value) : Guid.Empty,
                                     AocAccessNumber = logindata.Attribute("databasekey")?.Value,
                                     Password = logindata.Attribute("password")?.Value,
                                     ClientSecret = logindata.Attribute("clientsecret")?.Value,
                                     Version = logindata.Attribute("version")?.Value,
                                     MultiUserDocument = logindata.Attribute("multiUserDocument") != null ? logindata.Attribute("multiUserDocument").Value == "true" : true
                                 }).FirstOrDefault();

                    // When the XML gives no name, the name is taken from a description that starts
                    // with Portalzugangsdaten für. Substring(23) skips that 23-character prefix,
                    // so "Portalzugangsdaten für Team A" yields "Team A".
                    if (metadaten != null && string.IsNullOrEmpty(metadaten.Name))
                    {
                        string description = message.Description.Description;
                        if (!string.IsNullOrEmpty(description) && description.IndexOf("Portalzugangsdaten für ") == 0)
                        {
                            metadaten.Name = description.Substring(23).Trim();
                        }
                    }

                }
                else
                {
                    throw new Exception("SocialNetworkHandler: UserDataXml does not contain well formed Xml-data");
                }

                // Reached when no logindata element has a supported type.
                if (metadaten == null)
                {
                    throw new Exception("SocialNetworkHandler: Could not determine login-data like client-postmaster, client-employee or stb-employee");
                }
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            string tempFileName = "";
            // If the temp file cannot be written, handling ends without processing.
            if (MessageHandlerTools.WriteTempFile(message, ref tempFileName) == false)
            {
                return;
            }

            MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessLoginDokument(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType,
                message.MessageId, tempFileName));
            // The temp file is deleted only after ProcessMessage returns.
            MessageHandlerTools.DeleteTempFile(tempFileName);
        }

        /// <summary>
        /// Matches the type attribute case-sensitively against six types; a missing type attribute
        /// is unsupported, and stb_postmaster is not in this list.
        /// </summary>
        private bool IsSupportedLoginType(XElement xElement)
        {
            var typeAttribute = xElement.Attribute("type");

            if (typeAttribute != null)
            {
                var type = typeAttribute.Value;
                if (type == "client_postmaster" || type == "client_admin" || type == "client_employee" || type == "stb_employee" || type == "stb_admin" || type == "client_clerk")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
