namespace WineBootloader.Ui
{
    using System.Windows.Forms;

    /// <summary>
    /// Shows the licence before an application is installed: Accept closes with OK, Decline with
    /// Cancel.
    /// </summary>
    public partial class EulaForm : Form
    {
        /// <summary>
        /// The licence text, also printed by the command line.
        /// </summary>
        public const string EulaRawText =
            "END USER LICENSE AGREEMENT\n\n" +
            "The software is licensed, not sold, to you by Pelrivia for use under the terms of this agreement.\n\n" +
            "You may install and use the software on the computers you own or control. You may not rent, lease, " +
            "redistribute or reverse engineer it, except as the law allows.\n\n" +
            "The software is provided \"as is\", without warranty of any kind. To the extent the law allows, " +
            "Pelrivia is not liable for any damage arising from its use.\n\n" +
            "By accepting, you agree to these terms.";

        public EulaForm(string appName)
        {
            InitializeComponent();
            Text = "License Agreement - " + appName;
            textBoxEula.Text = EulaRawText.Replace("\n", "\r\n");
            textBoxEula.Select(0, 0);
        }
    }
}
