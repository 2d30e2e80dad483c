/*
 * Starts the WinForms client only when the process runs as an administrator. Otherwise it shows a
 * message in Chinese or English, depending on the UI culture, and returns. With admin rights it
 * registers a handler for unhandled UI-thread exceptions, loads the language texts and runs
 * LaunchForm. UICommon.Clear runs once the message loop ends. The exception handler offers to
 * start the program again with elevation and then ends the current UI thread.
 */
using System;
using System.Windows.Forms;
using D07.Client.UI;
using D07.Client.Helpers;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;


namespace D07.Client
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var identity = WindowsIdentity.GetCurrent();
            var wp = new WindowsPrincipal(identity);
            var isAdmin = wp.IsInRole(WindowsBuiltInRole.Administrator);
            string msg;
            if (isAdmin == false) {
                // Both sides are lowercased, so the culture name is compared without regard to
                // case.
                if (Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-CN".ToLower())
                    msg = "以管理员权限重启程序或终止运行";
                else
                    msg = "ReStart this program as an administrator";

                MessageBox.Show(msg);// "Restart the program as an administrator"
                // No message loop is running yet, so it is the return that actually ends Main
                // here.
                Application.Exit();
                return;
            }

            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            // Texts are loaded before the first form is created, so the form can read
            // CurrentWords. An exception here happens before Run, so the ThreadException handler
            // does not see it.
            LangHelper.InitLanguage();

            LaunchForm form = new LaunchForm();
            form.Show();
            Application.Run(form);
            UICommon.Clear();
        }

        private static void Application_ApplicationExit(object sender, EventArgs e) {
            
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
             string msg;
            if (Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-CN".ToLower())
                msg = "运行期间发生错误，是否重启程序?";
            else
                msg = "An error occurred during operation, Restart program?";

            // Choosing OK starts a new copy of the executable through the runas verb, which asks
            // for elevation. Either way, ExitThread then ends the message loop of the thread that
            // failed.
            if (MessageBox.Show(msg, "Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK) {

                Process process = new Process();

                //设置文件目录
                process.StartInfo.FileName = Application.ExecutablePath;

                //管理员运行模式
                process.StartInfo.Verb = "runas";

                //启动进程
                process.Start();
            }

            Application.ExitThread();
        }
    }
}
