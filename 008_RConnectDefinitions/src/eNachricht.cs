/*
 * Abstract base over eCommunicationBase that adds the Steuerpflichtiger and Uebermittler parties
 * and implements IElsterNotizen; the note members stay abstract, and the operations that open or
 * delete a link are empty virtual defaults.
 */
using System.Collections.Generic;

namespace RConnect.Definitions
{
    public abstract class eNachricht : eCommunicationBase, IElsterNotizen
    {
        public abstract ElsterBeteiligte Steuerpflichtiger { get; set; }
        /// <summary>
        /// The address type defaults to Hausanschrift and ignores writes unless a subclass
        /// overrides it; UebermittlerAdressTyp below works the same way.
        /// </summary>
        public virtual BeteiligtenAdressTyp SteuerpflichtigerAdressTyp { get => BeteiligtenAdressTyp.Hausanschrift; set { } }

        public abstract ElsterBeteiligte Uebermittler { get; set; }
        public virtual BeteiligtenAdressTyp UebermittlerAdressTyp { get => BeteiligtenAdressTyp.Hausanschrift; set { } }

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
