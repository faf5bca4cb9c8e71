/*
 * Handles "MarketPlaceResponse" messages. The content is deserialized from XML into a MarketPlace
 * object and converted into MarketplaceResponseMetadaten, which holds the target client
 * organization, an activation flag and the enabled packages. That metadata goes to
 * ProcessMarketplaceResponseMessage. Deserialization or conversion errors are traced and end
 * handling before the processor is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Dorrinex.Service.MessageGateway.LegacyClient;

using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class MarketplaceResponseMessageHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            if (messageType == "MarketPlaceResponse")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            MarketplaceResponseMetadaten metadaten = null;

            try
            {
                var marketPlace = DeserializeMessageObject(message.Content);
                metadaten = Convert(clientConfiguration, marketPlace);
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
                return;
            }

            // Only a path is generated here; nothing in this method writes the content to it.
            // DeleteTempFile accepts a path with no file behind it.
            string filename = MessageHandlerTools.GetTempFileName("tmp");
            MessageHandlerTools.ProcessMessage(message, queueName, (h) =>
            {
                return h.ProcessMarketplaceResponseMessage(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename);
            });

            MessageHandlerTools.DeleteTempFile(filename);
        }

        private static MarketPlace DeserializeMessageObject(byte[] content)
        {
            MarketPlace marketPlace = null;
            using (MemoryStream ms = new MemoryStream(content))
            {
                XmlSerializer xmlserializer = new XmlSerializer(typeof(MarketPlace));
                // The reader is closed explicitly, and the using block disposes the memory stream
                // it read from.
                XmlReader xmlreader = XmlReader.Create(ms);
                marketPlace = xmlserializer.Deserialize(xmlreader) as MarketPlace;
                xmlreader.Close();
            }
            return marketPlace;
        }

        /// <summary>
        /// Derives the target client in this order. If the receiver organization equals this
        /// client's queue id and is not empty, ClientOrganizationId is Guid.Empty. Otherwise a
        /// non-empty receiver member id is used, and failing that a non-empty receiver organization
        /// id. If neither is usable, ClientOrganizationId keeps its default. Delete and cancel
        /// tasks stop after that, with IsActivated and Packages left unset.
        /// </summary>
        private MarketplaceResponseMetadaten Convert(LMGClientConfiguration clientConfiguration, MarketPlace marketPlace)
        {
            var metadaten = new MarketplaceResponseMetadaten();
            metadaten.Application = marketPlace.App.Name;
            metadaten.OriginMarketPlaceResponseXml = marketPlace.ToXml();
            // An unparsable organization id yields Guid.Empty, and the receiver != Guid.Empty test
            // then rules out the queue-id match.
            Guid.TryParse(marketPlace.Receiver.OrganizationId, out var receiver);
            if (clientConfiguration._QueueId == receiver && receiver != Guid.Empty)
            {
                metadaten.ClientOrganizationId = Guid.Empty;
            }
            else
            {
                string id = null;
                if (IsNonEmptyGuid(marketPlace.Receiver.MemberId))
                {
                    id = marketPlace.Receiver.MemberId;
                }
                else if (IsNonEmptyGuid(marketPlace.Receiver.OrganizationId))
                {
                    id = marketPlace.Receiver.OrganizationId;
                }

                if (id != null)
                {
                    if (Guid.TryParse(id, out var orgId))
                    {
                        metadaten.ClientOrganizationId = orgId;
                    }
                    else
                    {
                        metadaten.ClientOrganizationId = Guid.Empty;
                    }
                }
            }

            // Task names are compared case-insensitively, so "Delete" and "CANCEL" also count as
            // deactivation.
            var task = marketPlace.Task.ToLowerInvariant();
            if (task == "delete" || task == "cancel")
            {
                return metadaten;
            }

            metadaten.IsActivated = true;

            if (marketPlace.Configuration == null)
            {
                return metadaten;
            }

            if (marketPlace.Configuration.ConfigurationItem == null)
            {
                return metadaten;
            }

            var packages = new List<string>();
            // The key "package" (in any case) lists package names separated by "|". Any other key
            // whose value parses as a bool contributes the key itself when true. For example,
            // package="A|B", X="true", Y="false" and Z="yes" give [A, B, X]. "A||B" would add an
            // empty name.
            foreach (var item in marketPlace.Configuration.ConfigurationItem)
            {
                if (item.Key.ToLowerInvariant().Equals("package"))
                {
                    foreach (var packageName in item.Value.Split('|')) { packages.Add(packageName); }
                }
                else if (bool.TryParse(item.Value, out var value))
                {
                    if (value) { packages.Add(item.Key); }
                }
            }
            // Packages is assigned only when configuration items exist; the early returns above
            // leave it unset.
            metadaten.Packages = packages.ToArray();

            return metadaten;
        }

        /// <summary>
        /// True only for text that parses as a GUID and is not all zeros; null or malformed text
        /// gives false.
        /// </summary>
        private bool IsNonEmptyGuid(string guidString)
        {
            if (Guid.TryParse(guidString, out var id))
            { return id != Guid.Empty; }
            return false;
        }
    }
}
