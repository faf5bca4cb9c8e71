// Stand-in for the scheduler framework (namespace Common.Foundation.Global.ConnectSELBENOR), an outside
// assembly of the scheduler host that is not available here: the base class of a scheduler action, its
// properties and the business-object library the host hands in. Members as 001's actions call them; the
// upload goes through the Local Message Gateway (stubs/MessageGateway).
using System;
using System.Collections.Generic;
using Common.Foundation.SELBENORFileUpload;
using Dorrinex.Service.MessageGateway.LegacyClient;

namespace Common.Foundation.Global.ConnectSELBENOR
{
   /// <summary>A property the host sets on an action: one value or a list of values.</summary>
   public class ActionProperty
   {
      public enum ValueType { SingleValue, MultiValue }

      public ValueType Type { get; set; }
      public string Value { get; set; }
      public IList<string> Values { get; set; }
   }

   /// <summary>A client of the host's data (Mandant), as IBOLibrary.GetMandant returns it.</summary>
   public class Mandant
   {
      private readonly bool _isKanzlei;

      public Mandant(uint mandantNr, bool isKanzlei)
      {
         MandantNr = mandantNr;
         _isKanzlei = isKanzlei;
      }

      public uint MandantNr { get; private set; }

      public bool IsKanzlei()
      {
         return _isKanzlei;
      }
   }

   /// <summary>The host's business-object library, handed to each action it runs.</summary>
   public interface IBOLibrary
   {
      /// <summary>The client with this number (the office's own when isKanzlei), or null when unknown.</summary>
      Mandant GetMandant(uint mandantNr, bool isKanzlei);
   }

   /// <summary>
   /// Base of a scheduler action: the host sets Properties, calls Execute and reads Errors.
   /// </summary>
   public abstract class SchedulerAction
   {
      private readonly Dictionary<string, ActionProperty> _properties = new Dictionary<string, ActionProperty>();
      private readonly List<string> _errors = new List<string>();

      protected abstract string ActionName { get; }

      /// <summary>Whether the action may send data over the portal; UploadFile uploads only when set.</summary>
      protected bool SendDataOverPortal { get; set; }

      /// <summary>The properties the host sets before Execute.</summary>
      public IDictionary<string, ActionProperty> Properties
      {
         get { return _properties; }
      }

      /// <summary>The errors the action logged while it ran.</summary>
      public IList<string> Errors
      {
         get { return _errors; }
      }

      public void Execute(IBOLibrary library)
      {
         ExecuteCore(library);
      }

      protected abstract void ExecuteCore(IBOLibrary library);

      protected bool TryGetProperty(string name, out ActionProperty property)
      {
         return _properties.TryGetValue(name, out property);
      }

      protected void LogError(string message)
      {
         _errors.Add(message);
      }

      /// <summary>A message for the given client.</summary>
      protected MessageDescription CreateMessageDescription(uint mandantNr, bool isKanzlei, string messageType, string subType,
                                                            string domainName, string domainNamespace)
      {
         return new MessageDescription(mandantNr, isKanzlei, messageType, subType, domainName, domainNamespace);
      }

      /// <summary>A message addressed to all clients.</summary>
      protected MessageDescription CreateMessageDescription(string messageType, string subType, string domainName, string domainNamespace)
      {
         return new MessageDescription(null, false, messageType, subType, domainName, domainNamespace);
      }

      /// <summary>
      /// Puts the file as a new message into the Out queue of the gateway's (first) client configuration,
      /// this installation's. False when the action may not send, the gateway knows no client
      /// configuration, the file cannot be read or the gateway cannot be reached.
      /// </summary>
      protected bool UploadFile(string fileName, MessageDescription description)
      {
         if (!SendDataOverPortal)
            return false;

         try
         {
            var configurations = new List<LMGClientConfiguration>();
            var config = new LMGConfig();
            if (!config.GetClientConfigurations(Guid.Empty, ref configurations) || configurations.Count == 0)
               return false;

            var client = configurations[0];
            string queueName = null;
            if (!config.GetQueueName(client._OrganizationId, client._KanzleiId, "Out", ref queueName))
               return false;

            var message = new Dorrinex.Service.MessageGateway.Contract.MessageDescription
            {
               MessageId = Guid.NewGuid().ToString(),
               MessageType = description.MessageType,
               Description = description.Description,
               CreationDate = description.CreationDate,
               OrganizationId = client._OrganizationId.ToString(),
               UserDataXml = description.ToUserDataXml()
            };
            return new LMGClient().CreateMessageFromFile(queueName, message, fileName);
         }
         catch (Exception)
         {
            // A missing file or an unreachable gateway: the action logs the failed upload.
            return false;
         }
      }
   }
}
