/*
 * Shows what an implementation of the abstract eFristverlaengerung has to supply: plain
 * auto-properties for its overridden members, factories for the interface types, and Clone. Main
 * fills one message and adds an employee and a linked entry through those factories. It then
 * clones the message and prints the copy through the base type.
 */
using System;
using System.Collections.Generic;
using RConnect.Definitions;

namespace RConnect.Example
{
    /// <summary>
    /// One message class of RConnect.Definitions implemented in memory, filled and printed.
    /// </summary>
    class Fristverlaengerung : eFristverlaengerung
    {
        /// <summary>
        /// Nested and private, so code outside the message gets instances only through
        /// GetNewZustaendiger.
        /// </summary>
        class Zustaendigkeit : IZustaendigkeit
        {
            public int KanzleiNr, MitarbeiterNr;
            /// <summary>
            /// Printed as KanzleiNr/MitarbeiterNr; the employee set in Main prints as 1/7.
            /// </summary>
            public override string ToString() => $"{KanzleiNr}/{MitarbeiterNr}";
        }

        class Verknuepfung : IVerknuepfung
        {
            public string Bezeichnung, Art, Betreff;
            /// <summary>
            /// Printed as Art, Bezeichnung, a colon and Betreff, e.g. "Dokument Bescheid …:
            /// Einkommensteuer".
            /// </summary>
            public override string ToString() => $"{Art} {Bezeichnung}: {Betreff}";
        }

        public override int KanzleiNr { get; set; }
        public override int KanzleiStandortNr { get; set; }
        public override IZustaendigkeit Mitarbeiter { get; set; }
        public override IZustaendigkeit Hauptansprechpartner { get; set; }
        public override IZustaendigkeit Partner { get; set; }
        public override string Steuernummer { get; set; }
        public override string Finanzamt { get; set; }
        public override ElsterBeteiligte Steuerpflichtiger { get; set; }
        public override ElsterBeteiligte Uebermittler { get; set; }
        public override string Notiz { get; set; }
        /// <summary>
        /// Lists start empty rather than null, so Main can Add to them without creating them first.
        /// </summary>
        public override List<IVerknuepfung> VerbundeneEintraege { get; set; } = new List<IVerknuepfung>();
        public override string Begruendung { get; set; }
        public override int Veranlagungsjahr { get; set; }
        public override List<ElsterSteuerart> Steuerarten { get; set; } = new List<ElsterSteuerart>();
        public override DateTime FristDatum { get; set; }

        public override IZustaendigkeit GetNewZustaendiger(int kanzleiNr, int mitarbeiterNr) =>
            new Zustaendigkeit { KanzleiNr = kanzleiNr, MitarbeiterNr = mitarbeiterNr };

        public override IVerknuepfung GetNewVerbundeneEintrag(string bezeichnung, string art, string betreff) =>
            new Verknuepfung { Bezeichnung = bezeichnung, Art = art, Betreff = betreff };

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the lists and the Zustaendigkeit objects
        /// with the original, so an entry added to one list shows in both.
        /// </summary>
        public override eNachricht Clone() => (eNachricht)MemberwiseClone();
    }

    class Program
    {
        static void Main()
        {
            var nachricht = new Fristverlaengerung
            {
                KanzleiNr = 1,
                Steuernummer = "123/456/78901",
                Finanzamt = "9198",
                Begruendung = "Unterlagen fehlen noch",
                Veranlagungsjahr = 2025,
                FristDatum = new DateTime(2026, 12, 31)
            };
            // KanzleiNr 1 and employee 7 give the responsible employee printed as 1/7.
            nachricht.Mitarbeiter = nachricht.GetNewZustaendiger(nachricht.KanzleiNr, 7);
            nachricht.VerbundeneEintraege.Add(nachricht.GetNewVerbundeneEintrag("Bescheid 2025", "Dokument", "Einkommensteuer"));

            // Clone is declared to return eNachricht, so the cast is needed to reach the
            // eFristverlaengerung properties.
            var kopie = (eFristverlaengerung)nachricht.Clone();
            Console.WriteLine($"Fristverlängerung {kopie.Steuernummer} (Finanzamt {kopie.Finanzamt})");
            // The date prints in day.month.year form with two-digit day and month and a four-digit
            // year.
            Console.WriteLine($"  Veranlagungsjahr: {kopie.Veranlagungsjahr}, neue Frist: {kopie.FristDatum:dd.MM.yyyy}");
            Console.WriteLine($"  Begründung: {kopie.Begruendung}");
            Console.WriteLine($"  Mitarbeiter: {kopie.Mitarbeiter}, Hausanschrift: {kopie.SteuerpflichtigerAdressTyp}");
            // string.Join calls each entry's ToString and separates the entries with ", ".
            Console.WriteLine($"  Verknüpft: {string.Join(", ", kopie.VerbundeneEintraege)}");
        }
    }
}
