namespace Dorrinex.App.Portal.LmgImportExport
{
    partial class UiMain
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar barTools;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private System.Windows.Forms.BindingSource bindingSource1;
        private DevExpress.XtraBars.BarButtonItem barButtonItemInfo;
        private DevExpress.XtraBars.BarButtonItem barButtonItemPortale;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarButtonItem barButtonItemExport;
        private DevExpress.XtraBars.BarButtonItem barButtonItemImport;
        private DevExpress.XtraBars.Bar barStatus;
        private DevExpress.XtraBars.BarStaticItem barStaticItem1;
        private DevExpress.XtraBars.BarButtonItem barButtonItemLoadAppConfig;
        private DevExpress.XtraBars.BarButtonItem barButtonItemVariables;
        private DevExpress.XtraBars.BarStaticItem barStaticItem3;
        private DevExpress.XtraBars.BarStaticItem barStaticItemLmgHostPort;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraBars.BarButtonItem barButtonItemEnableWorker;
        private DevExpress.XtraBars.BarButtonItem barButtonItemDisableWorker;
        private DevExpress.XtraBars.BarButtonItem barButtonItemExportServer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UiMain));
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.barTools = new DevExpress.XtraBars.Bar();
            this.barButtonItemInfo = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemVariables = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemPortale = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItemExport = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemExportServer = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemImport = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemEnableWorker = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemDisableWorker = new DevExpress.XtraBars.BarButtonItem();
            this.barStatus = new DevExpress.XtraBars.Bar();
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.barButtonItemLoadAppConfig = new DevExpress.XtraBars.BarButtonItem();
            this.barStaticItem3 = new DevExpress.XtraBars.BarStaticItem();
            this.barStaticItemLmgHostPort = new DevExpress.XtraBars.BarStaticItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager1
            // 
            this.barManager1.AllowCustomization = false;
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.barTools,
            this.barStatus});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Images = this.imageCollection1;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barButtonItemInfo,
            this.barButtonItemPortale,
            this.barSubItem1,
            this.barButtonItemExport,
            this.barButtonItemImport,
            this.barStaticItem1,
            this.barButtonItemLoadAppConfig,
            this.barButtonItemVariables,
            this.barStaticItemLmgHostPort,
            this.barStaticItem3,
            this.barButtonItemEnableWorker,
            this.barButtonItemDisableWorker,
            this.barButtonItemExportServer});
            this.barManager1.MaxItemId = 20;
            // 
            // barTools
            // 
            this.barTools.BarName = "Tools";
            this.barTools.DockCol = 0;
            this.barTools.DockRow = 0;
            this.barTools.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.barTools.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemInfo),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemVariables),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemPortale),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem1)});
            this.barTools.OptionsBar.AllowQuickCustomization = false;
            this.barTools.OptionsBar.DisableClose = true;
            this.barTools.OptionsBar.DisableCustomization = true;
            this.barTools.OptionsBar.DrawDragBorder = false;
            this.barTools.OptionsBar.UseWholeRow = true;
            this.barTools.Text = "Tools";
            // 
            // barButtonItemInfo
            // 
            this.barButtonItemInfo.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barButtonItemInfo.Caption = "&Information";
            this.barButtonItemInfo.Down = true;
            this.barButtonItemInfo.GroupIndex = 1;
            this.barButtonItemInfo.Id = 6;
            this.barButtonItemInfo.ImageOptions.ImageIndex = 0;
            this.barButtonItemInfo.Name = "barButtonItemInfo";
            this.barButtonItemInfo.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemInfo.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarButtonCheckItemClick);
            // 
            // barButtonItemVariables
            // 
            this.barButtonItemVariables.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barButtonItemVariables.Caption = "&Variablen";
            this.barButtonItemVariables.GroupIndex = 1;
            this.barButtonItemVariables.Id = 14;
            this.barButtonItemVariables.ImageOptions.ImageIndex = 5;
            this.barButtonItemVariables.Name = "barButtonItemVariables";
            this.barButtonItemVariables.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemVariables.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarButtonCheckItemClick);
            // 
            // barButtonItemPortale
            // 
            this.barButtonItemPortale.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barButtonItemPortale.Caption = "&DORRINEX OneClick";
            this.barButtonItemPortale.GroupIndex = 1;
            this.barButtonItemPortale.Id = 7;
            this.barButtonItemPortale.ImageOptions.ImageIndex = 1;
            this.barButtonItemPortale.Name = "barButtonItemPortale";
            this.barButtonItemPortale.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemPortale.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarButtonCheckItemClick);
            // 
            // barSubItem1
            // 
            this.barSubItem1.Caption = "&Servereinstellungen";
            this.barSubItem1.Id = 9;
            this.barSubItem1.ImageOptions.ImageIndex = 2;
            this.barSubItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemExport),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemExportServer),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemImport),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemEnableWorker),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemDisableWorker)});
            this.barSubItem1.Name = "barSubItem1";
            this.barSubItem1.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barButtonItemExport
            // 
            this.barButtonItemExport.Caption = "&Export zwecks Datensicherung...";
            this.barButtonItemExport.Id = 10;
            this.barButtonItemExport.ImageOptions.ImageIndex = 4;
            this.barButtonItemExport.Name = "barButtonItemExport";
            this.barButtonItemExport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarButtonItemExportItemClick);
            // 
            // barButtonItemExportServer
            // 
            this.barButtonItemExportServer.Caption = "Export zwecks Serverumzug...";
            this.barButtonItemExportServer.Id = 19;
            this.barButtonItemExportServer.ImageOptions.ImageIndex = 6;
            this.barButtonItemExportServer.Name = "barButtonItemExportServer";
            this.barButtonItemExportServer.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemExportServer_ItemClick);
            // 
            // barButtonItemImport
            // 
            this.barButtonItemImport.Caption = "&Importieren...";
            this.barButtonItemImport.Id = 11;
            this.barButtonItemImport.ImageOptions.ImageIndex = 3;
            this.barButtonItemImport.Name = "barButtonItemImport";
            this.barButtonItemImport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarButtonItemImportItemClick);
            // 
            // barButtonItemEnableWorker
            // 
            this.barButtonItemEnableWorker.Caption = "Workerservices aktivieren";
            this.barButtonItemEnableWorker.Id = 17;
            this.barButtonItemEnableWorker.ImageOptions.ImageIndex = 9;
            this.barButtonItemEnableWorker.Name = "barButtonItemEnableWorker";
            this.barButtonItemEnableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.barButtonItemEnableWorker.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemEnableWorker_ItemClick);
            // 
            // barButtonItemDisableWorker
            // 
            this.barButtonItemDisableWorker.Caption = "Workerservices deaktivieren";
            this.barButtonItemDisableWorker.Id = 18;
            this.barButtonItemDisableWorker.ImageOptions.ImageIndex = 10;
            this.barButtonItemDisableWorker.Name = "barButtonItemDisableWorker";
            this.barButtonItemDisableWorker.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.barButtonItemDisableWorker.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemDisableWorker_ItemClick);
            // 
            // barStatus
            // 
            this.barStatus.BarName = "Statusbar";
            this.barStatus.DockCol = 0;
            this.barStatus.DockRow = 0;
            this.barStatus.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.barStatus.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemLoadAppConfig),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItem3),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItemLmgHostPort)});
            this.barStatus.OptionsBar.AllowQuickCustomization = false;
            this.barStatus.OptionsBar.DisableClose = true;
            this.barStatus.OptionsBar.DisableCustomization = true;
            this.barStatus.OptionsBar.DrawDragBorder = false;
            this.barStatus.OptionsBar.UseWholeRow = true;
            this.barStatus.Text = "Statusbar";
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Caption = "c:\\pfad\\zur\\geladenen\\app.config";
            this.barStaticItem1.Id = 12;
            this.barStaticItem1.Name = "barStaticItem1";
            // 
            // barButtonItemLoadAppConfig
            // 
            this.barButtonItemLoadAppConfig.Caption = "...";
            this.barButtonItemLoadAppConfig.Id = 13;
            this.barButtonItemLoadAppConfig.Name = "barButtonItemLoadAppConfig";
            this.barButtonItemLoadAppConfig.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarButtonItemLoadAppConfigItemClick);
            // 
            // barStaticItem3
            // 
            this.barStaticItem3.Id = 16;
            this.barStaticItem3.Name = "barStaticItem3";
            // 
            // barStaticItemLmgHostPort
            // 
            this.barStaticItemLmgHostPort.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barStaticItemLmgHostPort.Caption = "Verbunden mit Host:Port";
            this.barStaticItemLmgHostPort.Id = 15;
            this.barStaticItemLmgHostPort.Name = "barStaticItemLmgHostPort";
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager1;
            this.barDockControlTop.Size = new System.Drawing.Size(686, 39);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 300);
            this.barDockControlBottom.Manager = this.barManager1;
            this.barDockControlBottom.Size = new System.Drawing.Size(686, 29);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 39);
            this.barDockControlLeft.Manager = this.barManager1;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 261);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(686, 39);
            this.barDockControlRight.Manager = this.barManager1;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 261);
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageSize = new System.Drawing.Size(24, 24);
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            this.imageCollection1.Images.SetKeyName(0, "Info.png");
            this.imageCollection1.Images.SetKeyName(1, "Portal_Home.png");
            this.imageCollection1.Images.SetKeyName(2, "Administrator.png");
            this.imageCollection1.Images.SetKeyName(3, "Datei-oeffnen.png");
            this.imageCollection1.Images.SetKeyName(4, "Speichern.png");
            this.imageCollection1.Images.SetKeyName(5, "6_freie-felder.png");
            this.imageCollection1.Images.SetKeyName(6, "Speichern-und-neu.png");
            this.imageCollection1.Images.SetKeyName(7, "Abgerechnet.png");
            this.imageCollection1.Images.SetKeyName(8, "Frei.png");
            this.imageCollection1.Images.SetKeyName(9, "Portal-connected.png");
            this.imageCollection1.Images.SetKeyName(10, "Portal-not-connected.png");
            // 
            // panelControl1
            // 
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 39);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(686, 261);
            this.panelControl1.TabIndex = 4;
            // 
            // UiMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "UiMain";
            this.Size = new System.Drawing.Size(686, 329);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
