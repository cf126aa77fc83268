using Microsoft.Win32;
using Newtonsoft.Json;

namespace Mivoto
{
    /// <summary>
    /// Values kept between runs (the last domain, account and password of the login, the refresh
    /// token, the auto-mount options): strings under HKCU\Software\Syvidor Inc.\Mivoto, which
    /// Mono keeps in its registry files (~/.mono/registry).
    /// </summary>
    public static class PSt
    {
        private const string Key = @"Software\Syvidor Inc.\Mivoto";

        public static string Gets(string name, string defaultValue)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Key))
                return key?.GetValue(name) as string ?? defaultValue;
        }

        public static void Sets(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue(name, value ?? "");
        }

        /// <summary>
        /// A value kept as JSON; a missing or unreadable one gives a new T.
        /// </summary>
        public static T LoadJsonOrCreateDefault<T>(string name) where T : new()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Gets(name, "")) ?? new T();
            }
            catch (JsonException)
            {
                return new T();
            }
        }

        public static void SaveJson<T>(string name, T value)
        {
            Sets(name, JsonConvert.SerializeObject(value));
        }
    }
}
