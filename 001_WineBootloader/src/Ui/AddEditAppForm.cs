namespace WineBootloader.Ui
{
    using System;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Adds an application to the configuration, or edits one. OK closes the form only when the
    /// entry is valid by the rules of --runtime-app-add; otherwise the form says what is missing.
    /// </summary>
    public partial class AddEditAppForm : Form
    {
        private readonly string[] m_existingAppIds;

        public AddEditAppForm(string[] existingAppIds)
        {
            InitializeComponent();
            m_existingAppIds = existingAppIds;
        }

        public AddEditAppForm(string appId, string description, string url, string installer, string[] existingAppIds)
            : this(existingAppIds)
        {
            Text = "Edit Application";
            textBoxAppId.Text = appId;
            textBoxDescription.Text = description;
            textBoxUrl.Text = url;
            textBoxInstaller.Text = installer;
        }

        /// <summary>
        /// The entry as IniFileUtil.AddApp takes it; an empty url or installer is null.
        /// </summary>
        public (string appId, string description, string url, string installer) AppInfo =>
            (textBoxAppId.Text.Trim(), textBoxDescription.Text.Trim(), NullIfEmpty(textBoxUrl.Text), NullIfEmpty(textBoxInstaller.Text));

        private static string NullIfEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            var (appId, description, url, installer) = AppInfo;
            labelError.Text =
                appId.Length == 0 ? "The app ID shall be specified." :
                m_existingAppIds.Contains(appId, StringComparer.OrdinalIgnoreCase) ? $"The app ID '{appId}' is already used." :
                description.Length == 0 ? "The description shall be specified." :
                url == null && installer == null ? "Either the download URL or the installer shall be specified." :
                "";

            if (labelError.Text.Length == 0)
                DialogResult = DialogResult.OK;
        }
    }
}
