using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WineBootloader.Ui;

partial class SelectAppForm
{
    private IContainer components;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectAppForm));
        this.buttonRun = new Button();
        this.listViewApps = new ListView();
        this.columnHeaderDescription = new ColumnHeader();
        this.listViewAppsContextMenuStrip = new ContextMenuStrip(this.components);
        this.runToolStripContextMenuItem = new ToolStripMenuItem();
        this.addToolStripContextMenuItem = new ToolStripMenuItem();
        this.editToolStripContextMenuItem = new ToolStripMenuItem();
        this.uninstallToolStripContextMenuItem = new ToolStripMenuItem();
        this.removeToolStripContextMenuItem = new ToolStripMenuItem();
        this.othersSeparatorToolStripContextMenuItem = new ToolStripSeparator();
        this.othersToolStripContextMenuItem = new ToolStripMenuItem();
        this.imageListAppsLarge = new ImageList(this.components);
        this.imageListAppsSmall = new ImageList(this.components);
        this.panel1 = new Panel();
        this.buttonClose = new Button();
        this.menuStrip = new MenuStrip();
        this.appToolStripMenuItem = new ToolStripMenuItem();
        this.runToolStripMenuItem = new ToolStripMenuItem();
        this.addToolStripMenuItem = new ToolStripMenuItem();
        this.editToolStripMenuItem = new ToolStripMenuItem();
        this.uninstallToolStripMenuItem = new ToolStripMenuItem();
        this.removeToolStripMenuItem = new ToolStripMenuItem();
        this.helpToolStripMenuItem = new ToolStripMenuItem();
        this.saveSupportInfoToolStripMenuItem = new ToolStripMenuItem();
        this.contactSupportToolStripMenuItem = new ToolStripMenuItem();
        this.toolStripSeparator3 = new ToolStripSeparator();
        this.checkForUpdatesToolStripMenuItem = new ToolStripMenuItem();
        this.downloadOfflinePackageToolStripMenuItem = new ToolStripMenuItem();
        this.toolStripSeparator4 = new ToolStripSeparator();
        this.aboutToolStripMenuItem = new ToolStripMenuItem();
        this.updateToolStripMenuItem = new ToolStripMenuItem();
        this.listViewAppsContextMenuStrip.SuspendLayout();
        this.panel1.SuspendLayout();
        this.menuStrip.SuspendLayout();
        this.SuspendLayout();
        //
        // buttonRun
        //
        this.buttonRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.buttonRun.DialogResult = DialogResult.OK;
        this.buttonRun.Location = new Point(243, 214);
        this.buttonRun.Name = "buttonRun";
        this.buttonRun.Size = new Size(75, 23);
        this.buttonRun.TabIndex = 1;
        this.buttonRun.Text = "&Run";
        this.buttonRun.UseVisualStyleBackColor = true;
        //
        // listViewApps
        //
        this.listViewApps.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.listViewApps.Columns.AddRange(new ColumnHeader[] { this.columnHeaderDescription });
        this.listViewApps.ContextMenuStrip = this.listViewAppsContextMenuStrip;
        this.listViewApps.FullRowSelect = true;
        this.listViewApps.HeaderStyle = ColumnHeaderStyle.None;
        this.listViewApps.HideSelection = false;
        this.listViewApps.LargeImageList = this.imageListAppsLarge;
        this.listViewApps.Location = new Point(0, 0);
        this.listViewApps.MultiSelect = false;
        this.listViewApps.Name = "listViewApps";
        this.listViewApps.Size = new Size(399, 182);
        this.listViewApps.SmallImageList = this.imageListAppsSmall;
        this.listViewApps.TabIndex = 0;
        this.listViewApps.UseCompatibleStateImageBehavior = false;
        this.listViewApps.View = View.Details;
        this.listViewApps.ItemActivate += new System.EventHandler(this.ListViewApps_ItemActivate);
        this.listViewApps.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.UiChanged);
        this.listViewApps.MouseDown += new MouseEventHandler(this.ListViewApps_MouseClick);
        this.listViewApps.Resize += new System.EventHandler(this.ListViewApps_Resize);
        this.listViewApps.ParentChanged += new System.EventHandler(this.ListViewApps_Resize);
        //
        // columnHeaderDescription
        //
        this.columnHeaderDescription.Text = "Description";
        this.columnHeaderDescription.Width = 370;
        //
        // listViewAppsContextMenuStrip
        //
        this.listViewAppsContextMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.runToolStripContextMenuItem,
            this.addToolStripContextMenuItem,
            this.editToolStripContextMenuItem,
            this.uninstallToolStripContextMenuItem,
            this.removeToolStripContextMenuItem,
            this.othersSeparatorToolStripContextMenuItem,
            this.othersToolStripContextMenuItem});
        this.listViewAppsContextMenuStrip.Name = "listViewAppsContextMenuStrip";
        this.listViewAppsContextMenuStrip.Size = new Size(148, 142);
        this.listViewAppsContextMenuStrip.Opening += new CancelEventHandler(this.ContextMenuOpening);
        //
        // runToolStripContextMenuItem
        //
        this.runToolStripContextMenuItem.Name = "runToolStripContextMenuItem";
        this.runToolStripContextMenuItem.ShortcutKeyDisplayString = "Ctrl+R";
        this.runToolStripContextMenuItem.Size = new Size(147, 22);
        this.runToolStripContextMenuItem.Text = "&Run";
        this.runToolStripContextMenuItem.Click += new System.EventHandler(this.RunToolStripMenuItem_Click);
        //
        // addToolStripContextMenuItem
        //
        this.addToolStripContextMenuItem.Name = "addToolStripContextMenuItem";
        this.addToolStripContextMenuItem.ShortcutKeyDisplayString = "Ctrl+A";
        this.addToolStripContextMenuItem.Size = new Size(147, 22);
        this.addToolStripContextMenuItem.Text = "&Add...";
        this.addToolStripContextMenuItem.Click += new System.EventHandler(this.AddToolStripMenuItem_Click);
        //
        // editToolStripContextMenuItem
        //
        this.editToolStripContextMenuItem.Name = "editToolStripContextMenuItem";
        this.editToolStripContextMenuItem.ShortcutKeyDisplayString = "F2";
        this.editToolStripContextMenuItem.Size = new Size(147, 22);
        this.editToolStripContextMenuItem.Text = "&Edit...";
        this.editToolStripContextMenuItem.Click += new System.EventHandler(this.EditToolStripMenuItem_Click);
        //
        // uninstallToolStripContextMenuItem
        //
        this.uninstallToolStripContextMenuItem.Name = "uninstallToolStripContextMenuItem";
        this.uninstallToolStripContextMenuItem.Size = new Size(147, 22);
        this.uninstallToolStripContextMenuItem.Text = "&Uninstall";
        this.uninstallToolStripContextMenuItem.Click += new System.EventHandler(this.UninstallToolStripMenuItem_Click);
        //
        // removeToolStripContextMenuItem
        //
        this.removeToolStripContextMenuItem.Name = "removeToolStripContextMenuItem";
        this.removeToolStripContextMenuItem.Size = new Size(147, 22);
        this.removeToolStripContextMenuItem.Text = "Remo&ve";
        this.removeToolStripContextMenuItem.Click += new System.EventHandler(this.RemoveToolStripMenuItem_Click);
        //
        // othersSeparatorToolStripContextMenuItem
        //
        this.othersSeparatorToolStripContextMenuItem.Name = "othersSeparatorToolStripContextMenuItem";
        this.othersSeparatorToolStripContextMenuItem.Size = new Size(144, 6);
        this.othersSeparatorToolStripContextMenuItem.Visible = false;
        //
        // othersToolStripContextMenuItem
        //
        this.othersToolStripContextMenuItem.Name = "othersToolStripContextMenuItem";
        this.othersToolStripContextMenuItem.Size = new Size(147, 22);
        this.othersToolStripContextMenuItem.Text = "&Other links";
        this.othersToolStripContextMenuItem.Visible = false;
        //
        // imageListAppsLarge
        //
        this.imageListAppsLarge.ColorDepth = ColorDepth.Depth24Bit;
        this.imageListAppsLarge.ImageSize = new Size(32, 32);
        this.imageListAppsLarge.TransparentColor = Color.Transparent;
        //
        // imageListAppsSmall
        //
        this.imageListAppsSmall.ColorDepth = ColorDepth.Depth24Bit;
        this.imageListAppsSmall.ImageSize = new Size(24, 24);
        this.imageListAppsSmall.TransparentColor = Color.Transparent;
        //
        // panel1
        //
        this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panel1.Controls.Add(this.listViewApps);
        this.panel1.Location = new Point(3, 27);
        this.panel1.Name = "panel1";
        this.panel1.Size = new Size(399, 182);
        this.panel1.TabIndex = 6;
        //
        // buttonClose
        //
        this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.buttonClose.DialogResult = DialogResult.Cancel;
        this.buttonClose.Location = new Point(324, 214);
        this.buttonClose.Name = "buttonClose";
        this.buttonClose.Size = new Size(75, 23);
        this.buttonClose.TabIndex = 2;
        this.buttonClose.Text = "&Close";
        this.buttonClose.UseVisualStyleBackColor = true;
        //
        // menuStrip
        //
        this.menuStrip.Items.AddRange(new ToolStripItem[] {
            this.appToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.updateToolStripMenuItem});
        this.menuStrip.Location = new Point(0, 0);
        this.menuStrip.Name = "menuStrip";
        this.menuStrip.Size = new Size(405, 24);
        this.menuStrip.TabIndex = 0;
        this.menuStrip.Text = "menuStrip1";
        //
        // appToolStripMenuItem
        //
        this.appToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.runToolStripMenuItem,
            this.addToolStripMenuItem,
            this.editToolStripMenuItem,
            this.uninstallToolStripMenuItem,
            this.removeToolStripMenuItem});
        this.appToolStripMenuItem.Name = "appToolStripMenuItem";
        this.appToolStripMenuItem.Size = new Size(41, 20);
        this.appToolStripMenuItem.Text = "&App";
        //
        // runToolStripMenuItem
        //
        this.runToolStripMenuItem.Name = "runToolStripMenuItem";
        this.runToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.R;
        this.runToolStripMenuItem.Size = new Size(180, 22);
        this.runToolStripMenuItem.Text = "&Run";
        this.runToolStripMenuItem.Click += new System.EventHandler(this.RunToolStripMenuItem_Click);
        //
        // addToolStripMenuItem
        //
        this.addToolStripMenuItem.Name = "addToolStripMenuItem";
        this.addToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.A;
        this.addToolStripMenuItem.Size = new Size(180, 22);
        this.addToolStripMenuItem.Text = "&Add...";
        this.addToolStripMenuItem.Click += new System.EventHandler(this.AddToolStripMenuItem_Click);
        //
        // editToolStripMenuItem
        //
        this.editToolStripMenuItem.Name = "editToolStripMenuItem";
        this.editToolStripMenuItem.ShortcutKeyDisplayString = "";
        this.editToolStripMenuItem.ShortcutKeys = Keys.F2;
        this.editToolStripMenuItem.Size = new Size(180, 22);
        this.editToolStripMenuItem.Text = "&Edit...";
        this.editToolStripMenuItem.Click += new System.EventHandler(this.EditToolStripMenuItem_Click);
        //
        // uninstallToolStripMenuItem
        //
        this.uninstallToolStripMenuItem.Name = "uninstallToolStripMenuItem";
        this.uninstallToolStripMenuItem.Size = new Size(180, 22);
        this.uninstallToolStripMenuItem.Text = "&Uninstall";
        this.uninstallToolStripMenuItem.Click += new System.EventHandler(this.UninstallToolStripMenuItem_Click);
        //
        // removeToolStripMenuItem
        //
        this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
        this.removeToolStripMenuItem.Size = new Size(180, 22);
        this.removeToolStripMenuItem.Text = "Remo&ve";
        this.removeToolStripMenuItem.Click += new System.EventHandler(this.RemoveToolStripMenuItem_Click);
        //
        // helpToolStripMenuItem
        //
        this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.saveSupportInfoToolStripMenuItem,
            this.contactSupportToolStripMenuItem,
            this.toolStripSeparator3,
            this.checkForUpdatesToolStripMenuItem,
            this.downloadOfflinePackageToolStripMenuItem,
            this.toolStripSeparator4,
            this.aboutToolStripMenuItem});
        this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
        this.helpToolStripMenuItem.Size = new Size(44, 20);
        this.helpToolStripMenuItem.Text = "&Help";
        //
        // saveSupportInfoToolStripMenuItem
        //
        this.saveSupportInfoToolStripMenuItem.Name = "saveSupportInfoToolStripMenuItem";
        this.saveSupportInfoToolStripMenuItem.Size = new Size(214, 22);
        this.saveSupportInfoToolStripMenuItem.Text = "Save Support &Info...";
        this.saveSupportInfoToolStripMenuItem.Click += new System.EventHandler(this.SaveSupportInfoToolStripMenuItem_Click);
        //
        // contactSupportToolStripMenuItem
        //
        this.contactSupportToolStripMenuItem.Name = "contactSupportToolStripMenuItem";
        this.contactSupportToolStripMenuItem.Size = new Size(214, 22);
        this.contactSupportToolStripMenuItem.Text = "&Contact Support";
        this.contactSupportToolStripMenuItem.Click += new System.EventHandler(this.ContactSupportToolStripMenuItem_Click);
        //
        // toolStripSeparator3
        //
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new Size(211, 6);
        //
        // checkForUpdatesToolStripMenuItem
        //
        this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
        this.checkForUpdatesToolStripMenuItem.Size = new Size(214, 22);
        this.checkForUpdatesToolStripMenuItem.Text = "Check for &Updates...";
        this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.CheckForUpdatesToolStripMenuItem_Click);
        //
        // downloadOfflinePackageToolStripMenuItem
        //
        this.downloadOfflinePackageToolStripMenuItem.Name = "downloadOfflinePackageToolStripMenuItem";
        this.downloadOfflinePackageToolStripMenuItem.Size = new Size(214, 22);
        this.downloadOfflinePackageToolStripMenuItem.Text = "Download &Offline Package";
        this.downloadOfflinePackageToolStripMenuItem.Click += new System.EventHandler(this.DownloadOfflinePackageToolStripMenuItem_Click);
        //
        // toolStripSeparator4
        //
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new Size(211, 6);
        //
        // aboutToolStripMenuItem
        //
        this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
        this.aboutToolStripMenuItem.Size = new Size(214, 22);
        this.aboutToolStripMenuItem.Text = "&About";
        this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItem_Click);
        //
        // updateToolStripMenuItem
        //
        this.updateToolStripMenuItem.ForeColor = Color.FromArgb(0, 102, 204);
        this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
        this.updateToolStripMenuItem.Size = new Size(57, 20);
        this.updateToolStripMenuItem.Text = "&Update";
        this.updateToolStripMenuItem.Visible = false;
        this.updateToolStripMenuItem.Click += new System.EventHandler(this.UpdateToolStripMenuItem_Click);
        //
        // SelectAppForm
        //
        this.AcceptButton = this.buttonRun;
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.ClientSize = new Size(405, 244);
        this.Controls.Add(this.menuStrip);
        this.Controls.Add(this.panel1);
        this.Controls.Add(this.buttonClose);
        this.Controls.Add(this.buttonRun);
        this.DoubleBuffered = true;
        this.Icon = (Icon)resources.GetObject("$this.Icon");
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new Size(350, 200);
        this.Name = "SelectAppForm";
        this.ShowIcon = false;
        this.SizeGripStyle = SizeGripStyle.Hide;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Select Application";
        this.FormClosing += new FormClosingEventHandler(this.SelectAppForm_FormClosing);
        this.FormClosed += new FormClosedEventHandler(this.SelectAppForm_FormClosed);
        this.listViewAppsContextMenuStrip.ResumeLayout(false);
        this.panel1.ResumeLayout(false);
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private Button buttonRun;
    private ListView listViewApps;
    private ColumnHeader columnHeaderDescription;
    private ImageList imageListAppsSmall;
    private Button buttonClose;
    private Panel panel1;
    private MenuStrip menuStrip;
    private ToolStripMenuItem appToolStripMenuItem;
    private ToolStripMenuItem addToolStripMenuItem;
    private ToolStripMenuItem editToolStripMenuItem;
    private ToolStripMenuItem uninstallToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem saveSupportInfoToolStripMenuItem;
    private ToolStripMenuItem contactSupportToolStripMenuItem;
    private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
    private ToolStripMenuItem downloadOfflinePackageToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem aboutToolStripMenuItem;
    private ToolStripMenuItem removeToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripMenuItem updateToolStripMenuItem;
    private ContextMenuStrip listViewAppsContextMenuStrip;
    private ToolStripMenuItem addToolStripContextMenuItem;
    private ToolStripMenuItem editToolStripContextMenuItem;
    private ToolStripMenuItem uninstallToolStripContextMenuItem;
    private ToolStripMenuItem removeToolStripContextMenuItem;
    private ImageList imageListAppsLarge;
    private ToolStripSeparator othersSeparatorToolStripContextMenuItem;
    private ToolStripMenuItem othersToolStripContextMenuItem;
    private ToolStripMenuItem runToolStripMenuItem;
    private ToolStripMenuItem runToolStripContextMenuItem;
}
