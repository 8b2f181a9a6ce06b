/*
 * Shows the configured applications from an INI configuration and lets the user run, add, edit,
 * uninstall or remove them, with help and runtime update actions in the menus. All edits go to a
 * cloned working copy. On closing, that copy is compared with the original and written back either
 * automatically, when closing through Run, or after the user agrees. LoadUi rebuilds the list from
 * the working copy after each edit and resolves icons through shortcut lookups cached in two image
 * lists keyed by description. UpdateUiState then enables the commands that fit the current
 * selection, reached from selection changes through a throttled event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.IconLib;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WineBootloader.Utils;
using WineBootloader.Utils.Ini;

namespace WineBootloader.Ui;

public partial class SelectAppForm : Form
{
    /// <summary>
    /// List entry that carries the configured app id next to the displayed description, so handlers
    /// can look the entry up in the working config.
    /// </summary>
    class AppItem : ListViewItem
    {
        public required string AppId { get; init; }
    }

    /// <summary>
    /// Working copy cloned from the caller's file; add, edit and remove change only this copy until
    /// the form closes.
    /// </summary>
    private readonly IniFile m_newConfig;
    /// <summary>
    /// The caller's object. It receives the working copy's contents only when changes are saved,
    /// and gets the dialog geometry on every close.
    /// </summary>
    private readonly IniFile m_originalIniFile;
    /// <summary>
    /// One blank bitmap per image size, shared by every list entry that has no icon.
    /// </summary>
    private readonly Dictionary<Size, Image> m_emptyImages = new();
    /// <summary>
    /// Reentrancy guard: while true, UpdateUiState returns at once, so it does not run during a
    /// list rebuild or recursively.
    /// </summary>
    private bool m_updatingUi;
    /// <summary>
    /// Collapses bursts of selection changes into calls to UpdateUiState at most every 100 ms, as
    /// set in the constructor.
    /// </summary>
    private readonly ThrottledEvent m_uiChangedEvent;
    /// <summary>
    /// Set when the background check reports an update; at its default DateTime.MinValue,
    /// UpdateNotified is true.
    /// </summary>
    private DateTime m_updateNotifyTimestamp;

    public SelectAppForm(IniFile iniFile)
    {
        // Created before InitializeComponent so the designer-wired UiChanged handler always has an
        // event to fire.
        m_uiChangedEvent = new ThrottledEvent(this, TimeSpan.FromMilliseconds(100)) {Event = UpdateUiState};

        InitializeComponent();

        // Saved geometry is applied only when the INI file holds it; otherwise the designer size
        // stays.
        if (IniFileUtil.GetDialogSettings(iniFile, out var size, out var location))
        {
            Size = size;
            Location = location;
        }

        m_originalIniFile = iniFile;
        // Must be cloned before LoadUi, because the list is built from m_newConfig.
        m_newConfig = iniFile.Clone();
        LoadUi();

        listViewApps.Focus();

        checkForUpdatesToolStripMenuItem.Enabled = WineUpdater.IsAvailable;
        // The check runs without blocking. Its continuation is scheduled on the UI thread's
        // synchronization context, so it may touch the menu item. A true result shows Update and
        // stamps the time read by UpdateNotified.
        WineUpdater.BackgroundCheckForUpdateAsync(IniFileUtil.GetUpdateUrl(iniFile))
            .ContinueWith(t =>
            {
                if (!t.Result)
                    return;

                updateToolStripMenuItem.Visible = true;
                m_updateNotifyTimestamp = DateTime.Now;
            }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void SelectAppForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Equal contents mean nothing to save, so the form closes without a prompt.
        if (m_newConfig.Equals(m_originalIniFile))
            return;

        // Closing through Run (DialogResult.OK) counts as Yes and saves silently. Any other close
        // asks Yes, No or Cancel.
        var result = DialogResult switch
        {
            DialogResult.OK => DialogResult.Yes,
            _ => MessageBox.Show(
                     "There are unsaved configuration changes.\n\nWould you like to save the changes?",
                     "Save changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question),
        };

        // Cancel keeps the form open. No lets it close and discards the working copy.
        e.Cancel = result == DialogResult.Cancel;

        if (result == DialogResult.Yes)
        {
            IniFileUtil.Write(m_newConfig);
            // Copying into the caller's object makes the caller see the changes and lets
            // FormClosed write them along with the geometry.
            m_originalIniFile.CopyFrom(m_newConfig);
        }
    }

    private void SelectAppForm_FormClosed(object sender, FormClosedEventArgs e)
    {
        // FormClosed runs after FormClosing, so the original already holds any accepted changes.
        // It is written even when unchanged so the size and location persist.
        IniFileUtil.SetDialogSettings(m_originalIniFile, Size, Location);
        IniFileUtil.Write(m_originalIniFile);
    }

    /// <summary>
    /// The list pattern matches exactly one selected AppItem. With no selection the result is null;
    /// MultiSelect is off in the designer.
    /// </summary>
    private AppItem? SelectedAppItem => listViewApps.SelectedItems is [AppItem selectedApp] ? selectedApp : null;

    public string? SelectedAppId => SelectedAppItem?.AppId;

    /// <summary>
    /// True when no update was announced (timestamp at MinValue) or when at least five seconds have
    /// passed since the announcement. For example, announced at 10:00:00 and read at 10:00:03 gives
    /// false.
    /// </summary>
    public bool UpdateNotified => (DateTime.Now - m_updateNotifyTimestamp).TotalSeconds >= 5;

    /// <summary>
    /// Rebuilds the list sorted by description and keeps the selection at the same position, not
    /// the same app. For example, with index 4 selected and only 4 entries left, index 3 is
    /// selected; an empty list gives -1 and nothing is selected.
    /// </summary>
    private void LoadUi()
    {
        m_updatingUi = true;

        listViewApps.BeginUpdate();

        var selectedIndex = listViewApps.SelectedIndices.Count > 0 ? listViewApps.SelectedIndices[0] : 0;
        listViewApps.Items.Clear();
        foreach (var app in IniFileUtil.EnumerateApps(m_newConfig).OrderBy(t => t.description))
        {
            var listViewItem = new AppItem
            {
                Text = app.description,
                ImageIndex = FindAppImageIndex(app.description),
                AppId = app.wellKnownAppId,
            };
            listViewApps.Items.Add(listViewItem);
        }

        if (selectedIndex >= listViewApps.Items.Count)
            selectedIndex = listViewApps.Items.Count - 1;
        if (selectedIndex >= 0)
            listViewApps.Items[selectedIndex].Selected = true;

        listViewApps.EndUpdate();

        // The guard must be cleared before UpdateUiState is called, or that call would return
        // without doing anything.
        m_updatingUi = false;
        UpdateUiState();
    }

    /// <summary>
    /// Returns the same cached Bitmap for a given size each time, so many blank entries share one
    /// instance.
    /// </summary>
    private Image GetEmptyImage(Size size)
    {
        if (!m_emptyImages.TryGetValue(size, out var image))
        {
            image = new Bitmap(size.Width, size.Height);
            m_emptyImages[size] = image;
        }

        return image;
    }

    /// <summary>
    /// Both image lists get one image per description, in the same order, so an index found in the
    /// small list also addresses the large one. An app with no shortcut gets blank images stored
    /// under its key, so the shortcut is not searched for again until the lists are cleared.
    /// </summary>
    private int FindAppImageIndex(string appDescription)
    {
        var index = imageListAppsSmall.Images.IndexOfKey(appDescription);

        if (index >= 0)
            return index;

        if (!ShortcutUtil.FindAppShortcut(appDescription, out var pathToIcon))
        {
            imageListAppsSmall.Images.Add(appDescription, GetEmptyImage(imageListAppsSmall.ImageSize));
            imageListAppsLarge.Images.Add(appDescription, GetEmptyImage(imageListAppsLarge.ImageSize));
            return imageListAppsSmall.Images.Count - 1;
        }

        var icons = new MultiIcon();
        icons.Load(pathToIcon);

        // The widths 16 and 32 are minimum widths for choosing a source image. A 16 px image
        // chosen for the 24x24 small list is centred on the canvas rather than scaled; a 32 px
        // image fits the large list exactly.
        AddToImageList(icons, imageListAppsSmall, 16, appDescription);
        AddToImageList(icons, imageListAppsLarge, 32, appDescription);

        return imageListAppsSmall.Images.Count - 1;
    }

    private void AddToImageList(MultiIcon icons, ImageList images, int width, string appDescription)
    {
        // Takes the first icon in the file and keeps images at least width pixels wide. From those
        // it picks the smallest width, and within that width the highest colour depth. For
        // example, with 16 px images at 8 and 32 bits plus a 48 px image, width 16 yields the 16
        // px 32-bit image. If nothing is wide enough the result is null and a blank image is
        // stored.
        var currentImage = icons.FirstOrDefault()?
            .Where(ico => ico.Size.Width >= width)
            .GroupBy(ico => ico?.Size.Width)
            .OrderBy(g => g.Key)
            .FirstOrDefault()?
            .OrderByDescending(ico => ico?.PixelBitCount)
            .FirstOrDefault();

        images.Images.Add(appDescription, currentImage is null ? GetEmptyImage(images.ImageSize) :
            ResizeImage(currentImage.Image, images.ImageSize));
    }

    /// <summary>
    /// Does not scale. It draws the source unscaled and centred on a new canvas. A 16x16 image
    /// placed in 24x24 is offset by (4,4); a 48x48 image placed in 32x32 is offset by -8, so its
    /// edges are cut off. A source of the same size is returned unchanged.
    /// </summary>
    private static Image ResizeImage(Bitmap sourceImage, Size targetSize)
    {
        if (sourceImage.Size == targetSize)
            return sourceImage;

        var image = new Bitmap(targetSize.Width, targetSize.Height);
        image.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);
        using var graphics = Graphics.FromImage(image);
        // SourceCopy writes the source pixels, alpha included, instead of blending them onto the
        // empty canvas.
        graphics.CompositingMode = CompositingMode.SourceCopy;
        graphics.CompositingQuality = CompositingQuality.HighQuality;
        graphics.DrawImageUnscaled(sourceImage,
            (image.Width - sourceImage.Width) / 2,
            (image.Height - sourceImage.Height) / 2);
        return image;
    }

    private void UpdateUiState()
    {
        if (m_updatingUi)
            return;

        m_updatingUi = true;

        var selectedApp = SelectedAppItem;
        var hasSelectedApp = selectedApp is not null;
        var isInstalled = IsInstalled(selectedApp?.AppId);

        Enable(runToolStripMenuItem, hasSelectedApp);
        Enable(editToolStripMenuItem, hasSelectedApp);
        Enable(uninstallToolStripMenuItem, isInstalled);
        // Uninstall needs a shortcut and Remove needs none, so for a selected app exactly one of
        // the two is enabled.
        Enable(removeToolStripMenuItem, !isInstalled & hasSelectedApp);

        Enable(runToolStripContextMenuItem, hasSelectedApp);
        Enable(editToolStripContextMenuItem, hasSelectedApp);
        Enable(uninstallToolStripContextMenuItem, isInstalled);
        Enable(removeToolStripContextMenuItem, !isInstalled & hasSelectedApp);

        // buttonRun is the AcceptButton, so disabling it also stops Enter from accepting the
        // dialog with no app selected.
        Enable(buttonRun, hasSelectedApp);

        m_updatingUi = false;
    }

    private void ListViewApps_ItemActivate(object sender, EventArgs e)
    {
        // Activation goes through the Run button, whose DialogResult OK closes the form.
        buttonRun.PerformClick();
    }

    private void ListViewApps_Resize(object sender, EventArgs e)
    {
        // Sizes the single column to the list's width, minus the vertical scrollbar and both 3D
        // borders. The designer also calls this when the list's parent changes.
        columnHeaderDescription.Width = listViewApps.Width - SystemInformation.VerticalScrollBarWidth - SystemInformation.Border3DSize.Width * 2;
    }

    private void ListViewApps_MouseClick(object sender, MouseEventArgs e)
    {
        // Wired to MouseDown in the designer, so the menu opens on a right-button press at the
        // cursor.
        if (e.Button == MouseButtons.Right)
            listViewAppsContextMenuStrip.Show(Cursor.Position);
    }

    private void UiChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        m_uiChangedEvent.Fire(true);
    }

    /// <summary>
    /// Rebuilds the Other links submenu each time the menu opens, from shortcuts related to the
    /// selected app. The submenu and its separator are hidden when nothing is selected, when the id
    /// is not in the config, or when no related shortcut exists.
    /// </summary>
    private void ContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
    {
        var selectedApp = SelectedAppItem;
        if (selectedApp is null || !IniFileUtil.GetApp(m_newConfig, selectedApp.AppId, out var appInfo))
        {
            othersToolStripContextMenuItem.Visible = false;
            othersSeparatorToolStripContextMenuItem.Visible = false;
            return;
        }

        var appDescription = appInfo.description;

        othersToolStripContextMenuItem.DropDownItems.Clear();
        foreach (var relatedShortcut in ShortcutUtil.EnumerateAppRelatedShortcuts(appDescription))
        {
            var toolStripMenuItem = othersToolStripContextMenuItem.DropDownItems.Add(relatedShortcut.description);
            // foreach gives each iteration its own variable, so each menu item opens its own
            // shortcut path.
            toolStripMenuItem.Click += (_, _) => ExecuteShellCommand(relatedShortcut.pathToShortcut);
        }

        othersToolStripContextMenuItem.Visible = othersToolStripContextMenuItem.HasDropDownItems;
        othersSeparatorToolStripContextMenuItem.Visible = othersToolStripContextMenuItem.HasDropDownItems;
    }

    private void RunToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Forwards to the AcceptButton, so the menus, Ctrl+R and the button share one path that
        // closes the form with OK.
        AcceptButton?.PerformClick();
    }

    private void AddToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // The form receives the ids already in the working config.
        using var form = new AddEditAppForm(
            IniFileUtil.EnumerateApps(m_newConfig).Select(app => app.wellKnownAppId).ToArray());
        if (form.ShowDialog(this) != DialogResult.OK)
            return;

        var (appId, description, url, installer) = form.AppInfo;
        IniFileUtil.AddApp(m_newConfig, appId, description, url, installer);
        LoadUi();
    }

    private void EditToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var selectedApp = SelectedAppItem;
        if (selectedApp is null)
            return;

        var selectedAppId = selectedApp.AppId;
        if (!IniFileUtil.GetApp(m_newConfig, selectedAppId, out var appInfo))
            return;

        var (id, description, url, installer) = appInfo;
        using var form = new AddEditAppForm(id, description, url, installer,
            IniFileUtil.EnumerateApps(m_newConfig).Select(app => app.wellKnownAppId).Where(appId => appId != selectedAppId)
                .ToArray());
        if (form.ShowDialog(this) != DialogResult.OK)
            return;

        var (newAppId, newDescription, newUrl, newInstaller) = form.AppInfo;
        // An edit is a removal followed by an add, so the id itself can change. The selected id is
        // left out of the list passed to the form, so the app's own id is not among the existing
        // ones.
        IniFileUtil.RemoveApp(m_newConfig, selectedAppId);
        IniFileUtil.AddApp(m_newConfig, newAppId, newDescription, newUrl, newInstaller);
        LoadUi();
    }

    private async void UninstallToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var selectedApp = SelectedAppItem;
        if (selectedApp is null)
            return;

        var appId = selectedApp.AppId;
        if (!IniFileUtil.GetApp(m_newConfig, appId, out var appInfo))
            return;

        var description = appInfo.description;
        // An uninstall needs the app's shortcut and returns silently without it. The description
        // found for that shortcut is used in the prompt and by the uninstaller.
        if (!ShortcutUtil.FindAppShortcut(description, out _, out var actualDescription, out _))
            return;

        if (MessageBox.Show(
                "Are you sure you want to uninstall " + actualDescription + "?", "Uninstall",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;

        if (!await UninstallAsync(appId, description, actualDescription))
            MessageBox.Show("Could not uninstall " + actualDescription +
                            ".\n\nPlease contact support@pelrivia.example if the problem persists.",
                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

        // Clears the cached icons of both sizes so the entry is looked up again after the
        // uninstall, for example getting a blank icon once its shortcut is gone.
        imageListAppsSmall.Images.Clear();
        imageListAppsLarge.Images.Clear();
        LoadUi();
    }

    private async Task<bool> UninstallAsync(string appId, string appDescription, string actualDescription)
    {
        // The wait form stays up through both steps. File associations are removed whether or not
        // the uninstall reported success.
        using var _ = WaitForm.Show("Uninstalling...", this);
        var uninstallSuccess = await InstallerUtil.UninstallAsync(actualDescription);

        await WineFileAssociations.RemoveAsync(appId, appDescription, false);

        return uninstallSuccess;
    }

    private void RemoveToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var selectedApp = SelectedAppItem;
        if (selectedApp is null)
            return;

        IniFileUtil.RemoveApp(m_newConfig, selectedApp.AppId);
        LoadUi();
    }

    private async Task PerformUpdateAsync(CancellationToken cancel = default)
    {
        // Without an available updater the call does nothing.
        if (!WineUpdater.IsAvailable)
            return;

        try
        {
            // The Update menu item is hidden on the UI thread once the update task finishes; a
            // failure of the update is then rethrown to the catch below.
            await WineUpdater.UpdateAsync(true, IniFileUtil.GetUpdateUrl(m_originalIniFile), cancel)
                .ContinueWith(t => { updateToolStripMenuItem.Visible = false; t.GetAwaiter().GetResult(); }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        catch (Exception ex)
        {
            ErrorReporting.ReportProblem("Update failed", ex, true, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private async void UpdateToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Resetting to MinValue makes UpdateNotified report true from now on.
        m_updateNotifyTimestamp = DateTime.MinValue;
        await PerformUpdateAsync();
    }

    private async void CheckForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (!WineUpdater.IsAvailable)
            return;

        m_updateNotifyTimestamp = DateTime.MinValue;
        bool updateAvailable = false;
        Exception? updateException = null;

        // Any exception is only captured inside the using block, so the wait form is closed before
        // an error or result dialog appears.
        using (WaitForm.Show("Checking for update...", null))
        {
            try
            {
                updateAvailable = await WineUpdater.CheckForUpdateAsync(false,
                    IniFileUtil.GetUpdateUrl(m_originalIniFile));
            }
            catch (Exception ex)
            {
                updateException = ex;
            }
        }

        if (updateException is not null)
        {
            ErrorReporting.ReportProblem("Update check failed", updateException,
                true, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        if (updateAvailable)
        {
            // The Update menu item stays visible even if the user declines, so the update can be
            // started later.
            updateToolStripMenuItem.Visible = true;

            if (MessageBox.Show("An update is available for the Pelrivia Runtime.\n\nPerform update?",
                    "Update Available",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            await PerformUpdateAsync();
        }
        else
        {
            MessageBox.Show("The Pelrivia Runtime is up to date.", "Update", MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }

    private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
        using var form = new AboutForm();
        form.ShowDialog(this);
    }

    private async void SaveSupportInfoToolStripMenuItem_Click(object sender, EventArgs e)
    {
        using var saveFileDialog = new SaveFileDialog
        {
            FileName = "pelrivia-runtime-support-info.zip",
            InitialDirectory = SupportInfoUtil.GetDefaultSupportInfoDirectory(),
            CheckPathExists = true,
            DefaultExt = "zip",
            Filter = "Zip Files (*.zip)|*.zip|All files (*.*)|*.*",
        };

        // Cancelling the dialog ends the handler before anything is written.
        if (saveFileDialog.ShowDialog() != DialogResult.OK)
            return;

        try
        {
            // Failures from creating the archive are caught and shown as a warning that includes
            // the exception message.
            await SupportInfoUtil.SaveAsync(saveFileDialog.FileName);
            MessageBox.Show("Support Information saved successfully.", "Support Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Failed creating the support information to the specified path.\r\n\r\nHint: " + ex.Message + "\r\n\r\nPlease contact support@pelrivia.example if this is unexpected.", "Save Support Info", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void ContactSupportToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ExecuteShellCommand("https://www.pelrivia.example/support/contact");
    }

    private void DownloadOfflinePackageToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ExecuteShellCommand("https://www.pelrivia.example/support/runtime_install");
    }

    /// <summary>
    /// With UseShellExecute, URLs and shortcut files open with their associated handler. Failures
    /// are reported to the user rather than thrown to the caller.
    /// </summary>
    private static void ExecuteShellCommand(string command)
    {
        try
        {
            Process.Start(new ProcessStartInfo {FileName = command, UseShellExecute = true});
        }
        catch (Exception ex)
        {
            ErrorReporting.ReportProblem("Execute shell command failed", ex,
                true, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Counts an app as installed only when its id is in the working config and a shortcut matching
    /// its description is found. A null id gives false.
    /// </summary>
    private bool IsInstalled(string? appId)
    {
        return (appId is not null) &&
               IniFileUtil.GetApp(m_newConfig, appId, out var appInfo) &&
               ShortcutUtil.FindAppShortcut(appInfo.description, out _);
    }

    /// <summary>
    /// Assigns only when the value differs, so setting the current state again does nothing.
    /// </summary>
    internal static void Enable(Control control, bool enable)
    {
        if (control.Enabled == enable)
            return;
        control.Enabled = enable;
    }

    internal static void Enable(ToolStripItem tsItem, bool enable)
    {
        if (tsItem.Enabled == enable)
            return;
        tsItem.Enabled = enable;
    }
}
