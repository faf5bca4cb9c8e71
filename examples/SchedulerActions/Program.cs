// Does the scheduler host's part for 001's actions: creates the action, sets its "ExportBeschreibung"
// entries from the command line, hands in the clients it knows (App.config) and prints the errors logged.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Common.App.Global.SELBENORDatenExport;
using Common.Foundation.Global.ConnectSELBENOR;

namespace SchedulerActions.Example
{
   /// <summary>
   /// Answers GetMandant from two comma-separated lists of numbers. Entries of the first list are
   /// created with the flag false, those of the second with true.
   /// </summary>
   class Library : IBOLibrary
   {
      private readonly List<Mandant> _mandanten = new List<Mandant>();

      public Library(string mandanten, string kanzleimandanten)
      {
         _mandanten.AddRange(Numbers(mandanten).Select(nr => new Mandant(nr, false)));
         _mandanten.AddRange(Numbers(kanzleimandanten).Select(nr => new Mandant(nr, true)));
      }

      public Mandant GetMandant(uint mandantNr, bool isKanzlei)
      {
         // Both the number and the IsKanzlei() result must match, so the same number in both lists
         // gives two separate entries. No match gives null.
         return _mandanten.FirstOrDefault(m => m.MandantNr == mandantNr && m.IsKanzlei() == isKanzlei);
      }

      private static IEnumerable<uint> Numbers(string list)
      {
         // A missing setting gives no numbers. Empty entries are dropped and spaces trimmed, so
         // "1, 2,,3" gives 1, 2, 3. "x" throws FormatException and "-1" throws OverflowException,
         // both from the constructor.
         return (list ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => uint.Parse(s.Trim()));
      }
   }

   class Program
   {
      static int Main(string[] args)
      {
         SchedulerAction action = null;
         // The action name is matched ignoring case; the arguments after it go to the action
         // unchanged.
         if (args.Length > 0 && args[0].Equals("ZVUpload", StringComparison.OrdinalIgnoreCase))
            action = new ZVUploadAction();
         else if (args.Length > 0 && args[0].Equals("FeatureActivation", StringComparison.OrdinalIgnoreCase))
            action = new FeatureActivationAction();

         if (action == null)
         {
            Console.Error.WriteLine("usage: SchedulerActions.Example.exe ZVUpload|FeatureActivation [Mandant=<nr>] [Kanzleimandant=true|false] [Filename=<file>] [Features=A/1&B/0]");
            return 1;
         }

         // Each remaining argument becomes one value, e.g. "Mandant=5" and "Filename=a.txt" give
         // two values.
         action.Properties["ExportBeschreibung"] = new ActionProperty
         {
            Type = ActionProperty.ValueType.MultiValue,
            Values = args.Skip(1).ToList()
         };
         action.Execute(new Library(ConfigurationManager.AppSettings["Mandanten"], ConfigurationManager.AppSettings["Kanzleimandanten"]));

         foreach (var error in action.Errors)
            Console.WriteLine(error);
         Console.WriteLine(action.Errors.Count == 0 ? "done" : "failed");
         // Exit codes: 1 for usage, 2 when the action logged errors, 0 otherwise.
         return action.Errors.Count == 0 ? 0 : 2;
      }
   }
}
