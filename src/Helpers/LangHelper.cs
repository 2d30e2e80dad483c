/*
 * Finds the language files in the language folder, picks one at startup and loads its key=value
 * lines into a static dictionary of UI texts. InitLanguage has to run first, because it builds
 * LangList, and SetCurrentWords looks the chosen file up in that list. The choice is stored in
 * language.ini next to the executable, encoded as gb2312: the file name on the first line, then
 * "2.3". On a first run, or when that file is missing, the language whose LCID matches the current
 * UI culture is chosen, otherwise English.lng.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using D07.Client.Properties;

namespace D07.Client.Helpers
{
    class LangHelper
    {
        /// <summary>
        /// Null until a language has been loaded. It is replaced as a whole only after the new file
        /// has been read completely.
        /// </summary>
        public static Dictionary<string, string> CurrentWords { get; private set; }

        public static LangInfo[] LangList { get; private set; }

        public static LangInfo CurrentInfo { get; private set; }

        /// <summary>
        /// Resolved against the executable's folder, whatever the current directory is.
        /// </summary>
        public static string LangDir {
            get {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Default.LanguageDir);
            }
        }

        /// <summary>
        /// On failure a message box shows the error, false is returned, and the previous language
        /// stays active.
        /// </summary>
        public static bool ChangeLanguage(string lang) {
            bool result = false;
            try {
                LangHelper.SetCurrentWords(lang);
                result = true;
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        public static void InitLanguage() {
            LangHelper.InitList();
            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language.ini");

            LangInfo bestLang = null;

            // Either the setting says no language was chosen yet, or language.ini is missing. In
            // both cases a language is detected and the ini file is written again.
            if (Settings.Default.LangNotSet || File.Exists(filename) == false) {
                // -1 is the default that InitList gives files whose header has no LanguageID, so
                // such files never match a culture. SingleOrDefault throws if two listed files
                // share the culture's LCID.
                bestLang = LangHelper.LangList.SingleOrDefault(m => m.LCID != -1 && m.LCID == Thread.CurrentThread.CurrentUICulture.LCID);

                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding("gb2312"))) {
                    if (bestLang != null) {
                        sw.WriteLine(bestLang.FileName);
                    }
                    else {
                        sw.WriteLine("English.lng");
                        // Single throws when English.lng is not among the listed files, so it must
                        // exist and pass the header check.
                        bestLang = LangHelper.LangList.Single(m => m.FileName == "English.lng");
                    }                 
                    sw.Write("2.3");
                    sw.Close();
                }

                Settings.Default.LangNotSet = false;
                Settings.Default.Save();
            }
            else {
                using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding("gb2312"))) {
                    string langName = sr.ReadLine();
                    // Only the first line is read. The name must match a listed file exactly, or
                    // Single throws.
                    bestLang = LangHelper.LangList.Single(m => m.FileName == langName);
                }
            }

            LangHelper.SetCurrentWords(bestLang.FileName);
        }

        private static void InitList() {

            var filelist = from m in Directory.GetFiles(LangDir)
                           where Path.GetExtension(m).ToLower() == ".lng"
                           select m;
            

            List<LangInfo> langs = new List<LangInfo>();

            foreach (var file in filelist) {

                using (StreamReader sr = new StreamReader(file, Encoding.UTF8)) {

                    // Counts the recognized header keys. Scanning stops at 4 or at the end of the
                    // file, and the file is listed only with exactly 4. FileVersion counts only
                    // when it is "2.3". For example, a file with FileVersion=2.2 plus Language,
                    // LanguageID and Font reaches 3 and is left out. A repeated key counts again.
                    int CanBeAdd = 0;

                    LangInfo langinfo = new LangInfo();

                    langinfo.FileName = Path.GetFileName(file);

                    langinfo.LCID = -1;

                    //初始化文件头
                    do {

                        string line = sr.ReadLine();

                        if (string.IsNullOrEmpty(line) == false && line.StartsWith("//") == false) {

                            string[] StrArray = line.Split('=');

                            switch (StrArray[0]) {
                                case "FileVersion": {
                                        if (StrArray[1] == "2.3") {
                                            CanBeAdd++;
                                        }
                                    } break;
                                case "Language": {
                                        langinfo.DisPlayName = StrArray[1];
                                        CanBeAdd++;
                                    } break;
                                case "LanguageID": {
                                        // int.Parse throws on a non-numeric id, and that ends
                                        // InitList for all files.
                                        langinfo.LCID = int.Parse(StrArray[1]);
                                        CanBeAdd++;
                                    } break;
                                case "Font": {
                                        langinfo.Font = StrArray[1];
                                        CanBeAdd++;
                                    } break;
                                default: {
                                        
                                    } break;
                            }
                        }
                    } while (CanBeAdd < 4 && sr.EndOfStream == false);

                    if (CanBeAdd == 4) {
                        langs.Add(langinfo);
                    }

                }

            }

            LangHelper.LangList = langs.ToArray();
        }

        private static void SetCurrentWords(string langfile) {
            var currentLang = Path.Combine(LangDir, langfile);

            if (!File.Exists(currentLang)) {
                // The error text comes from the current language's LangFileNotFind entry when one
                // is loaded, otherwise from a built-in text.
                string filenotfind = CurrentWords == null?"目标语言文件不存在":CurrentWords["LangFileNotFind"];
                throw new Exception(filenotfind);
            }

            Dictionary<string, string> _cache = new Dictionary<string, string>();

            using (StreamReader sr = new StreamReader(currentLang, Encoding.UTF8)) {

                do {
                    string text = sr.ReadLine();

                    if (String.IsNullOrEmpty(text) == false && text.StartsWith("//") == false) {
                        var strarray = text.Split('=');

                        // Lines without '=' are skipped. Only the text between the first and
                        // second '=' is kept, so "a=b=c" stores "b". Dictionary.Add throws on a
                        // repeated key, and that abandons the whole load.
                        if (strarray.Length > 1) {
                            _cache.Add(strarray[0].Trim(), strarray[1]);
                        }
                    }

                } while (sr.EndOfStream == false);
            }

            // Single throws if the file exists but is not in LangList, for example because its
            // header failed the check. This happens before CurrentWords is replaced.
            CurrentInfo = LangHelper.LangList.Single(m => m.FileName == langfile);
            CurrentWords = _cache;

            // Every successful switch rewrites language.ini, so the last language chosen is used
            // at the next start.
            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language.ini");

            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding("gb2312"))) {
                sw.WriteLine(LangHelper.CurrentInfo.FileName);
                sw.Write("2.3");
                sw.Close();
            }
        }
    }

    /// <summary>
    /// Header data of one language file, filled in by InitList.
    /// </summary>
    public class LangInfo
    {
        public string FileName { get; set; }

        public string DisPlayName { get; set; }

        public int LCID { get; set; }

        public string Font { get; set; }
    }
}
