/*
 * Runs the program's start-up and its language handling against the Languages folder and the
 * language.ini in the test binary's folder. Parallel tests are turned off for the assembly because
 * these tests share the ini file, Settings.Default, the current directory and
 * DeviceController.Instence. Remember sets up a remembered language the way InitLanguage reads it:
 * the file name on the first line of language.ini, with LangNotSet false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using D07.Client.Helpers;
using D07.Client.Properties;
using D07.Client.UI;
using D07.Devices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace D07.Client.Tests
{
    public class StartAndLanguageTests
    {
        private static readonly string Ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language.ini");

        public StartAndLanguageTests() {
            // Started elevated, the current directory is not the program's folder; LangHelper
            // reads Languages/ and writes language.ini in the program's folder all the same.
            Directory.SetCurrentDirectory(Path.GetTempPath());
        }

        private static void Remember(string langFile) {
            File.WriteAllLines(Ini, new[] { langFile, "2.3" });
            Settings.Default.LangNotSet = false;
        }

        [Fact]
        public void Main_AsAdministrator_ShowsLaunchFormAndDisconnectsAfterTheLoop() {
            Remember("English.lng");
            // Connected beforehand so the last assert shows that start-up's exit path disconnects.
            DeviceController.Instence.Connect("COM1");
            string shownTitle = null;
            // Runs on the UI thread's idle loop and closes the first LaunchForm it finds after
            // recording its title.
            EventHandler closeWhenShown = (s, e) => {
                var form = Application.OpenForms.OfType<LaunchForm>().FirstOrDefault();
                if (form != null && shownTitle == null) {
                    shownTitle = form.Text;
                    form.Close();
                }
            };
            // Main is non-public, so reflection fetches it; the thread is STA because Windows
            // Forms requires it.
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var thread = new Thread(() => {
                Application.Idle += closeWhenShown;
                main.Invoke(null, null);
                Application.Idle -= closeWhenShown;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // The 30 s limit keeps a hung loop from blocking the run; the English title proves the
            // remembered file was used.
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
            Assert.Equal("D07 Client", shownTitle);
            Assert.False(DeviceController.Instence.Status.IsConniction);
        }

        [Fact]
        public void InitLanguage_UsesTheRememberedFile() {
            Remember("Chinese.lng");

            LangHelper.InitLanguage();

            // 2052 is the LCID of zh-CN.
            Assert.Equal(2052, LangHelper.CurrentInfo.LCID);
            Assert.Equal("离线", LangHelper.CurrentWords["Offline"]);
        }

        [Theory]
        [InlineData("zh-CN", "Chinese.lng")]
        [InlineData("fr-FR", "English.lng")]
        public void InitLanguage_FirstStart_TakesTheCultureElseEnglishAndRemembersIt(string culture, string expected) {
            Settings.Default.LangNotSet = true;
            var before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try {
                LangHelper.InitLanguage();
            }
            finally {
                Thread.CurrentThread.CurrentUICulture = before;
            }

            Assert.Equal(expected, LangHelper.CurrentInfo.FileName);
            Assert.Equal(expected, File.ReadLines(Ini).First());
            Assert.False(Settings.Default.LangNotSet);
        }

        [Fact]
        public void InitLanguage_RememberedFileMissing_Throws() {
            Remember("Klingon.lng");

            // A remembered file that is not in the folder makes InitLanguage throw instead of
            // falling back.
            Assert.Throws<InvalidOperationException>(() => LangHelper.InitLanguage());
        }

        [Fact]
        public void LanguageCombo_SwitchChangesCaptionsAndIsRemembered() {
            Remember("English.lng");
            LangHelper.InitLanguage();

            using (var form = new LaunchForm()) {
                var panel = form.Controls[0];
                // The language box is picked by item type because the port box is a ComboBox too.
                var combo = panel.Controls.OfType<ComboBox>().First(c => c.Items.Count > 0 && c.Items[0] is LangInfo);
                Assert.Equal(new[] { "Chinese.lng", "English.lng" }, combo.Items.Cast<LangInfo>().Select(m => m.FileName).OrderBy(m => m));

                // Setting SelectedItem raises SelectedIndexChanged, which switches the language
                // and runs ApplyLanguage again.
                combo.SelectedItem = LangHelper.LangList.Single(m => m.FileName == "Chinese.lng");

                Assert.Equal("D07 客户端", form.Text);
                Assert.Contains(panel.Controls.OfType<Button>(), b => b.Text == "读取");
                Assert.Equal("Chinese.lng", File.ReadLines(Ini).First());
            }
        }

        [Fact]
        public void ReadButton_NotConnected_ShowsTheTimeoutMessageAndGoesOn() {
            Remember("English.lng");
            LangHelper.InitLanguage();
            DeviceController.Instence.Disconnect();

            using (var form = new LaunchForm()) {
                // PerformClick does nothing unless the button can be selected, and that needs the
                // form shown.
                form.Show();
                var panel = form.Controls[0];
                panel.Controls.OfType<Button>().Single(b => b.Text == "Read").PerformClick();

                // The status label is the last Label in the panel; the timeout handler has
                // replaced Failed with this text.
                Assert.Equal("The controller did not answer in time", panel.Controls.OfType<Label>().Last().Text);
                Assert.True(form.Visible);
            }
        }
    }
}
