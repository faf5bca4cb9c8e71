namespace RConnect.Definitions
{
    /// <summary>
    /// A linked entry of a message or objection (IElsterNotizen).
    /// </summary>
    public interface IVerknuepfung
    {
    }

    /// <summary>
    /// An assignment of an office employee to a role of a message (eCommunicationBase).
    /// </summary>
    public interface IZustaendigkeit
    {
    }

    /// <summary>
    /// One ground of an objection (eEinspruchBase.GetNewBegruendung).
    /// </summary>
    public interface IBegruendung
    {
    }

    /// <summary>
    /// A party of a message: taxpayer or transmitter.
    /// </summary>
    public abstract class ElsterBeteiligte
    {
    }

    public enum ElsterSteuerart
    {
    }

    public enum BeteiligtenAdressTyp
    {
        Hausanschrift
    }
}

namespace RConnect.Definitions.Enums
{
    /// <summary>
    /// A party of an objection: authorized recipient or objector.
    /// </summary>
    public abstract class eEinspruchsBeteiligte
    {
    }

    public enum eEinspruchType
    {
    }

    public enum eEinspruchsAktenzeichentyp
    {
    }

    public enum eEinspruchAussetzungstyp
    {
    }
}

namespace RConnect.Definitions.ResourceConnection
{
    public enum ConnectionType
    {
        Dorrinex,
        Tsenit
    }
}
