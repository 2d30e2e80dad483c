using D07.Devices;

namespace D07.Client.UI
{
    static class UICommon
    {
        /// <summary>
        /// Releases what the windows leave open when the program ends.
        /// </summary>
        public static void Clear() {
            DeviceController.Instence.Disconnect();
        }
    }
}
