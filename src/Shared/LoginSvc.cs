/*
 * Wraps a single HttpClient whose relative paths resolve against the server URL. Each method sends
 * one request and catches every exception, including timeouts and bad JSON, then returns a
 * fallback value. Callers therefore test the result for null, empty or false, never catch
 * exceptions.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Shared
{
    /// <summary>
    /// Client of the product's web server. Failures never throw out: they come back as false, null or empty.
    /// </summary>
    public class LoginSvc
    {
        private readonly HttpClient _http;

        public LoginSvc(string serverUrl)
        {
            // Relative paths such as "ping" replace the last path segment of BaseAddress, so
            // serverUrl needs a trailing slash to keep its path. A request that runs past 3
            // seconds throws and falls into the catch.
            _http = new HttpClient { BaseAddress = new Uri(serverUrl), Timeout = TimeSpan.FromSeconds(3) };
        }

        public async Task<bool> PingSrv()
        {
            // Any non-2xx status and any network failure both give false.
            try { return (await _http.GetAsync("ping")).IsSuccessStatusCode; }
            catch { return false; }
        }

        public async Task<DateTime?> GetUtcTime()
        {
            // A time without an offset deserializes as Unspecified, and ToUniversalTime then
            // treats it as local time.
            try { return JsonConvert.DeserializeObject<DateTime>(await _http.GetStringAsync("time")).ToUniversalTime(); }
            catch { return null; }
        }

        public async Task<UserInfoData> GetAppLinks()
        {
            // A body of JSON null gives an empty UserInfoData, the same as a failure.
            try { return JsonConvert.DeserializeObject<UserInfoData>(await _http.GetStringAsync("app-links")) ?? new UserInfoData(); }
            catch { return new UserInfoData(); }
        }

        /// <summary>The key's body as sent (a quoted JSON string); empty when the server can't be reached.</summary>
        public async Task<string> GetArcGisKey()
        {
            // GetStringAsync throws on a non-success status, so such replies also give an empty
            // string.
            try { return await _http.GetStringAsync("arcgis-key"); }
            catch { return string.Empty; }
        }

        public async Task<(string id, string passHash, bool isConnected)> AuthorizeOnSite(string email, string password)
        {
            try
            {
                var body = new StringContent(JsonConvert.SerializeObject(new { Email = email, Password = password }), Encoding.UTF8, "application/json");
                var response = await _http.PostAsync("auth", body);
                // isConnected is false both when the server rejects the credentials and when it
                // can't be reached.
                if (!response.IsSuccessStatusCode) return (null, null, false);
                var user = JsonConvert.DeserializeObject<UserSettingsData>(await response.Content.ReadAsStringAsync());
                // If the body deserializes to null, reading user.Id throws and the catch returns
                // (null, null, false).
                return (user.Id, user.PassHash, true);
            }
            catch { return (null, null, false); }
        }

        /// <summary>The user's e-mail, or null when the id and hash match no user.</summary>
        public async Task<string> GetUserInfo(string id, string passHash)
        {
            try
            {
                // A null id or hash is sent as an empty value, and both values are URL-escaped.
                var response = await _http.GetAsync($"user-info?id={Uri.EscapeDataString(id ?? "")}&passHash={Uri.EscapeDataString(passHash ?? "")}");
                if (!response.IsSuccessStatusCode) return null;
                return JsonConvert.DeserializeObject<UserInfoData>(await response.Content.ReadAsStringAsync())?.Email;
            }
            catch { return null; }
        }
    }
}
