/*
 * Parses a user-synchronization message whose UTF-8 content is a socialnetwork XML document into
 * one metadata record per kept user across all organization elements. It extends the message
 * description with a short summary and passes the records to the portal user-sync processor. Each
 * record carries its organization's id, sync mode flags and the database key in effect at that
 * point. Any parse or validation error is traced and ends handling. A message with no kept users
 * and no error is marked successful without being processed.
 */
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ServiceContract.PortalProcessing;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for messages with user synchronization contents
    /// </summary>
    class UserSychronizationHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            if (messageType == "rueck_socialnetwork")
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
            List<PortalBenutzerSynchronisationMetadaten> userList = null;
            try
            {
                // GetLength(0) is the byte count; null content or zero bytes is an error.
                if (message.Content == null || message.Content.GetLength(0) == 0)
                {
                    throw new System.Exception("UserSynchronizationHandler: UserDataXml is empty");
                }

                string content = Encoding.UTF8.GetString(message.Content, 0, message.Content.GetLength(0));
                string defaultDatabasekey = string.Empty;

                XDocument xml = XDocument.Parse(content);

                // The root name is case-sensitive and lower-case here.
                if (xml.Root != null && xml.Root.Name == "socialnetwork")
                {
                    // totNumberOfUsers counts every user element, kept or skipped;
                    // totNotDeletedOrganizations counts organizations not marked hidden.
                    int totNumberOfUsers = 0;
                    int totNotDeletedOrganizations = 0;
                    userList = new List<PortalBenutzerSynchronisationMetadaten>();

                    foreach (XElement xOrganization in xml.Root.Elements("organization"))
                    {
                        // A missing id attribute or a non-GUID value throws and aborts the whole
                        // message.
                        System.Guid organizationId = System.Guid.Parse(xOrganization.Attribute("id").Value);
                        // Bit 1 means snapshot mode, matched case-insensitively; any other or
                        // missing mode gives 0.
                        int syncMode = xOrganization.Attribute("mode") != null && xOrganization.Attribute("mode").Value.ToLower() == "snapshot" ? 1 : 0;

                        // A hidden organization sets bit 2 and is left out of the visible count;
                        // mode="Snapshot" with hidden="TRUE" gives 1 | 2 = 3.
                        if (xOrganization.Attribute("hidden") != null && xOrganization.Attribute("hidden").Value.ToLower() == "true")
                        {
                            syncMode |= 2; // isDeleted
                        }
                        else
                        {
                            totNotDeletedOrganizations = totNotDeletedOrganizations + 1;
                        }

                        // A non-empty databasekey replaces the current key, which then also
                        // applies to later organizations that have none; organizations before the
                        // first key get an empty string.
                        if (xOrganization.Attribute("databasekey") != null && string.IsNullOrEmpty(xOrganization.Attribute("databasekey").Value) == false)
                        {
                            defaultDatabasekey = xOrganization.Attribute("databasekey").Value;
                        }

                        var users = xOrganization.Elements("user");
                        foreach (XElement xLogin in users)
                        {
                            // A missing operation attribute throws a NullReferenceException here,
                            // and an empty one throws the exception below; either aborts the whole
                            // message.
                            string operation = xLogin.Attribute("operation").Value;
                            if (operation == null || operation.Length == 0)
                            {
                                throw new System.Exception("UserSynchronizationHandler - Operationcode is mandatory");
                            }

                            // Lower-cased so the type check is case-insensitive; a missing type
                            // becomes empty and is unsupported.
                            string usertype = xLogin.Attribute("type") != null ? xLogin.Attribute("type").Value.ToLower() : string.Empty;
                            // Delete operations are kept whatever the user type; other operations
                            // are kept only for supported types.
                            if (operation == "delete" || IsSupportedUsertype(usertype))
                            {
                                PortalBenutzerSynchronisationMetadaten metadata = new PortalBenutzerSynchronisationMetadaten();
                                metadata.OrganizationId = organizationId;
                                metadata.SyncMode = syncMode;
                                metadata.AocAccessNumber = defaultDatabasekey;
                                // The user id must be a GUID, or the message is aborted.
                                metadata.NetworkMemberId = System.Guid.Parse(xLogin.Attribute("id").Value);
                                metadata.Operation = operation;
                                // Boolean flags are true only for the text true in any letter
                                // case; absent attributes give false.
                                metadata.IsDisabled = xLogin.Attribute("isDisabled") != null && xLogin.Attribute("isDisabled").Value.ToLower() == "true";
                                metadata.Email = xLogin.Attribute("email") != null ? xLogin.Attribute("email").Value : string.Empty;
                                metadata.Circles = xLogin.Attribute("circles") != null ? xLogin.Attribute("circles").Value : string.Empty;
                                metadata.UserType = usertype;
                                metadata.Name1 = xLogin.Attribute("name1") != null ? xLogin.Attribute("name1").Value : string.Empty;
                                metadata.Name2 = xLogin.Attribute("name2") != null ? xLogin.Attribute("name2").Value : string.Empty;
                                metadata.Zip = xLogin.Attribute("zip") != null ? xLogin.Attribute("zip").Value : string.Empty;
                                metadata.City = xLogin.Attribute("city") != null ? xLogin.Attribute("city").Value : string.Empty;
                                metadata.Street = xLogin.Attribute("street") != null ? xLogin.Attribute("street").Value : string.Empty;
                                metadata.Loginname = xLogin.Attribute("loginname") != null ? xLogin.Attribute("loginname").Value : string.Empty;
                                metadata.ClientSecret = xLogin.Attribute("clientsecret") != null ? xLogin.Attribute("clientsecret").Value : string.Empty;
                                metadata.ClientSecretOnly = xLogin.Attribute("clientSecretOnly") != null && xLogin.Attribute("clientSecretOnly").Value.ToLower() == "true";
                                userList.Add(metadata);
                            }
                        }
                        // Adds all user elements, so the check below can tell skipped users from
                        // none at all.
                        totNumberOfUsers += users.Count();
                    }

                    // Throws only when there are no user elements at all and at least one visible
                    // organization. A message whose organizations are all hidden and empty, or
                    // whose users were all skipped, passes and is marked successful below.
                    if (userList.Count <= 0 && totNumberOfUsers == 0 && totNotDeletedOrganizations > 0)
                    {
                        throw new System.Exception("UserSynchronizationHandler: Could not determine user sychronisation data");
                    }
                }
                else
                {
                    throw new System.Exception("UserSynchronizationHandler: UserDataXml does not contain well formed Xml-data");
                }

                if (userList.Count > 0)
                {
                    // The summary uses the first user's names. Two or more users add " ...", and a
                    // single user adds the email in parentheses when it is not empty: one user
                    // with name1 A, name2 B and an email E gives " A B (E)".
                    PortalBenutzerSynchronisationMetadaten metadaten = userList.ElementAt(0);
                    message.Description.Description += " " + metadaten.Name1 + " " + metadaten.Name2;
                    if (userList.Count > 1)
                    {
                        message.Description.Description += " ...";
                    }
                    else
                    {
                        if (metadaten.Email.Length > 0)
                        {
                            message.Description.Description += " (" + metadaten.Email + ")";
                        }
                    }
                }
                else
                {
                    // With no kept users the message is marked successful directly, without
                    // calling ProcessMessage.
                    message.HandlerResult = HandlerResultType.Successfull;
                    return;
                }
            }
            catch (System.Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            // The file argument is an empty string because the content was parsed in memory and no
            // temp file is written.
            MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessPortalBenutzerSynchronisation(userList.ToArray(), clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, ""));
        }

        /// <summary>
        /// Expects an already lower-cased type and accepts seven types, including stb_postmaster.
        /// </summary>
        private bool IsSupportedUsertype(string usertype)
        {
            return (usertype == "client_clerk"
                || usertype == "client_employee"
                || usertype == "client_admin"
                || usertype == "client_postmaster"
                || usertype == "stb_admin"
                || usertype == "stb_employee"
                || usertype == "stb_postmaster");
        }


    }
}
