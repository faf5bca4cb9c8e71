/*
 * Reads and writes a ChangeStepStateByTaxonomyServiceAgreement as a protobuf file with
 * protobuf-net. Deserialize reports whether an object came back, and Serialize refuses null and
 * otherwise creates or overwrites the destination file.
 */
using System.IO;
using ProtoBuf;
using eldetec.cpm.api;

namespace Common.App.Global.SELBENORDatenExport.Tools
{
   public class ChangeStepStateByTaxonomyServiceAgreementSerializer
   {
      public static bool Deserialize(string sourceFile, out ChangeStepStateByTaxonomyServiceAgreement changeStepState)
      {
         var success = false;

         // A missing or unreadable file throws from File.OpenRead rather than making the method
         // return false.
         using (FileStream fs = File.OpenRead(sourceFile))
         {
            changeStepState = Serializer.Deserialize<ChangeStepStateByTaxonomyServiceAgreement>(fs);
            if (changeStepState != null)
            {
               success = true;
            }
         }
         return success;
      }

      public static bool Serialize(ChangeStepStateByTaxonomyServiceAgreement changeStepState, string destinationPath)
      {
         if (changeStepState == null)
         {
            return false;
         }

         using (Stream fs = new FileStream(destinationPath, FileMode.Create))
         {
            Serializer.Serialize(fs,changeStepState);
         }

         return true;
      }
	}
}
