/*
 * Shows the loaded config file, host, port and worker-service state from LmgBo as caption and
 * value labels, read once in the constructor. Only the worker-service query is guarded: a failure
 * there becomes text in the table instead of an exception.
 */
namespace Dorrinex.App.Portal.LmgImportExport
{
    using System;
    using System.Windows.Forms;

    using Dorrinex.Business.Portal.LmgImportExport;

    /// <summary>
    /// Information page: the loaded .config, the gateway's host and port, and the state of its
    /// worker services.
    /// </summary>
    public class UiStbInfo : UserControl
    {
        public UiStbInfo(LmgBo bo)
        {
            string workerServices;
            try
            {
                // Queried before the table is built, so a failure message can fill its row.
                workerServices = bo.AreWorkerServicesEnabled() ? "aktiviert" : "deaktiviert";
            }
            catch (Exception ex)
            {
                workerServices = "nicht abfragbar (" + ex.Message + ")";
            }

            // With two columns, the labels added in pairs fill the rows as caption, value.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            AddRow(table, "Geladene Datei:", bo.LoadedAppConfigFile);
            AddRow(table, "Host:", bo.Host ?? "<nicht verbunden>");
            // Port is nullable; when it has no value, it shows the same placeholder as Host.
            AddRow(table, "Port:", bo.Port?.ToString() ?? "<nicht verbunden>");
            AddRow(table, "Workerservices:", workerServices);
            this.Controls.Add(table);
        }

        private static void AddRow(TableLayoutPanel table, string caption, string value)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true });
            table.Controls.Add(new Label { Text = value, AutoSize = true });
        }
    }
}
