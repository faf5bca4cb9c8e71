/*
 * Uploads an existing payments file over the portal on behalf of one mandant. ExecuteCore reads
 * the Mandant, Kanzleimandant and Filename entries from the ExportBeschreibung action property and
 * looks up the mandant in the library. It then builds a BankingDomain message description for that
 * mandant before calling UploadFile. Unlike the feature action, it neither creates nor deletes the
 * file and never builds a description without a mandant. Problems are logged, and only errors
 * while reading the export description are rethrown.
 */
using Common.Foundation.Global.ConnectSELBENOR;
using Common.Foundation.SELBENORFileUpload;
using ProtoBuf;
using RConnect.Definitions;
using System;
using System.Collections.Generic;

namespace Common.App.Global.SELBENORDatenExport
{
   public class ZVUploadAction : SchedulerAction
   {
      /// <summary>
      /// Cached mandant number; it stays 0, and is read again on each GetMandantNr call, while the
      /// Mandant entry is missing or is not a valid unsigned number.
      /// </summary>
      private uint _mandantNr = 0;
      private const string _actionName = "Zahlungsverkehrsdaten bereitstellen";

      protected override string ActionName
      {
         get { return _actionName; }
      }

      public ZVUploadAction()
      {
         SendDataOverPortal = true;
      }

      protected override void ExecuteCore(IBOLibrary library)
      {
         bool isKanzlei = false;
         string strVal = "";

         if (GetValueFromExportDS("Kanzleimandant=", out strVal))
         {
            Boolean.TryParse(strVal, out isKanzlei);
         }

         // The lookup also runs when GetMandantNr returns 0; a null result logs the not-found
         // error with that number.
         var mandant = library.GetMandant(GetMandantNr(), isKanzlei);

         if (mandant != null)
         {
            var messageDescription = CreateMessageDescription(mandant.MandantNr, mandant.IsKanzlei(),
                                                              "payments", "", "BankingDomain", "selbenor.domain.banking");

            if (messageDescription != null)
            {
               messageDescription.SetDescription("Zahlungsbereitstellung", DateTime.Now);

               string fileName = GetFileName();
               // The file named by Filename is uploaded as it is and stays in place afterwards,
               // whether or not the upload succeeded.
               if (fileName.Length > 0)
               {
                  if (!UploadFile(fileName, messageDescription))
                  {
                     LogError(String.Format("Fehler in Common.App.Global.SELBENORDatenExport.ZVUploadAction beim Upload der Zahlungsdatei '{0}' zum Portal !", fileName));
                  }
               }
               else
               {
                  LogError("Es wurde keine Zahlungsdatei für die Bereitstellung im Portal übergeben.");
               }
            }
            else
            {
               LogError("Fehler beim Erstellen der Message Description für die Bereitstellung der Zahlungsdatei im Portal !");
            }
         }
         else
         {
            LogError(String.Format("Der Mandant mit Nr. {0} konnte nicht gefunden werden.", GetMandantNr()));
         }
      }

      /// <summary>
      /// Returns the text after the first '=' of the first description line that starts with key,
      /// ignoring case, so "Filename=zv.dat" gives "zv.dat". It returns false and "" only when no
      /// line matches. Errors are logged and rethrown wrapped in an Exception.
      /// </summary>
      private bool GetValueFromExportDS(string key, out string value)
      {
         bool success = false;

         value = "";
         try
         {
            string sourceString = ((List<string>)GetExportDescription()).Find(item => (item.ToLower().StartsWith(key.ToLower())));

            if (sourceString != null && sourceString.Length > 0)
            {
               string[] split = sourceString.Split('=');

               if (split.Length > 1)
               {
                  value = split[1];
                  success = true;
               }
            }
         }
         catch (Exception ee)
         {
            LogError("Fehler in Common.App.Global.SELBENORDatenExport.ZVUploadAction beim Auslesen der Exportbeschreibung, GetValueFromExportDS(string, string)");
            throw new Exception("GetValueFromExportDS(string, string)", ee);
         }

         return success;
      }

      /// <summary>
      /// A multi-value property yields its Values list, a single value yields a one-item list, and
      /// a missing property or any other type yields an empty list.
      /// </summary>
      private IList<string> GetExportDescription()
      {
         IList<string> strList = new List<string>();

         try
         {
            ActionProperty actionProp;

            TryGetProperty("ExportBeschreibung", out actionProp);
            if (actionProp != null)
            {
               if (actionProp.Type == ActionProperty.ValueType.MultiValue)
               {
                  strList = actionProp.Values;
               }
               else if (actionProp.Type == ActionProperty.ValueType.SingleValue)
               {
                  strList.Add(actionProp.Value);
               }
            }
         }
         catch (Exception ee)
         {
            LogError("Fehler in Common.App.Global.ZVUploadAction beim Auslesen der Exportbeschreibung");
            throw new Exception("GetExportDescription()", ee);
         }

         return strList;
      }

      private uint GetMandantNr()
      {
         string strValue = "";
         if (_mandantNr == 0 && GetValueFromExportDS("Mandant=", out strValue))
         {
            UInt32.TryParse(strValue, out _mandantNr);
         }

         return _mandantNr;
      }

      private string GetFileName()
      {
         string fileName = "";

         GetValueFromExportDS("Filename=", out fileName);
         return fileName;
      }
   }
}
