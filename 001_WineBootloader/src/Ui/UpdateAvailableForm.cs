/*
 * A borderless, always-on-top notice offers to update the Pelrivia runtime. Clicking Update runs
 * the updater with the URL from the given configuration and reports success or failure in a
 * message box. Clicking Ignore pushes the next update check a week ahead. Either link closes the
 * form afterwards.
 */
namespace WineBootloader.Ui
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using WineBootloader.Utils;
    using WineBootloader.Utils.Ini;

    public partial class UpdateAvailableForm : Form
    {
        IniFile m_config;

        public UpdateAvailableForm(IniFile config)
        {
            InitializeComponent();
            // Places the form at the bottom-right of the primary screen's working area with an
            // 8-pixel margin; with a right edge of 1920 and a width of 255, X is 1920 - 255 - 8 =
            // 1657.
            Location = new System.Drawing.Point(
                Screen.PrimaryScreen.WorkingArea.Right - Width - 8,
                Screen.PrimaryScreen.WorkingArea.Bottom - Height - 8);
            m_config = config;
        }

        async void linkLabelUpdate_LinkClicked(
            object sender,
            LinkLabelLinkClickedEventArgs args)
        {
            // Every failure is caught here because an exception leaving an async void handler has
            // no caller to receive it.
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the MessageBox calls and
                // Close below need.
                await WineUpdater.UpdateAsync(
                        true,
                        IniFileUtil.GetUpdateUrl(m_config),
                        CancellationToken.None)
                    .ConfigureAwait(true);

                MessageBox.Show(
                    "The Pelrivia runtime has been updated successfully.\n\n" +
                    "New runtime will be used on next execution.",
                    "Information",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(
                    $"An error occurred while updating.\n\n" +
                    $"Hint: {e.Message}\n\n" +
                    $"Run manual check for update from a terminal with \n" +
                    $"--runtime-update option for more details.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            // Closes after success and after an error alike.
            Close();
        }

        void linkLabelIgnore_LinkClicked(
            object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            WineUpdater.SetNextUpdateCheckDate(DateTime.Now + TimeSpan.FromDays(7));
            Close();
        }
    }
}
