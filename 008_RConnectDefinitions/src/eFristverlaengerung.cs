/*
 * Abstract eNachricht kind with Begruendung, Veranlagungsjahr, a list of ElsterSteuerart and a
 * non-nullable FristDatum; subclasses implement the storage and Clone.
 */
using System;
using System.Collections.Generic;

namespace RConnect.Definitions
{
    public abstract class eFristverlaengerung : eNachricht
    {
        public abstract string Begruendung { get; set; }

        public abstract int Veranlagungsjahr { get; set; }

        public abstract List<ElsterSteuerart> Steuerarten { get; set; }

        public abstract DateTime FristDatum { get; set; }

        public abstract eNachricht Clone();
    }
}
