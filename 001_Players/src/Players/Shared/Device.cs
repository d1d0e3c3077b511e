using System;
using System.Threading.Tasks;
using Android.App;
using Players.Shared.Api;

namespace Players.Shared
{
    /// <summary>
    /// This player as the server knows it.
    /// </summary>
    public static class Device
    {
        public static string Version => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

        public static string DefaultName => Environment.MachineName;

        /// <summary>
        /// Registers under the given or stored name and uid; a new uid is made and stored when
        /// none is.
        /// </summary>
        public static async Task<RegisterDeviceResponse> RegisterDevice(string deviceName = null, string uid = null)
        {
            if (string.IsNullOrWhiteSpace(uid))
                uid = string.IsNullOrWhiteSpace(Settings.Default.UID) ? Guid.NewGuid().ToString() : Settings.Default.UID;

            if (string.IsNullOrWhiteSpace(Settings.Default.UID))
            {
                Settings.Default.UID = uid;
                Settings.Default.Save();
            }

            return await DataProvider.RegisterDeviceAsync(new RegisterDeviceRequest
            {
                Name = deviceName ?? Settings.Default.DeviceName,
                Uid = uid,
                Platform = DevicePlatform.Android,
                PlayerVersion = Version
            });
        }
    }
}
