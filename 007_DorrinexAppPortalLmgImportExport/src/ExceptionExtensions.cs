namespace Dorrinex.App.Portal.LmgImportExport
{
    using System;
    using System.Windows.Forms;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Shows the exception's message in an error box.
        /// </summary>
        public static void ShowMessageBox(this Exception exception)
        {
            MessageBox.Show(exception.Message, @"Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
