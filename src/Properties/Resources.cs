using System.IO;

namespace D07.Client.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The built-in default job settings, the XML of Resources/JobSetting.xml.
        /// </summary>
        internal static string JobSetting {
            get {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("D07.Client.Resources.JobSetting.xml"))
                using (var reader = new StreamReader(stream)) {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
