/*
 * Builds the main window in code and wires each button to the shared DeviceController or to
 * JobSettingHelper. Device and file work goes through Run, which passes it to one CMDHelper. There
 * it runs under the helper's lock, and its failures become status text instead of exceptions.
 * Captions come from LangHelper.CurrentWords and are set by ApplyLanguage, once at construction
 * and again after each language switch. The language list and the port list are filled only once,
 * when the form is built.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using D07.Client.Helpers;
using D07.Devices;

namespace D07.Client.UI
{
    /// <summary>
    /// The main window: language, port and connection, then reading, loading and saving job settings.
    /// </summary>
    public class LaunchForm : Form
    {
        /// <summary>
        /// One helper per form; its timeout and bad-data handlers are set below, and it is disposed
        /// when the form closes.
        /// </summary>
        private readonly CMDHelper cmdHelper = new CMDHelper();

        private readonly Label languageLabel = new Label { AutoSize = true };
        private readonly ComboBox languageBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "DisPlayName" };
        private readonly Label portLabel = new Label { AutoSize = true };
        private readonly ComboBox portBox = new ComboBox();
        private readonly Button connectButton = new Button { AutoSize = true };
        private readonly Button offlineButton = new Button { AutoSize = true };
        private readonly Button readButton = new Button { AutoSize = true };
        private readonly Button defaultsButton = new Button { AutoSize = true };
        private readonly Button openFileButton = new Button { AutoSize = true };
        private readonly Button saveFileButton = new Button { AutoSize = true };
        private readonly Label statusLabel = new Label { AutoSize = true };

        public LaunchForm() {
            languageBox.Items.AddRange(LangHelper.LangList);
            languageBox.SelectedItem = LangHelper.CurrentInfo;
            languageBox.SelectedIndexChanged += (s, e) => {
                if (LangHelper.ChangeLanguage(((LangInfo)languageBox.SelectedItem).FileName))
                    ApplyLanguage();
            };
            // Port names are taken once here, so a port plugged in later appears only in a new
            // window; the box is editable, so a name can also be typed.
            portBox.Items.AddRange(SerialPort.GetPortNames());

            // The mode becomes Enable only if Connect returns without throwing, because an
            // exception ends the action inside Run.
            connectButton.Click += (s, e) => Run(() => {
                DeviceController.Instence.Connect(portBox.Text);
                SharedValueHelper.ConnictMode = ConnictModes.Enable;
            });
            offlineButton.Click += (s, e) => Run(() => {
                DeviceController.Instence.Disconnect();
                SharedValueHelper.ConnictMode = ConnictModes.Disable;
            });
            readButton.Click += (s, e) => Run(JobSettingHelper.LoadFromDevice);
            // With no path, LoadFromFile takes the default job settings.
            defaultsButton.Click += (s, e) => Run(() => JobSettingHelper.LoadFromFile());
            openFileButton.Click += (s, e) => {
                using (var dialog = new OpenFileDialog { Filter = LangHelper.CurrentWords["FileFilter"] }) {
                    // Cancel skips Run, so the status label keeps its previous text.
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        Run(() => JobSettingHelper.LoadFromFile(dialog.FileName));
                }
            };
            saveFileButton.Click += (s, e) => {
                using (var dialog = new SaveFileDialog { Filter = LangHelper.CurrentWords["FileFilter"] }) {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        Run(() => JobSettingHelper.SaveToFile(dialog.FileName));
                }
            };

            // These handlers run inside CMDWarperWithLock and overwrite the Failed text that Run
            // sets just before the call.
            cmdHelper.TimeOutHandler = ex => statusLabel.Text = LangHelper.CurrentWords["TimeOut"];
            cmdHelper.ReadErrorDataHandler = ex => statusLabel.Text = LangHelper.CurrentWords["ReadErrorData"];
            FormClosed += (s, e) => cmdHelper.Dispose();

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { languageLabel, languageBox, portLabel, portBox, connectButton, offlineButton });
            panel.SetFlowBreak(offlineButton, true);
            panel.Controls.AddRange(new Control[] { readButton, defaultsButton, openFileButton, saveFileButton });
            panel.SetFlowBreak(saveFileButton, true);
            panel.Controls.Add(statusLabel);
            Controls.Add(panel);
            ClientSize = new Size(560, 120);
            // Called last, once every control exists, because it sets their captions.
            ApplyLanguage();
        }

        private void ApplyLanguage() {
            var words = LangHelper.CurrentWords;
            // Each language names its own font; child controls that set no font of their own take
            // the form's Font.
            Font = new Font(LangHelper.CurrentInfo.Font, 9F);
            Text = words["Title"];
            languageLabel.Text = words["LanguageCaption"];
            portLabel.Text = words["Port"];
            connectButton.Text = words["Connect"];
            offlineButton.Text = words["Offline"];
            readButton.Text = words["Read"];
            defaultsButton.Text = words["Defaults"];
            openFileButton.Text = words["OpenFile"];
            saveFileButton.Text = words["SaveFile"];
        }

        /// <summary>
        /// Runs device work through the form's CMDHelper; a timeout or bad data replaces the failed
        /// word with its own message.
        /// </summary>
        private void Run(Action action) {
            // Failed is shown first so that a failure the handlers don't cover still leaves a
            // result; Done replaces it only on success.
            statusLabel.Text = LangHelper.CurrentWords["Failed"];
            if (cmdHelper.CMDWarperWithLock(action))
                statusLabel.Text = LangHelper.CurrentWords["Done"];
        }
    }
}
