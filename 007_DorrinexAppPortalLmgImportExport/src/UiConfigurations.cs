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
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                DataSource = bo.GetClientConfigurations()
            };
            this.Controls.Add(grid);
        }
    }
}
