/*
 * Pipeline stage that chooses between a saved login and the trial flow. Its constructor opens a
 * SQLite database file under the persistent data path with a Trial table holding one encrypted
 * trial start time. With a saved password hash and DoNotCheckLocalHash false, it goes straight to
 * the next stage. Otherwise it starts a 14-day trial on first run, checks that the database record
 * matches the copy in UserHolder.UserSettings, and shows the days left or an expired screen.
 * Subscribed continue, submit-login and payment messages lead to the ArcGIS check, the sign-in
 * stage or the next stage.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MVC.Login.Messages;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;
using SQLite;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MVC.Login.Pipelines
{
    /// <summary>
    /// One row of the Trial table. SaveTrialAsync deletes every row before inserting, so the table
    /// holds at most one.
    /// </summary>
    [Table("Trial")]
    public class TrialRecord
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Column("EncryptedData")]
        public string EncryptedData { get; set; }
    }
    
    public class GetLocalHashStage : IPipelineStage
    {
        private LaunchBootstrap _view;
        private ConnectView _connectView;
        private IPipelineStage _next;
        private CheckArcgisStage _checkArcgisStage;
        private IPipelineStage _authStage;
        private LoginSvc _loginSvc;
        private readonly string _dbPath;
        /// <summary>
        /// CheckArcgisStage sets this to true on a StartOverMsg, which forces the trial path even
        /// when a password hash is saved.
        /// </summary>
        public bool DoNotCheckLocalHash = false;

        public GetLocalHashStage(LoginSvc loginSvc, LaunchBootstrap view, ConnectView connectView, GetUserInfoStage getUserInfoStage, CheckArcgisStage checkArcgisStage, AuthorizeOnSiteAndSavePassStage authorizeOnSiteStage)
        {
            _view = view;
            _connectView = connectView;
            _next = getUserInfoStage;
            _checkArcgisStage = checkArcgisStage;
            _authStage = authorizeOnSiteStage;
            _loginSvc = loginSvc;
            // persistentDataPath stays the same across launches of the app on a platform, so the
            // same file is reopened each time.
            _dbPath = System.IO.Path.Combine(Application.persistentDataPath, "help_users_desk.db");
            EnsureDatabaseAndTable();
        }
        
        private void EnsureDatabaseAndTable()
        {
            using var conn = new SQLiteConnection(_dbPath);
            conn.CreateTable<TrialRecord>(); // создаст таблицу, если её нет
        }

        public async Task Run()
        {
            // All three subscriptions are made before the first await, so messages arriving during
            // the time requests are handled. Unsub removes only the ContinueAnywayMsg handler.
            Dispatcher.Default.Sub<ContinueAnywayMsg>(OnContinueAnyway);
            Dispatcher.Default.Sub<SubmitLoginMsg>(OnSubmitLogin);
            Dispatcher.Default.Sub<PaymentDoneMsg>(OnPaymentDone);
            Debug.Log($"стадия {GetType()}");
            var sw = Stopwatch.StartNew();
            
            // This first time value is only logged; the trial branch requests the time again.
            var utcNow = await _loginSvc.GetUtcTime();
            
            Debug.LogError(utcNow);

            if (DoNotCheckLocalHash || string.IsNullOrWhiteSpace(UserHolder.UserSettings.PassHash))
            {
                var trialStartTime = await GetStoredUtcTimeAsync();
                var utcTime = await _loginSvc.GetUtcTime();
                // Encrypted data exists but could not be decrypted or parsed as a date. The stored
                // trial is then rejected with the 404 screen.
                if (trialStartTime == null && !string.IsNullOrEmpty(await GetEncryptedTrialAsync()))
                {
                    _connectView.ShowOrHiddeSpinner(false);
                    _connectView.SetButtonsEnables(false);
                    _connectView.Hide();
                    _view.Show404();
                    return;
                }

                if (trialStartTime == null)
                {
                    // Quote characters are stripped from the returned key, so a response of
                    // "\"abc\"" becomes abc. Replace throws if GetArcGisKey returns null.
                    UserHolder.UserInfo.ArcGisKey = await _loginSvc.GetArcGisKey();
                    UserHolder.UserInfo.ArcGisKey = UserHolder.UserInfo.ArcGisKey.Replace("\"", "");
                    // The start time is written in a format ending in Z, which
                    // GetStoredUtcTimeAsync reads back as UTC through RoundtripKind.
                    if (utcTime != null)
                    {
                        var value = utcTime.Value;
                        var dateTime = value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                        var encrypted = Encrypter.Encrypt(dateTime);
                        // The encrypted value is written both to the database and to UserSettings,
                        // and later runs require the two to be equal.
                        await SaveTrialAsync(encrypted);
                        UserHolder.UserSettings.Trial = encrypted;
                        UserHolder.Save();

                        _view.ShowTrialActivated();
                        _connectView.ShowOrHiddeSpinner(false);
                        _connectView.SetButtonsEnables(false);
                        _connectView.Hide();
                        
                        return;
                    }

                    // Reached only on a first run when the server time could not be obtained.
                    throw new Exception("Не удалось получить время сервера");
                }

                var storedTrial = UserHolder.UserSettings.Trial;
                var storedTrial1 = await GetEncryptedTrialAsync();

                // If the database copy and the UserSettings copy differ, for example because one
                // was removed or edited, the trial is rejected with the 404 screen.
                if (storedTrial != storedTrial1)
                {
                    _connectView.ShowOrHiddeSpinner(false);
                    _connectView.SetButtonsEnables(false);
                    _connectView.Hide();
                    _view.Show404();
                    return;
                }

                // Worked example: a trial started 3.5 days ago leaves 14 − 3.5 = 10.5 days, shown
                // as 10 + 1 = 11. If utcTime is null, trialLeft is null, the comparison is false
                // and the expired branch runs.
                var trial = TimeSpan.FromDays(14);
                var trialLeft = utcTime - trialStartTime;
                trialLeft = trial - trialLeft;
                Debug.LogError(trialLeft);
                if (trialLeft > TimeSpan.FromDays(0))
                {
                    _view.ShowTrialLeft(trialLeft.Value.Days + 1);
                    _connectView.ShowOrHiddeSpinner(false);
                    _connectView.SetButtonsEnables(false);
                }
                else
                {
                    _connectView.ShowOrHiddeSpinner(false);
                    // The expired screen depends on whether an email is cached in UserInfo.
                    if (string.IsNullOrWhiteSpace(UserHolder.UserInfo.Email))
                    {
                        _view.ShowTrialExpired();
                    }
                    else
                    {
                        _view.ShowTrialExpiredLogined(UserHolder.UserInfo.Email);
                    }
                }

                _connectView.Hide();

                Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
                // The trial path returns without Unsub, so the ContinueAnywayMsg handler stays
                // subscribed for the user's choice on the shown screen.
                return;
            }

            Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
            Unsub();
            await _next.Run();
        }

        /// <summary>
        /// Runs the next stage after payment; only the ContinueAnywayMsg subscription is removed.
        /// </summary>
        private async void OnPaymentDone(PaymentDoneMsg obj)
        {
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
            await _next.Run();
        }

        public void Unsub()
        {
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
        }

        private async void OnSubmitLogin(SubmitLoginMsg obj)
        {
            // The message object itself becomes the credentials that
            // AuthorizeOnSiteAndSavePassStage reads.
            CredentialsStash.Credentials = obj;
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
            // An empty email skips sign-in and goes directly to the next stage. Otherwise the
            // sign-in stage runs and continues to its own next stage on success.
            if (string.IsNullOrEmpty(CredentialsStash.Credentials.Email))
            {
                await _next.Run();
            }
            else
            {
                await _authStage.Run();
            }
        }

        /// <summary>
        /// Continuing the trial fetches a fresh ArcGIS key and moves to the map key check rather
        /// than the next stage.
        /// </summary>
        private async void OnContinueAnyway(ContinueAnywayMsg obj)
        {
            Unsub();
            UserHolder.UserInfo.ArcGisKey = await _loginSvc.GetArcGisKey();
            UserHolder.UserInfo.ArcGisKey = UserHolder.UserInfo.ArcGisKey.Replace("\"", "");
            await _checkArcgisStage.Run();
        }
        
        
        /// <summary>
        /// Runs synchronously despite the async signature, and returns null when the table is
        /// empty.
        /// </summary>
        public async Task<string> GetEncryptedTrialAsync()
        {
            using var conn = new SQLiteConnection(_dbPath);
            var record = conn.Table<TrialRecord>().FirstOrDefault();
            return record?.EncryptedData;
        }

        /// <summary>
        /// Returns null when no record exists, when decryption throws, or when the text is not a
        /// date. RoundtripKind keeps a trailing Z as a UTC kind.
        /// </summary>
        public async Task<DateTime?> GetStoredUtcTimeAsync()
        {
            string encrypted = await GetEncryptedTrialAsync();
            if (string.IsNullOrEmpty(encrypted)) return null;

            try
            {
                var decrypted = Encrypter.Decrypt(encrypted);

                if (DateTime.TryParse(decrypted, null, System.Globalization.DateTimeStyles.RoundtripKind, out var date))
                {
                    return date;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Clearing the table first keeps a single row, so FirstOrDefault in GetEncryptedTrialAsync
        /// always sees the latest value.
        /// </summary>
        public async Task SaveTrialAsync(string encrypted)
        {
            using var conn = new SQLiteConnection(_dbPath);
            conn.DeleteAll<TrialRecord>(); // Удалить старые записи

            var record = new TrialRecord
            {
                EncryptedData = encrypted
            };
            conn.Insert(record);
            
        }
    }
}
