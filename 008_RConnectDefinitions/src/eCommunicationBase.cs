/*
 * Abstract base over eMessageBase that declares KanzleiNr, KanzleiStandortNr, three
 * IZustaendigkeit roles, Steuernummer and Finanzamt, all abstract, so subclasses decide where they
 * are stored.
 */
namespace RConnect.Definitions
{
    public abstract class eCommunicationBase : eMessageBase
    {
        #region Kanzlei

        public abstract int KanzleiNr { get; set; }
        public abstract int KanzleiStandortNr { get; set; }

        #endregion

        #region Zuständige

        public abstract IZustaendigkeit Mitarbeiter { get; set; }

        public abstract IZustaendigkeit Hauptansprechpartner { get; set; }

        public abstract IZustaendigkeit Partner { get; set; }

        /// <summary>
        /// Factory that builds an IZustaendigkeit from an office number and a staff number, used to
        /// fill the three role properties.
        /// </summary>
        public abstract IZustaendigkeit GetNewZustaendiger(int kanzleiNr, int mitarbeiterNr);

        #endregion

        #region Mandant

        public abstract string Steuernummer { get; set; }
        public abstract string Finanzamt { get; set; }

        #endregion
    }
}
