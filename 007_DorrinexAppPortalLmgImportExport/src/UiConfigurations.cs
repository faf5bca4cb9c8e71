/*
 * Shows the client configurations from LmgBo in a read-only grid. The list is fetched once, in the
 * constructor. Six text columns bind to properties by name, so each row shows one configuration.
 */
namespace Dorrinex.App.Portal.LmgImportExport
{
    using System.Windows.Forms;

    using Dorrinex.Business.Portal.LmgImportExport;

    /// <summary>
    /// OneClick page: the client configurations that the gateway serves.
    /// </summary>
    public class UiConfigurations : UserControl
    {
        public UiConfigurations(LmgBo bo)
        {
            // AutoGenerateColumns false means only the columns added below appear, whatever other
            // properties the configurations have.
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
            };
            AddColumn(grid, "Id1", "Organisation");
            AddColumn(grid, "Id2", "Kanzlei");
            AddColumn(grid, "QueueId", "Queue");
            AddColumn(grid, "ClientType", "Hauptsystem");
            AddColumn(grid, "Url", "Url");
            AddColumn(grid, "ApplicationData", "Anwendungsdaten");
            grid.DataSource = bo.GetClientConfigurations();
            this.Controls.Add(grid);
        }

        private static void AddColumn(DataGridView grid, string property, string header)
        {
            // DataPropertyName has to match a property name of the bound objects for the column to
            // show values.
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header });
        }
    }
}
