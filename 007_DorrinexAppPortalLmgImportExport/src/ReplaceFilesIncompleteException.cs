namespace Dorrinex.Business.Portal.LmgImportExport
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A restore could not put back all files of the backup; the message names those that were not replaced.
    /// </summary>
    public class ReplaceFilesIncompleteException : Exception
    {
        public ReplaceFilesIncompleteException(IEnumerable<string> failedFiles)
            : base("Folgende Dateien konnten nicht ersetzt werden:" + Environment.NewLine + string.Join(Environment.NewLine, failedFiles))
        {
        }
    }
}
