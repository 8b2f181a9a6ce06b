namespace WineBootloader.Ui
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Shows a download's progress. Closing it, with Cancel or the window's close, raises Closed,
    /// which the caller turns into cancelling the download.
    /// </summary>
    public partial class DownloadProgressForm : Form
    {
        public DownloadProgressForm(string description)
        {
            InitializeComponent();
            labelDescription.Text = "Downloading " + description + "...";
        }

        public void UpdateProgress(int percent, double megabytes)
        {
            // Calls from the download's thread are posted without waiting.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int, double>(UpdateProgress), percent, megabytes);
                return;
            }
            progressBar.Value = Math.Max(0, Math.Min(100, percent));
            labelProgress.Text = $"{percent} %  ({megabytes:F} MB)";
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
