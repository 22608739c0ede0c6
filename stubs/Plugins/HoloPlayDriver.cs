// Stand-in for the HoloPlay driver (the Looking Glass device service, not here): answers the calibration state as JSON,
// made from the settings HOLOPLAY_DEVICE ("hardwareVersion[,state[,WxH]]", unset = no device, "nodriver" = no answer)
// and HOLOPLAY_ERROR (n).
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace HoloPlay
{
    public static class Driver
    {
        // e.g. {"error":0,"devices":[{"state":"ok","hardwareVersion":"pro","calibration":{"screenW":{"value":1536},"screenH":{"value":2048}}}]}
        public static string GetCalibrationState()
        {
            int error;
            int.TryParse(Environment.GetEnvironmentVariable("HOLOPLAY_ERROR"), out error);
            var devices = new List<object>();
            string setting = Environment.GetEnvironmentVariable("HOLOPLAY_DEVICE");
            if (setting == "nodriver")
            {
                return string.Empty;
            }
            if (error == 0 && !string.IsNullOrWhiteSpace(setting))
            {
                string[] parts = setting.Split(',');
                string hardwareVersion = parts[0].Trim();
                string state = parts.Length > 1 && parts[1].Trim() != "" ? parts[1].Trim() : "ok";
                int w = hardwareVersion == "pro" ? 1536 : 2560, h = hardwareVersion == "pro" ? 2048 : 1600;
                if (parts.Length > 2)
                {
                    string[] size = parts[2].Trim().Split('x', 'X');
                    if (size.Length == 2) { int.TryParse(size[0], out w); int.TryParse(size[1], out h); }
                }
                var device = new Dictionary<string, object> { { "state", state }, { "hardwareVersion", hardwareVersion } };
                if (state != "nocalibration")
                {
                    device["calibration"] = new Dictionary<string, object> {
                        { "screenW", new Dictionary<string, int> { { "value", w } } },
                        { "screenH", new Dictionary<string, int> { { "value", h } } } };
                }
                devices.Add(device);
            }
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "error", error }, { "devices", devices } });
        }
    }
}
