/*
 * Shows one editable row per client configuration and sends back only the rows that changed. Each
 * row keeps its configuration object in Tag. Apply compares the cell texts with that object and
 * writes differences through LmgBo.SetMainSystem. It then copies the new values into the object,
 * so a second Apply does not resend them, and raises the event.
 */
namespace Dorrinex.App.Portal.LmgImportExport
{
    using System;
    using System.Windows.Forms;

    using Dorrinex.Business.Portal.LmgImportExport;

    /// <summary>
    /// Variables page: the main system (client type) and its application data of each of the
    /// gateway's client configurations. "Übernehmen" writes the changed ones to the gateway and
    /// raises <see cref="OnMainSystemChanged" /> for each.
    /// </summary>
    public class UiLmgMainSystem : UserControl
    {
        private readonly LmgBo _bo;
        private readonly DataGridView _grid;

        public UiLmgMainSystem(LmgBo bo)
        {
            this._bo = bo;
            this._grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            this._grid.Columns.Add("QueueId", "Queue");
            this._grid.Columns.Add("ClientType", "Hauptsystem");
            this._grid.Columns.Add("ApplicationData", "Anwendungsdaten");
            // Queue is not editable because it identifies the configuration passed to
            // SetMainSystem.
            this._grid.Columns["QueueId"].ReadOnly = true;
            foreach (var configuration in bo.GetClientConfigurations())
            {
                // Rows.Add returns the index of the new row. Tag links the row to its
                // configuration for Apply.
                var row = this._grid.Rows[this._grid.Rows.Add(configuration.QueueId, configuration.ClientType, configuration.ApplicationData)];
                row.Tag = configuration;
            }

            var apply = new Button { Text = "Übernehmen", Dock = DockStyle.Bottom };
            apply.Click += (s, e) => this.Apply();

            this.Controls.Add(this._grid);
            this.Controls.Add(apply);
        }

        public event EventHandler<MainSystemChangedEventArgs> OnMainSystemChanged;

        private void Apply()
        {
            try
            {
                // Commits a cell that is still being edited, so its value takes part in the
                // comparison.
                this._grid.EndEdit();
                foreach (DataGridViewRow row in this._grid.Rows)
                {
                    var configuration = (Dorrinex.Service.MessageGateway.Contract.ClientConfiguration)row.Tag;
                    // Empty cells count as "", so a configuration holding null differs from its
                    // empty cell. It is sent once on the first Apply, after which it holds "".
                    var clientType = row.Cells["ClientType"].Value as string ?? string.Empty;
                    var applicationData = row.Cells["ApplicationData"].Value as string ?? string.Empty;
                    if (clientType == configuration.ClientType && applicationData == configuration.ApplicationData)
                    {
                        continue;
                    }

                    // The gateway is written first; the object update and the event follow only if
                    // this call did not throw. An exception ends the loop, leaving later rows
                    // unapplied, and shows a message box.
                    this._bo.SetMainSystem(configuration.QueueId, clientType, applicationData);
                    configuration.ClientType = clientType;
                    configuration.ApplicationData = applicationData;
                    this.OnMainSystemChanged?.Invoke(this, new MainSystemChangedEventArgs(configuration.QueueId, clientType, applicationData));
                }
            }
            catch (Exception ex)
            {
                ex.ShowMessageBox();
            }
        }
    }
}
