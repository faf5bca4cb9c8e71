namespace RConnect.Definitions
{
    /// <summary>
    /// Root of all ELSTER messages; storage and cloning are left to the derived types.
    /// </summary>
    public abstract class eMessageBase
    {
    }
}
