/*
 * Defines the protobuf-net message for a list of named feature flags and a scheduler action that
 * builds such a message from its export description and uploads it. FeatureActivationAction reads
 * key=value entries from the ExportBeschreibung action property, resolves the optional mandant,
 * and creates a message description either for that mandant or without one. It then parses the
 * Features entry into Feature objects, writes them as a protobuf file at the path from the
 * Filename entry, uploads that file with the description and deletes it. A missing mandant,
 * filename or feature list and a failed upload are logged rather than thrown, while errors reading
 * the export description are logged and rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Foundation.Global.ConnectSELBENOR;
using Common.Foundation.SELBENORFileUpload;
using ProtoBuf;
using RConnect.Definitions;

namespace Common.App.Global.SELBENORDatenExport
{
   /// <summary>
   /// Root message whose field 1 is a repeated Feature list. The list has no setter, so
   /// protobuf-net fills the existing instance when reading, and callers such as SerializeFeatures
   /// add to it directly.
   /// </summary>
   [Serializable, ProtoContract(Name=@"FeatureActivation")]
   public class FeatureActivation : IExtensible
   {
      private readonly List<Feature> _feature = new List<Feature>();
      [ProtoMember(1, DataFormat=DataFormat.Default, Name=@"feature")]
      public List<Feature> feature
      {
         get { return _feature; }
      }

      /// <summary>
      /// Holds protobuf fields that match no member, so they survive a read followed by a write;
      /// Extensible.GetExtensionObject creates it only when createIfMissing is true.
      /// </summary>
      private IExtension extensionObject;
      IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      {
         return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
      }
   }

   /// <summary>
   /// A single feature flag; both fields are marked IsRequired, so activated is written even when
   /// it is false.
   /// </summary>
   [Serializable, ProtoContract(Name=@"Feature")]
   public class Feature : IExtensible
   {
      private string _name;

      [ProtoMember(1, IsRequired = true, DataFormat = DataFormat.Default,Name=@"name")]
      public string name
      {
         get { return _name; }
         set { _name = value; }
      }

      private bool _activated;

      [ProtoMember(2, IsRequired = true, DataFormat = DataFormat.Default, Name = @"activated")]
      public bool activated
      {
         get { return _activated; }
         set { _activated = value; }
      }

      private IExtension extensionObject;

      IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      {
         return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
      }
   }

   public class FeatureActivationAction : SchedulerAction
   {
      /// <summary>
      /// Cached mandant number. A value of 0 means the number has not been read or is not usable,
      /// so GetMandantNr repeats the lookup on every call while it stays 0.
      /// </summary>
      private uint _mandantNr = 0;
      private const string _actionName = "Featuremeldung bereitstellen";
      protected override string ActionName { get { return _actionName; } }

      public FeatureActivationAction()
      {
         SendDataOverPortal = true;
      }

      protected override void ExecuteCore(IBOLibrary library)
      {
         MessageDescription messageDescription = null;
         // A positive mandant number scopes the message to that mandant; with no Mandant entry or
         // one that does not parse, the else branch builds a description without a mandant.
         if (GetMandantNr() > 0)
         {
            bool isKanzlei = false;
            string strVal = "";

            // Kanzleimandant is optional, and a missing entry or a value Boolean.TryParse rejects
            // leaves isKanzlei false: "Kanzleimandant=True" gives true, "Kanzleimandant=1" gives
            // false.
            if (GetValueFromExportDS("Kanzleimandant=", out strVal))
            {
               Boolean.TryParse(strVal, out isKanzlei);
            }

            var mandant = library.GetMandant(GetMandantNr(), isKanzlei);
            // An unknown mandant leaves messageDescription null, so after this error is logged the
            // null check below also logs the description error and nothing is uploaded.
            if (mandant != null)
            {
               messageDescription = CreateMessageDescription(
                                                               mandant.MandantNr,
                                                               mandant.IsKanzlei(),
                                                               "FeatureActivation", "All",
                                                               "DirectoryDomain", "selbenor.core.directory"
                                                            );
            }
            else
            {
               LogError(String.Format("Der Mandant mit Mandanten Nr. {0} konnte nicht gefunden werden.", GetMandantNr()));
            }
         }
         else
         {
            messageDescription = CreateMessageDescription(
                                                            "FeatureActivation", "All",
                                                            "DirectoryDomain", "selbenor.core.directory"
                                                         );
         }

         if (messageDescription != null)
         {
            messageDescription.SetDescription(_actionName, DateTime.Now);

            string fileName = GetFileName();
            if (fileName.Length > 0)
            {
               // The file is deleted after every upload attempt, whether or not it succeeded; when
               // serialization returns false, neither an upload nor a delete is attempted.
               if (SerializeFeatures(fileName))
               {
                  if (!UploadFile(fileName, messageDescription))
                  {
                     LogError(String.Format("Fehler in Common.App.Global.SELBENORDatenExport.FeatureActivationAction beim Upload der Feature-Meldung '{0}'!", fileName));
                  }
                  File.Delete(fileName);
               }
               else
               {
                  LogError("Die Datei für die Bereitstellung der Feature-Meldung konnte nicht erstellt werden.");
               }
            }
            else
            {
               LogError("Es wurde kein Dateiname für die Feature-Meldung übergeben.");
            }
         }
         else
         {
            LogError("Fehler beim Erstellen der Message Description für die Feature-Meldung.");
         }
      }

      /// <summary>
      /// Splits the Features value at '&amp;' into name/flag pairs and writes them as a
      /// FeatureActivation to fileName, creating or overwriting that file. Returns false without
      /// creating a file when the value is empty or yields no valid pair.
      /// </summary>
      private bool SerializeFeatures(string fileName)
      {
         bool success = false;
         string strFeatures = GetFeatures();
         
         if (!String.IsNullOrEmpty(strFeatures) && strFeatures.Length > 0)
         {
            FeatureActivation resultList = new FeatureActivation();
            string[] arrFeatures = strFeatures.Split('&');
            foreach (string strFeature in arrFeatures)
            {
               // Only the first two parts of a pair are used, and entries without '/' are skipped.
               // For example, "Export/1&Import/0&Broken" yields Export activated, Import not
               // activated, and Broken dropped. Any flag other than exactly "1" counts as not
               // activated.
               string[] arrFeaturePair = strFeature.Split('/');
               if (arrFeaturePair.Length > 1)
               {
                  Feature feature = new Feature();
                  feature.name = arrFeaturePair[0];
                  feature.activated = arrFeaturePair[1] == "1";
                  resultList.feature.Add(feature);
               }
            }

            if (resultList.feature.Count > 0)
            {
               Stream fs = new FileStream(fileName, FileMode.Create);
               if (fs != null)
               {
                  Serializer.Serialize(fs, resultList);
                  fs.Close();
                  success = true;
               }
            }
         }
         return success;
      }

      /// <summary>
      /// Finds the first export description line that starts with key, ignoring case, and returns
      /// the text between the first '=' and any second one; key "Mandant=" and line "MANDANT=42"
      /// give "42". Returns false with "" only when no line matches, while a line "Mandant="
      /// succeeds with an empty value.
      /// </summary>
      private bool GetValueFromExportDS(string key, out string value)
      {
         bool success = false;

         value = "";
         try
         {
            // Because this is a prefix match, "Mandant=" does not match a "Kanzleimandant=" line.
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
            LogError("Fehler in Common.App.Global.SELBENORDatenExport.FeatureActivationAction beim Auslesen der Exportbeschreibung, GetValueFromExportDS(string, string)");
            throw new Exception("GetValueFromExportDS(string, string)", ee);
         }

         return success;
      }

      /// <summary>
      /// A multi-value ExportBeschreibung property yields its Values list unchanged, a single value
      /// yields a one-item list, and a missing property or any other type yields an empty list.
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
            LogError("Fehler in Common.App.Global.SELBENORDatenExport.FeatureActivationAction beim Auslesen der Exportbeschreibung");
            throw new Exception("GetExportDescription()", ee);
         }

         return strList;
      }

      /// <summary>
      /// A failed UInt32.TryParse writes 0 into _mandantNr, so a negative or non-numeric Mandant
      /// value reads as no mandant.
      /// </summary>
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

      private string GetFeatures()
      {
         string features = "";

         GetValueFromExportDS("Features=", out features);
         return features;
      }
   }
}
