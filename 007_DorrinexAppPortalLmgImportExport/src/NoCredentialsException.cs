namespace Dorrinex.Business.Portal.LmgImportExport
{
    using System;

    /// <summary>
    /// The gateway holds no credentials (no client configuration), so there is nothing to back up.
    /// </summary>
    public class NoCredentialsException : Exception
    {
        public NoCredentialsException()
            : base("Es sind keine Zugangsdaten vorhanden.")
        {
        }
    }
}
