/*
 * Turns a UTF-8 JSON OrganizationDetailsUpdate message into a flat XML document of selected fields
 * plus the original message id, writes it to a temp file and passes the path to
 * ProcessOrganizationDetailsUpdate. Invalid JSON or any other exception is traced rather than
 * thrown, and the finally block always calls DeleteTempFile.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class OrganizationDetailsUpdateHandler : IMessageHandlerInbound
    {
        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            return messageType == "OrganizationDetailsUpdate";
        }

        public void HandleMessage(LMGMessage message, string queueName,
            Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            // Stays empty if the work fails before the temp file is created; DeleteTempFile is
            // called with it even then.
            string filename = "";
            try
            {
                var content = Encoding.UTF8.GetString(message.Content);
                var json = JObject.Parse(content);

                // A missing original id becomes an empty element, so the element is always
                // present.
                var originalMessageId = message.Description.OriginalMessageId ?? "";

                var xmlContent = BuildXmlContent(json, originalMessageId);

                filename = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(filename, xmlContent, Encoding.UTF8);

                MessageHandlerTools.ProcessMessage(message, queueName,
                    h => h.ProcessOrganizationDetailsUpdate(
                        clientConfiguration._ApplicationData,
                        clientConfiguration._ClientType,
                        message.MessageId,
                        filename));
            }
            catch (Exception ex)
            {
                TraceWorker.TraceException(ex, message);
            }
            finally
            {
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }

        /// <summary>
        /// Fields are written in this fixed order whatever their order in the JSON, and names not
        /// listed are dropped. For example, {"City":"X","Id":"7","Extra":1} with an empty original
        /// id becomes
        /// &lt;OrganizationDetailsUpdate&gt;&lt;OriginalMessageId&gt;&lt;/OriginalMessageId&gt;&lt;Id&gt;7&lt;/Id&gt;&lt;City&gt;X&lt;/City&gt;&lt;/OrganizationDetailsUpdate&gt;.
        /// </summary>
        private string BuildXmlContent(JObject json, string originalMessageId)
        {
            var rootElement = new XElement("OrganizationDetailsUpdate");

            rootElement.Add(new XElement("OriginalMessageId", originalMessageId));

            AddJsonFieldAsXml(rootElement, json, "Id");
            AddJsonFieldAsXml(rootElement, json, "OrganizationId");
            AddJsonFieldAsXml(rootElement, json, "ClientName");
            AddJsonFieldAsXml(rootElement, json, "TaxNumber");
            AddJsonFieldAsXml(rootElement, json, "TaxOfficeNumber");
            AddJsonFieldAsXml(rootElement, json, "TaxOfficeName");
            AddJsonFieldAsXml(rootElement, json, "VatId");
            AddJsonFieldAsXml(rootElement, json, "Street");
            AddJsonFieldAsXml(rootElement, json, "HouseNumber");
            AddJsonFieldAsXml(rootElement, json, "PostalCode");
            AddJsonFieldAsXml(rootElement, json, "City");
            AddJsonFieldAsXml(rootElement, json, "Country");

            // The XML is written without indentation, on a single line.
            return rootElement.ToString(SaveOptions.DisableFormatting);
        }

        private void AddJsonFieldAsXml(XElement parent, JObject json, string fieldName)
        {
            // The JObject indexer matches names case-sensitively, so "city" would not fill City.
            var token = json[fieldName];
            // A field that is missing and one that is explicitly null are both left out, not
            // written as empty elements.
            if (token != null && token.Type != JTokenType.Null)
            {
                // A JSON string gives its bare value without quotes, and numbers and booleans give
                // their text form.
                parent.Add(new XElement(fieldName, token.ToString()));
            }
        }

        #endregion
    }
}
