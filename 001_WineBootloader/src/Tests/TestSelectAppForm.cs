namespace WineBootloader.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using NUnit.Framework;
    using WineBootloader.Ui;
    using WineBootloader.Utils;
    using WineBootloader.Utils.Ini;
    using Timer = System.Windows.Forms.Timer;

    /// <summary>
    /// The dialogs, driven through their controls as a user drives them.
    /// </summary>
    [Apartment(ApartmentState.STA)]
    class TestSelectAppForm
    {
        /// <summary>
        /// Runs the action on the next form of that type that opens and is ready, on the forms'
        /// thread.
        /// </summary>
        private static void OnForm<T>(Action<T> action, Func<T, bool> ready = null) where T : Form
        {
            var timer = new Timer { Interval = 20 };
            timer.Tick += (_, _) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (ready?.Invoke(f) ?? true));
                if (form is null || !timer.Enabled)
                    return;
                // Mono may tick again while the action runs a dialog of its own.
                timer.Stop();
                action(form);
                timer.Dispose();
            };
            timer.Start();
        }

        private static Control Find(Control form, string name) => form.Controls.Find(name, true).Single();

        private static void Menu(Form form, string item) =>
            ((ToolStripMenuItem)((MenuStrip)Find(form, "menuStrip")).Items["appToolStripMenuItem"]).DropDownItems[item].PerformClick();

        private static void FillAndOk(AddEditAppForm form, string appId, string description, string url, string installer)
        {
            Find(form, "textBoxAppId").Text = appId;
            Find(form, "textBoxDescription").Text = description;
            Find(form, "textBoxUrl").Text = url;
            Find(form, "textBoxInstaller").Text = installer;
            ((Button)Find(form, "buttonOk")).PerformClick();
        }

        [Test]
        public void TestAddEditRemove()
        {
            var refusals = new List<string>();
            using (var form = new SelectAppForm(new IniFile()))
            {
                OnForm<SelectAppForm>(_ =>
                {
                    OnForm<AddEditAppForm>(f => FillAndOk(f, "a", "App A", "", "/x/a.exe"));
                    Menu(form, "addToolStripMenuItem");
                    OnForm<AddEditAppForm>(f =>
                    {
                        // Each refused entry keeps the form open with its reason.
                        foreach (var entry in new[] { ("", "App B", "u", ""), ("A", "App B", "u", ""), ("b", " ", "u", ""), ("b", "App B", "", " ") })
                        {
                            FillAndOk(f, entry.Item1, entry.Item2, entry.Item3, entry.Item4);
                            refusals.Add(f.Visible ? Find(f, "labelError").Text : "closed");
                        }
                        FillAndOk(f, "b", "App B", "http://127.0.0.1:1/b.msi", "");
                    });
                    Menu(form, "addToolStripMenuItem");

                    // Sorted by description: B is the second item.
                    ((ListView)Find(form, "listViewApps")).Items[1].Selected = true;
                    OnForm<AddEditAppForm>(f => FillAndOk(f, "b", "App B2", "http://127.0.0.1:1/b.msi", ""));
                    Menu(form, "editToolStripMenuItem");
                    Menu(form, "runToolStripMenuItem");
                });
                Assert.That(form.ShowDialog(), Is.EqualTo(DialogResult.OK));
                Assert.That(form.SelectedAppId, Is.EqualTo("b"));
            }

            Assert.That(refusals, Is.EqualTo(new[]
            {
                "The app ID shall be specified.", "The app ID 'A' is already used.", "The description shall be specified.",
                "Either the download URL or the installer shall be specified.",
            }));
            var saved = IniFileUtil.Read();
            Assert.That(IniFileUtil.EnumerateApps(saved).Select(app => (app.wellKnownAppId, app.description)), Is.EqualTo(new[] { ("a", "App A"), ("b", "App B2") }));
            Assert.That(IniFileUtil.GetDialogSettings(saved, out _, out _), Is.True);

            using (var form = new SelectAppForm(saved))
            {
                // The menus follow the selection once the dialog has settled.
                OnForm<SelectAppForm>(_ =>
                {
                    Menu(form, "removeToolStripMenuItem");
                    Menu(form, "runToolStripMenuItem");
                }, f => Find(f, "buttonRun").Enabled);
                form.ShowDialog();
            }
            Assert.That(IniFileUtil.EnumerateApps(IniFileUtil.Read()).Select(app => app.wellKnownAppId), Is.EqualTo(new[] { "b" }));
        }

        /// <summary>
        /// A failing update is reported, and the Update item is hidden; closing the unchanged
        /// dialog asks nothing.
        /// </summary>
        [Test]
        public void TestUpdateFailure()
        {
            var bundle = Environment.GetEnvironmentVariable("PELRIVIA_RUNTIMEBUNDLEDIR");
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEBUNDLEDIR", "/nonexistent/Runtime.AppImage");
            var config = new IniFile();
            config.SetSetting("general", "updateUrl", "file:///nonexistent/Runtime.zsync");
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                using var form = new SelectAppForm(config);
                var update = ((MenuStrip)Find(form, "menuStrip")).Items["updateToolStripMenuItem"];
                OnForm<SelectAppForm>(_ =>
                {
                    update.Visible = true;
                    update.PerformClick();
                    // Closed a tick after the item is hidden, once the failure had its turn.
                    OnForm<SelectAppForm>(_ => OnForm<SelectAppForm>(f => f.Close()), _ => !update.Visible);
                });
                form.ShowDialog();
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEBUNDLEDIR", bundle);
            }
            Assert.That(output.ToString(), Does.Contain("Update failed"));
        }

        /// <summary>
        /// At launch, the USB form shows only when no udev rule gives access to vendor 1500; the
        /// rule it shows is one the check accepts.
        /// </summary>
        [Test]
        public void TestUsbSetup()
        {
            const string rules = "/etc/udev/rules.d";
            if (Directory.Exists(rules) || Environment.UserName != "root")
                Assert.Ignore("Needs to create " + rules);
            var created = Directory.Exists("/etc/udev") ? rules : "/etc/udev";
            Directory.CreateDirectory(rules);
            try
            {
                var shown = 0;
                File.WriteAllText(Path.Combine(rules, "99-test.rules"), LinuxUsbSetupForm.UdevRule + "\n");
                OnForm<LinuxUsbSetupForm>(f => { shown++; ((Button)Find(f, "buttonOk")).PerformClick(); });
                WineUsbSetup.Execute();
                Assert.That(shown, Is.EqualTo(0));

                File.Delete(Path.Combine(rules, "99-test.rules"));
                WineUsbSetup.Execute();
                Assert.That(shown, Is.EqualTo(1));
            }
            finally
            {
                Directory.Delete(created, true);
            }
        }
    }
}
