// Stand-in for the scheduler framework's portal upload types (namespace Common.Foundation.SELBENORFileUpload),
// an outside assembly of the scheduler host that is not available here. Members as 001's actions call them.
using System;
using System.Xml.Linq;

namespace Common.Foundation.SELBENORFileUpload
{
   /// <summary>
   /// What a scheduler action sends over the portal: message type, sub type and domain, addressed to one
   /// client (MandantNr) or, when MandantNr is null, to all. SchedulerAction.UploadFile turns it into the
   /// gateway's message description.
   /// </summary>
   public class MessageDescription
   {
      public MessageDescription(uint? mandantNr, bool isKanzlei, string messageType, string subType, string domainName, string domainNamespace)
      {
         MandantNr = mandantNr;
         IsKanzlei = isKanzlei;
         MessageType = messageType;
         SubType = subType;
         DomainName = domainName;
         DomainNamespace = domainNamespace;
         CreationDate = DateTime.Now;
      }

      public uint? MandantNr { get; private set; }
      public bool IsKanzlei { get; private set; }
      public string MessageType { get; private set; }
      public string SubType { get; private set; }
      public string DomainName { get; private set; }
      public string DomainNamespace { get; private set; }
      public string Description { get; private set; }
      public DateTime CreationDate { get; private set; }

      public void SetDescription(string description, DateTime date)
      {
         Description = description;
         CreationDate = date;
      }

      /// <summary>
      /// Sub type, domain and receiver as the gateway message's user data, e.g.
      /// &lt;UserData SubType="All" Domain="DirectoryDomain" DomainNamespace="…"&gt;&lt;Receiver All="true" /&gt;&lt;/UserData&gt;.
      /// </summary>
      public string ToUserDataXml()
      {
         var receiver = MandantNr.HasValue
            ? new XElement("Receiver", new XAttribute("MandantNr", MandantNr.Value), new XAttribute("IsKanzlei", IsKanzlei))
            : new XElement("Receiver", new XAttribute("All", true));
         return new XElement("UserData",
                             new XAttribute("SubType", SubType ?? ""),
                             new XAttribute("Domain", DomainName ?? ""),
                             new XAttribute("DomainNamespace", DomainNamespace ?? ""),
                             receiver).ToString(SaveOptions.DisableFormatting);
      }
   }
}
