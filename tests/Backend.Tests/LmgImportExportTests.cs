/*
 * Drives UiMain and LmgBo against a GatewayFixture, each test using a fresh temp copy of this
 * assembly's client .config. Before any LmgBo is built, most tests point ConfigValues' scheduler
 * data path at the fixture's data folder, so the business object finds the gateway's files there.
 * UI tests show a real Form, then click tool strip items and buttons. Modal dialogs opened by
 * those clicks are answered by a WinForms Timer, which keeps ticking inside the dialog's message
 * loop. The private helpers at the end search the control tree recursively for controls and for
 * tool strip items, drop-down children included.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Dorrinex.App.Portal.LmgImportExport;
using Dorrinex.Business.Portal.LmgImportExport;
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;
using Ionic.Zip;
using Xunit;

namespace Backend.Tests
{
    /// <summary>007: UiMain and LmgBo against the gateway stand-in, through a copy of this assembly's client .config.</summary>
    public class LmgImportExportTests
    {
        /// <summary>
        /// The first case has an endpoint and worker services enabled. The second has no endpoint
        /// and worker services disabled. Both the connection label and the enable/disable pair are
        /// checked in each case.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void UiMain_OpensTheInformationPage_WithHostPortAndTheButtonForTheWorkerServicesState(bool withGatewayEndpoint, bool workerServicesEnabled)
        {
            using (var gateway = new GatewayFixture())
            {
                // An empty client list is enough here, since only the worker-services flag matters
                // to the information page.
                gateway.WriteDataset(new ClientConfiguration[0], workerServicesEnabled);
                var config = CopyClientConfig(withGatewayEndpoint);
                // Only the data path is set; a null scheduler path keeps whatever that getter
                // otherwise yields.
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);

                using (var ui = new UiMain(new LmgBo(config)))
                {
                    // At start the information page must be open: exactly one PanelControl,
                    // holding exactly one child, a UiStbInfo.
                    var panel = Find<DevExpress.XtraEditors.PanelControl>(ui).Single();
                    Assert.IsType<UiStbInfo>(panel.Controls.Cast<Control>().Single());
                    var items = Items(ui);
                    Assert.Contains(items, i => i.Text == config);
                    // The label is "LOCALHOST:" plus the port of the LocalWin address in the
                    // unmodified config; an address with port 9000 would give "LOCALHOST:9000".
                    // Without that endpoint the label reads "<nicht verbunden>".
                    var hostPort = withGatewayEndpoint ? "LOCALHOST:" + new Uri(EndpointAddress("LocalWin")).Port : "<nicht verbunden>";
                    Assert.Contains(items, i => i.Text == hostPort);
                    // Available is checked rather than Visible because Visible stays false while
                    // the form is not shown. Exactly one of the two items must be offered,
                    // matching the dataset flag.
                    Assert.Equal(workerServicesEnabled, items.Single(i => i.Text == "Workerservices deaktivieren").Available);
                    Assert.Equal(!workerServicesEnabled, items.Single(i => i.Text == "Workerservices aktivieren").Available);
                }
            }
        }

        [Fact]
        public void UiMain_VariablesPage_WritesAChangedMainSystemToTheGatewayAndRaisesOnMainSystemChanged()
        {
            // The QueueId of this client is what the event and the gateway must carry after the
            // change.
            var client = GatewayFixture.Client("/data|Mandanten");
            using (var gateway = new GatewayFixture(client))
            using (var form = new Form())
            {
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);
                var bo = new LmgBo(CopyClientConfig(true));
                var ui = new UiMain(bo) { Dock = DockStyle.Fill };
                MainSystemChangedEventArgs raised = null;
                ui.OnMainSystemChanged += (s, e) => raised = e;
                form.Controls.Add(ui);
                // Showing the form makes the button visible and selectable, which
                // Button.PerformClick needs before it raises Click.
                form.Show();

                // Opening the variables page fills the grid. Row 0 is the fixture's only client,
                // and "Übernehmen" applies the edited cell.
                Items(ui).Single(i => i.Text == "&Variablen").PerformClick();
                var grid = Find<DataGridView>(ui).Single();
                grid.Rows[0].Cells["ClientType"].Value = "Akte";
                Find<Button>(ui).Single(b => b.Text == "Übernehmen").PerformClick();

                // The null-conditional makes a missing event fail on the equality check rather
                // than with a NullReferenceException.
                Assert.Equal(client.QueueId, raised?.QueueId);
                Assert.Equal("Akte", raised.ClientType);
                // Reading back through the business object shows that the change reached the
                // gateway, not just the grid.
                Assert.Equal("Akte", bo.GetClientConfigurations().Single().ClientType);
            }
        }

        [Fact]
        public void UiMain_DisableConfirmedWhenAlreadyDisabled_OffersEnable()
        {
            using (var gateway = new GatewayFixture())
            using (var form = new Form())
            using (var answer = new Timer { Interval = 200 })
            {
                // The dataset starts with worker services enabled, so the UI initially offers
                // "Workerservices deaktivieren".
                gateway.WriteDataset(new ClientConfiguration[0], true);
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);
                var bo = new LmgBo(CopyClientConfig(true));
                var ui = new UiMain(bo);
                form.Controls.Add(ui);
                form.Show();
                bo.DisableWorkerServices(); // as an export for a server move does
                // Every open form other than the test form is taken as the confirmation dialog.
                // Setting DialogResult to Yes closes a modal form, so PerformClick below returns.
                answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.DialogResult = DialogResult.Yes);
                answer.Start();

                var items = Items(ui);
                // The click runs while the gateway is already disabled. The UI must then show the
                // real state and offer enabling, not keep the stale one.
                items.Single(i => i.Text == "Workerservices deaktivieren").PerformClick();

                Assert.False(items.Single(i => i.Text == "Workerservices deaktivieren").Available);
                Assert.True(items.Single(i => i.Text == "Workerservices aktivieren").Available);
            }
        }

        [Fact]
        public void UiMain_LoadingAConfigThatFails_ShowsThePreviousOneAgain()
        {
            using (var gateway = new GatewayFixture())
            using (var form = new Form())
            using (var answer = new Timer { Interval = 300 })
            {
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);
                var config = CopyClientConfig(true);
                var broken = Path.Combine(Path.GetTempPath(), "lmg-" + Guid.NewGuid().ToString("N") + ".config");
                // An unclosed root element makes this file malformed XML, so loading it fails.
                File.WriteAllText(broken, "<configuration>");
                var ui = new UiMain(new LmgBo(config));
                form.Controls.Add(ui);
                form.Show();
                answer.Tick += (s, e) =>
                {
                    // The file dialog gets the broken file's name, the error message its OK.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        // Only a ComboBox of exactly that type (the last one found) counts as the
                        // file-name box. Forms without one are treated as the error message and
                        // acknowledged with OK. This works only where the file dialog is itself a
                        // Form with such a box and an "Open" button.
                        var fileName = Find<ComboBox>(dialog).LastOrDefault(c => c.GetType() == typeof(ComboBox));
                        if (fileName == null)
                        {
                            dialog.DialogResult = DialogResult.OK;
                            continue;
                        }
                        fileName.Text = broken;
                        Find<Button>(dialog).Single(b => b.Text == "Open").PerformClick();
                    }
                };
                answer.Start();

                // The "..." item opens the file dialog; the timer feeds it the broken file.
                Items(ui).Single(i => i.Text == "...").PerformClick();

                // After the failed load, the previously loaded config path must be listed again.
                Assert.Contains(Items(ui), i => i.Text == config);
            }
        }

        [Fact]
        public void EnableAndDisableWorkerServices_SwitchTheGatewaysFlag()
        {
            using (var gateway = new GatewayFixture(GatewayFixture.Client()))
            {
                var bo = new LmgBo(CopyClientConfig(true));

                bo.DisableWorkerServices();
                Assert.False(bo.AreWorkerServicesEnabled());
                // The dataset file is read directly, so the flag must have been persisted, not
                // only cached in LmgBo.
                Assert.False((bool)XDocument.Load(DatasetFile(gateway)).Root.Element("WorkerServicesEnabled"));

                bo.EnableWorkerServices();
                Assert.True(bo.AreWorkerServicesEnabled());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Backup_ThenRestore_PutsTheDatasetAndTheConfigBack(bool disableWorkerServices)
        {
            var client = GatewayFixture.Client("/data|Mandanten");
            using (var gateway = new GatewayFixture(client))
            {
                var config = CopyClientConfig(true);
                var configText = File.ReadAllText(config);
                var zip = Path.Combine(gateway.DataFolder, "backup.zip");
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);
                var bo = new LmgBo(config);

                // With disableWorkerServices the backup leaves the gateway disabled afterwards;
                // otherwise the flag is left on.
                bo.BackupAllLmgSettings(zip, create: true, disableWorkerServices: disableWorkerServices);

                Assert.Equal(!disableWorkerServices, bo.AreWorkerServicesEnabled());
                using (var archive = ZipFile.Read(zip))
                {
                    // An ordinal sort puts "LocalGatewayDataset.xml" before "app.config", because
                    // uppercase 'L' (0x4C) sorts before lowercase 'a' (0x61).
                    Assert.Equal(new[] { "LocalGatewayDataset.xml", "app.config" }, archive.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal));
                }

                // Other settings in the meantime: another client, another .config.
                gateway.WriteDataset(new[] { GatewayFixture.Client() });
                // The restart makes the gateway reread the rewritten dataset, so the restore has
                // to undo a change that is live.
                gateway.Host.Service.Restart();
                // Inserting a comment after <client> changes the file text while keeping it valid,
                // so byte-for-byte equality after the restore proves the file was replaced.
                File.WriteAllText(config, configText.Replace("<client>", "<client><!-- changed -->"));

                bo.RestoreAllLmgSettings(zip);

                Assert.Equal(client.QueueId, bo.GetClientConfigurations().Single().QueueId);
                // The flag after the restore matches what the backup left, so a disabling backup
                // restores as disabled.
                Assert.Equal(!disableWorkerServices, bo.AreWorkerServicesEnabled());
                Assert.Equal(configText, File.ReadAllText(config));
            }
        }

        [Fact]
        public void Backup_WithoutCredentials_ThrowsAndWritesNothingNorDisables()
        {
            // The fixture is built without any client, which the business object is expected to
            // report as NoCredentialsException.
            using (var gateway = new GatewayFixture())
            {
                var zip = Path.Combine(gateway.DataFolder, "backup.zip");
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);
                var bo = new LmgBo(CopyClientConfig(true));

                Assert.Throws<NoCredentialsException>(() => bo.BackupAllLmgSettings(zip, create: true, disableWorkerServices: true));

                // The failure must occur before anything is written or switched: no zip file
                // exists and worker services stay enabled.
                Assert.False(File.Exists(zip));
                Assert.True(bo.AreWorkerServicesEnabled());
            }
        }

        [Fact]
        public void Restore_WhenAFileCannotBeReplaced_ReplacesTheOthersAndNamesIt()
        {
            var client = GatewayFixture.Client();
            using (var gateway = new GatewayFixture(client))
            {
                var config = CopyClientConfig(true);
                var zip = Path.Combine(gateway.DataFolder, "backup.zip");
                ConfigValues.SetSchedulerPaths(null, gateway.DataFolder);
                var bo = new LmgBo(config);
                bo.BackupAllLmgSettings(zip, create: true, disableWorkerServices: false);
                gateway.WriteDataset(new[] { GatewayFixture.Client() });
                gateway.Host.Service.Restart();
                // The .config's place is taken by a folder.
                File.Delete(config);
                // A directory at the config's path makes replacing that one file fail, while the
                // dataset can still be replaced.
                Directory.CreateDirectory(config);

                var ex = Assert.Throws<ReplaceFilesIncompleteException>(() => bo.RestoreAllLmgSettings(zip));

                // The exception names only the file that could not be replaced, and the dataset
                // restore still took effect.
                Assert.Contains(config, ex.Message);
                Assert.DoesNotContain("LocalGatewayDataset.xml", ex.Message);
                Assert.Equal(client.QueueId, bo.GetClientConfigurations().Single().QueueId);
            }
        }

        /// <summary>
        /// The app config of the test assembly, named after the assembly file plus ".config".
        /// </summary>
        private static string ClientConfigFile => typeof(LmgImportExportTests).Assembly.Location + ".config";

        private static string DatasetFile(GatewayFixture gateway) => Path.Combine(gateway.DataFolder, "LMQ", "LocalData", "LocalGatewayDataset.xml");

        /// <summary>
        /// Single throws unless exactly one endpoint carries that name.
        /// </summary>
        private static string EndpointAddress(string name) =>
            (string)XDocument.Load(ClientConfigFile).Descendants("endpoint").Single(e => (string)e.Attribute("name") == name).Attribute("address");

        /// <summary>A copy of this assembly's client .config, without the gateway endpoint "LocalWin" when asked.</summary>
        private static string CopyClientConfig(bool withGatewayEndpoint)
        {
            var config = XDocument.Load(ClientConfigFile);
            if (!withGatewayEndpoint)
            {
                config.Descendants("endpoint").Single(e => (string)e.Attribute("name") == "LocalWin").Remove();
            }

            // Every call writes to a new GUID-named temp file, so tests never share or overwrite
            // each other's config.
            var path = Path.Combine(Path.GetTempPath(), "lmg-" + Guid.NewGuid().ToString("N") + ".config");
            config.Save(path);
            return path;
        }

        /// <summary>
        /// Searches depth first: each child comes before its own descendants, and a match's
        /// children are still searched. LastOrDefault on the result therefore picks the last
        /// control in that order.
        /// </summary>
        private static T[] Find<T>(Control root) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(Find<T>(c))).ToArray();

        /// <summary>The items of all tool strips, those of drop-downs included.</summary>
        private static ToolStripItem[] Items(Control root) =>
            Find<ToolStrip>(root).SelectMany(s => WithDropDownItems(s.Items.Cast<ToolStripItem>())).ToArray();

        /// <summary>
        /// Each item comes before its drop-down children, recursively, so nested menu entries are
        /// found by text like top-level ones.
        /// </summary>
        private static ToolStripItem[] WithDropDownItems(System.Collections.Generic.IEnumerable<ToolStripItem> items) =>
            items.SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? WithDropDownItems(d.DropDownItems.Cast<ToolStripItem>()) : new ToolStripItem[0])).ToArray();
    }
}
