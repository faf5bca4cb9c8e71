/*
 * Abstract base for Einspruch records that builds on eCommunicationBase and also fulfils
 * IElsterNotizen. Subclasses provide the parties, the Begruendung list, the dates, the year, the
 * type settings and Clone. The note members are declared again as abstract, while opening and
 * deleting a linked entry do nothing by default unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using RConnect.Definitions.Enums;

namespace RConnect.Definitions
{
    public abstract class eEinspruchBase : eCommunicationBase, IElsterNotizen
    {
        public abstract eEinspruchsBeteiligte Empfangsbevollmaechtigter { get; set; }
        public abstract eEinspruchsBeteiligte Einspruchsfuehrer { get; set; }

        public abstract List<IBegruendung> Begruendungen { get; set; }

        /// <summary>
        /// Factory that builds an IBegruendung from schlagwort, text and the adV flag.
        /// </summary>
        public abstract IBegruendung GetNewBegruendung(string schlagwort, string text, bool adV);

        public abstract int FristenkontrollbuchNr { get; set; }

        public abstract eEinspruchType Verwaltungsakt { get; set; }

        /// <summary>
        /// Nicht nötig für Gewerbesteuer, Körperschaftsteuer, Umstzeuer, Lohnsteuer, Grundsteuer
        /// </summary>
        public abstract int? Zeitraum { get; set; }

        public abstract int Veranlagungsjahr { get; set; }

        public abstract DateTime? Bescheiddatum { get; set; }
        /// <summary>
        /// Unlike its neighbours, BescheidTyp is not abstract: by default it always reads 0 and
        /// discards any write, so only subclasses that override it keep a value.
        /// </summary>
        public virtual int BescheidTyp { get => 0; set { } }

        /// <summary>Nur bei Ertragsbesteuerung notwendig
        /// </summary>
        public abstract string Projektname { get; set; }

        public abstract DateTime? Fristende { get; set; }
        public abstract DateTime? Stichdatum { get; set; }
        public abstract eEinspruchsAktenzeichentyp Aktenzeichentyp { get; set; }
        public abstract eEinspruchAussetzungstyp AussetzungVollziehung { get; set; }
        /// <summary>
        /// Clone returns eEinspruchBase rather than eNachricht, because this hierarchy does not
        /// derive from eNachricht.
        /// </summary>
        public abstract eEinspruchBase Clone();
        public abstract string Notiz { get; set; }
        public abstract List<IVerknuepfung> VerbundeneEintraege { get; set; }

        public virtual void LoescheVerbundenenEintrag(IVerknuepfung verbundenerEintrag)
        {
        }

        public virtual void OeffneVerbundenEintrag(IVerknuepfung verbundenerEintrag)
        {
        }

        public abstract IVerknuepfung GetNewVerbundeneEintrag(string bezeichnung, string art, string betreff);
    }
}
