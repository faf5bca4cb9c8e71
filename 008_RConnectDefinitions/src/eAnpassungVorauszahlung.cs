/*
 * Abstract eNachricht kind that carries a Begruendung and a list of AntragSteuerart entries, each
 * pairing an ElsterSteuerart with a period and a year; subclasses supply the storage and Clone.
 */
using System.Collections.Generic;

namespace RConnect.Definitions
{
    public abstract class eAnpassungVorauszahlung : eNachricht
    {
        public class AntragSteuerart
        {
            public ElsterSteuerart Steuerart { get; set; }

            public string Zeitraum { get; set; }

            public int Veranlagungsjahr { get; set; }

            public AntragSteuerart(ElsterSteuerart steuerart, string quartal, int veranlagungsjahr)
            {
                Steuerart = steuerart;
                // The constructor's quartal argument is stored as Zeitraum.
                Zeitraum = quartal;
                Veranlagungsjahr = veranlagungsjahr;
            }
        }

        public abstract string Begruendung { get; set; }

        public abstract List<AntragSteuerart> Antraege { get; set; }

        public abstract eNachricht Clone();
    }
}
