/*
 * Static values shared across the client, such as the connect mode that JobSettingHelper checks
 * before it talks to the device.
 */
using D07.Client.UI;

namespace D07.Client.Helpers
{
    class SharedValueHelper
    {
        internal static bool NoMapSensor { get; set; }

        internal static ConnictModes ConnictMode { get; set; }

        internal static bool? KeySwitchState { get; set; }

        internal static string Password { get; set; }
    }
}
