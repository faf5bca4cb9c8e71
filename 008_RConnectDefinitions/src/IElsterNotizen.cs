/*
 * Contract for an object that holds a note text and a list of IVerknuepfung links, which callers
 * create, open and delete.
 */
using System.Collections.Generic;
using RConnect.Definitions.Enums;

namespace RConnect.Definitions
{
    public interface IElsterNotizen
    {
        string Notiz { get; set; }
        List<IVerknuepfung> VerbundeneEintraege { get; set; }

        IVerknuepfung GetNewVerbundeneEintrag(string bezeichnung, string art, string betreff);
        void OeffneVerbundenEintrag(IVerknuepfung verbundenerEintrag);
        void LoescheVerbundenenEintrag(IVerknuepfung verbundenerEintrag);
    }
}
