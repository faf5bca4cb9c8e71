/*
 * Hosts a toolbar, a content panel and a status bar around one LmgBo, and routes every toolbar
 * action through that object. The page buttons create a new page from _bo, put it in panelControl1
 * and dispose the old page, which is kept in _currentControl. The settings menu exports or imports
 * zip archives through file dialogs and switches the worker services on or off after a
 * confirmation. Loading another app.config or finishing an import replaces _bo through SetBo,
 * which refreshes the status captions and reopens the information page. InitializeComponent must
 * run before SetBo, because SetBo writes to bar items and to the panel.
 */
using Dorrinex.Business.Portal.LmgImportExport;
using DevExpress.XtraBars;
using System;
using System.Windows.Forms;

namespace Dorrinex.App.Portal.LmgImportExport
{
    using Dorrinex.App.Portal.LmgImportExport.Properties;

    using DevExpress.XtraEditors;

    public partial class UiMain : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// The business object that every page and action reads from. Only SetBo assigns it, and
        /// ClearBo sets it to null for a short time in between.
        /// </summary>
        private LmgBo _bo;

        /// <summary>
        /// The page currently docked in panelControl1, or null when no page is shown or the last
        /// page could not be created.
        /// </summary>
        private UserControl _currentControl;

        public delegate void MainSystemChangedEventHandler(object sender, MainSystemChangedEventArgs e);

        /// <summary>
        /// Raised only when the variables page raises its own event. BarButtonCheckItemClick passes
        /// that page's sender and arguments through unchanged.
        /// </summary>
        public event MainSystemChangedEventHandler OnMainSystemChanged;

        /// <summary>
        ///     Ui that can be used inside a <see cref="DevExpress.XtraEditors.XtraForm" />
        ///     or any other window or similar parent
        /// </summary>
        /// <param name="bo">
        ///     When <paramref name="bo" /> is <c>null</c>, a new <see cref="LmgBo" /> will be instantiated and assigned
        /// </param>
        public UiMain(LmgBo bo, bool isOneClick)
        {
            // Must come first, because SetBo writes bar captions and adds the information page to
            // panelControl1.
            this.InitializeComponent();
            this.SetBo(bo ?? new LmgBo());
            // A false value only changes the caption of the third page button. All other behaviour
            // stays the same.
            if (!isOneClick)
            {
                this.barButtonItemPortale.Caption = Resources.CaptionNoOneClickPortale;
            }

            // The designer hides both worker items, and this block shows exactly one of them. If
            // the state query throws, both stay hidden and only the error message appears.
            try {
                if (this._bo.AreWorkerServicesEnabled()) {
                    this.barButtonItemDisableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                } else {
                    this.barButtonItemEnableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                }
            } catch(Exception ex) {
                ex.ShowMessageBox();
            }
        }

        /// <summary>
        /// Chains with isOneClick set to true, so the page button keeps the caption from the
        /// designer.
        /// </summary>
        public UiMain(LmgBo bo = null)
            : this(bo, true)
        {
        }


        /// <summary>
        /// Drops the business object and blanks both status captions. The page currently shown is
        /// not disposed here and keeps its old LmgBo until the next page switch.
        /// </summary>
        private void ClearBo()
        {
            this._bo = null;

            this.barStaticItem1.Caption = string.Empty;
            this.barStaticItemLmgHostPort.Caption = string.Empty;

            this.Refresh();
        }

        /// <summary>
        /// Swaps in a new business object and refreshes the status bar, e.g. Host "srv01" with Port
        /// 8080 is shown as "SRV01:8080". If either value is null, the caption reads "&lt;nicht
        /// verbunden&gt;".
        /// </summary>
        private void SetBo(LmgBo lmgBo)
        {
            if (lmgBo == null)
            {
                throw new ArgumentNullException("lmgBo");
            }

            this.ClearBo();

            this._bo = lmgBo;

            // The caption is assigned after _bo is set, so it shows the path this object loaded.
            this.barStaticItem1.Caption = this._bo.LoadedAppConfigFile;
          
            // und gleich die Informationsseite laden
            this.BarButtonCheckItemClick(null, new ItemClickEventArgs(this.barButtonItemInfo, null, MouseButtons.None));

            if (this._bo.Host != null && this._bo.Port != null)
            {
                this.barStaticItemLmgHostPort.Caption = string.Format("{0}:{1}", this._bo.Host.ToUpperInvariant(), this._bo.Port);
            } else
            {
                this.barStaticItemLmgHostPort.Caption = "<nicht verbunden>";
            }
        }

        /// <summary>
        /// Switches the page in panelControl1. SetBo also calls this with a null sender and a
        /// constructed event for the information button, and only e.Item is read.
        /// </summary>
        private void BarButtonCheckItemClick(object sender, ItemClickEventArgs e)
        {
            // On the first call _currentControl is still null, so this check also prevents a
            // dispose on null.
            if (this.panelControl1.Controls.Contains(this._currentControl))
            {
                this.panelControl1.Controls.Remove(this._currentControl);
                this._currentControl.Dispose();
                this._currentControl = null;
            }

            UserControl localControl = null;

            try
            {
                // Each of these checks matches at most one button. A click from any other item
                // leaves localControl null.
                if (e.Item == this.barButtonItemInfo)
                {
                    localControl = new UiStbInfo(this._bo);
                }
                if (e.Item == this.barButtonItemVariables)
                {
                    var ui = new UiLmgMainSystem(this._bo);
                    // Forwards the page's event so that a host of this control can react to
                    // changes made on the variables page.
                    ui.OnMainSystemChanged += (o, args) => {
                        OnMainSystemChanged?.Invoke(o, args);
                    };
                    localControl = ui;
                }
                if (e.Item == this.barButtonItemPortale)
                {
                    localControl = new UiConfigurations(this._bo);
                }
                if (localControl == null)
                {
                    // Returning here skips the final block, so after an unrelated item the panel
                    // stays empty and _currentControl stays null.
                    return;
                }

                this.panelControl1.Controls.Add(localControl);
            }
            catch (Exception ex)
            {
                // If a page constructor or the Add call throws, the new page is not in the panel,
                // so the block below does nothing and the panel stays empty.
                ex.ShowMessageBox();
            }

            // alle fertig, dann zeige Formular
            if (localControl != null && this.panelControl1.Controls.Contains(localControl))
            {
                // A page is recorded and docked only after it was really added, so the next switch
                // removes and disposes exactly this instance.
                this._currentControl = localControl;
                localControl.Dock = DockStyle.Fill;
            }
        }

        private void BarButtonItemExportItemClick(object sender, ItemClickEventArgs e)
        {
            // The backup export leaves the worker services as they are.
            this.StartExport(false);
        }

        /// <summary>
        /// Shared by both export buttons. The archive is written only when the dialog returns OK,
        /// and the setting to disable worker services is passed unchanged to BackupAllLmgSettings.
        /// </summary>
        private void StartExport(bool disableWorkerServices)
        {
            try
            {
                using (var dlg = new SaveFileDialog())
                {
                    dlg.DefaultExt = ".zip";
                    dlg.FileName = Resources.DefaultCredentialsFileName;
                    dlg.Filter = Resources.OpenSaveDialogZipFilter;

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        _bo.BackupAllLmgSettings(dlg.FileName, create: true, disableWorkerServices: disableWorkerServices);
                    }
                }
            }
            catch (NoCredentialsException)
            {
                // The specific exception types are caught before Exception, so each gets its own
                // text instead of the generic message box.
                MessageBox.Show(
                    @"Es sind keine Zugangsdaten vorhanden. Die Datei wurde nicht geschrieben",
                    @"Abbruch",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch (ReplaceFilesIncompleteException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    @"Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                ex.ShowMessageBox();
            }
        }

        private void BarButtonItemImportItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var dlg = new OpenFileDialog())
                {
                    dlg.FileName = Resources.DefaultCredentialsFileName;
                    dlg.Filter = Resources.OpenSaveDialogZipFilter;
                    dlg.Multiselect = false;

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // The restore writes the settings, then a new LmgBo is built from the same
                        // config path so that the restored values are read again and the status
                        // bar and information page show them.
                        _bo.RestoreAllLmgSettings(dlg.FileName);
                        this.SetBo(new LmgBo(_bo?.LoadedAppConfigFile));
                    }
                }
            }
            catch (ReplaceFilesIncompleteException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    @"Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                ex.ShowMessageBox();
            }
        }

        private void BarButtonItemLoadAppConfigItemClick(object sender, ItemClickEventArgs e)
        {
            // The cursor and the previous config path are saved before the dialog opens, so the
            // finally block and the catch block can restore them.
            Cursor oldCursor = Cursor.Current;
            string previousAppConfigFile = _bo?.LoadedAppConfigFile;
            try
            {
                using (var dlg = new OpenFileDialog())
                {
                    dlg.Filter = @"AppConfig (*.config)|*.config|Alle Dateien (*.*)|*.*";
                    dlg.Multiselect = false;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        // If the new LmgBo constructor throws, this control is left without a
                        // business object until the catch block rebuilds one from the previous
                        // path.
                        this.ClearBo();
                        this.SetBo(new LmgBo(dlg.FileName));
                        // und gleich die Informationsseite laden
                        this.BarButtonCheckItemClick(
                            null,
                            new ItemClickEventArgs(this.barButtonItemInfo, null, MouseButtons.None));
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ShowMessageBox();
                // _bo can already be null here, because ClearBo ran before the new LmgBo was
                // built, so the previous file was taken before.
                SetBo(new LmgBo(previousAppConfigFile));
            }
            finally
            {
                this.Cursor = oldCursor;
            }
        }

        /// <summary>
        /// The confirmation defaults to No. The service is enabled only when it is off, but the
        /// buttons swap in either case after a Yes, so the UI matches the state again.
        /// </summary>
        private void barButtonItemEnableWorker_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (MessageBox.Show(
                @"Wenn Sie diesen Vorgang fortsetzen wird die Nachrichtenverarbeitung mit dem DORRINEX OneClick und DORRINEX Datenservice an diesem System AKTIVIERT. Führen Sie diesen Vorgang nur auf Anweisung des DORRINEX- bzw. AKTE-Supports aus. Es darf pro Kundennummer nur ein System mit dem DORRINEX OneClick bzw. DORRINEX Datenservice kommunizieren. Möchten Sie die Verarbeitungsprozesse an diesem System dauerhaft aktivieren?",
                @"Workerservices aktivieren",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                try {
                    if (!this._bo.AreWorkerServicesEnabled()) {
                        this._bo.EnableWorkerServices();
                    }
                    this.barButtonItemEnableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    this.barButtonItemDisableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                } catch (Exception ex) {
                    // When the query or the enable call throws, both buttons keep their current
                    // visibility.
                    ex.ShowMessageBox();
                }
            }
        }

        /// <summary>
        /// Mirrors the enable handler. It disables the services only when they are on, then shows
        /// the enable button instead.
        /// </summary>
        private void barButtonItemDisableWorker_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (MessageBox.Show(
                @"Wenn Sie diesen Vorgang fortsetzen wird die Nachrichtenverarbeitung mit dem DORRINEX OneClick und DORRINEX Datenservice DEAKTIVIERT. Dies hat zur Folge, dass z.B. keine ELSTER-Meldungen mehr über dieses System versendet werden. Bitte beachten Sie, dass aufgrund einer verspäteten Abgabe die Finanzverwaltung Verspätungs-bzw.Säumniszuschläge festsetzen kann. Führen Sie diesen Vorgang nur auf Anweisung des DORRINEX- bzw. AKTE-Supports oder im Fall einer Datenmigration aus. Möchten Sie die Verarbeitungsprozesse an diesem System dauerhaft deaktivieren?",
                @"Workerservices deaktivieren",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                try {
                    if (this._bo.AreWorkerServicesEnabled()) {
                        this._bo.DisableWorkerServices();
                    }
                    this.barButtonItemDisableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    this.barButtonItemEnableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                } catch (Exception ex) {
                    ex.ShowMessageBox();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first, with No as the default. On Yes it runs the same export as
        /// the backup button, but asks BackupAllLmgSettings to disable the worker services as part
        /// of the export.
        /// </summary>
        private void barButtonItemExportServer_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (MessageBox.Show(
                @"Warnung: Nutzen Sie diese Funktion nur im Fall einer Zugangsdaten-Migration z.B. aufgrund eines Systemwechsels bzw. Datenumzugs. Die Anbindung an das DORRINEX OneClick wird auf diesem System DEAKTIVIERT und somit werden beispielsweise KEINE(ELSTER-)Meldungen mehr versendet. Die Anbindung an das DORRINEX OneClick muss auf einem anderen System reaktiviert werden. Wollen Sie den Vorgang fortsetzen?",
                @"Export",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                this.StartExport(true);
            }
        }
    }
}
