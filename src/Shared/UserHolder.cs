/*
 * Holds the user's data in two static slots. UserSettings is read from and written to a JSON file
 * in Application.persistentDataPath by Load and Save. UserInfo is filled during launch from server
 * replies and starts empty on every Load. Stages read these slots after LaunchBootstrap calls
 * Load.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Shared
{
    public class UserSettingsData
    {
        /// <summary>
        /// The id and password hash that GetUserInfoStage sends to the server.
        /// </summary>
        public string Id;
        public string PassHash;
        public string Trial;
    }

    /// <summary>
    /// Email and ArcGisKey are filled by GetUserInfoStage; GetAppLinks returns the same shape for
    /// the version and download fields.
    /// </summary>
    public class UserInfoData
    {
        public string Email;
        public string ArcGisKey;
        public string LastAppVersionWin;
        public string LastAppVersionMac;
        public string LastAppVersionMacSil;
        public string AppDownloadPathWin;
        public string AppDownloadPathMac;
        public string AppDownloadPathMacSil;
    }

    /// <summary>
    /// UserSettings persist as JSON in the persistent data folder; UserInfo lives for one launch (Load starts it afresh).
    /// </summary>
    public static class UserHolder
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "user_settings.json");

        public static UserSettingsData UserSettings { get; private set; } = new UserSettingsData();
        public static UserInfoData UserInfo { get; private set; } = new UserInfoData();

        public static void Load()
        {
            // A missing file or one holding JSON null gives fresh settings. Malformed JSON throws
            // from JsonConvert and is not caught.
            UserSettings = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<UserSettingsData>(File.ReadAllText(FilePath)) ?? new UserSettingsData()
                : new UserSettingsData();
            // UserInfo is replaced as well, so nothing fetched earlier survives a reload.
            UserInfo = new UserInfoData();
        }

        /// <summary>
        /// The whole file is overwritten with the current UserSettings, and file errors propagate
        /// to the caller.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(UserSettings, Formatting.Indented));
    }
}
