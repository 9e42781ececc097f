// Stand-in for UnityEngine.SystemInfo and UnityEngine.Screen (Unity is not here): a device id kept in a
// file of the data folder (stable per folder), the machine name, a screen size that is a setting.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "DeviceId.txt");
                if (File.Exists(path)) return File.ReadAllText(path).Trim();
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, id);
                return id;
            }
        }
    }

    public static class Screen
    {
        public static int width => Engine.ScreenWidth;
        public static int height => Engine.ScreenHeight;
    }
}
