/*
 * Implements a Box storage account on the Box.V2 SDK by building a BoxClient from an OAuth2 token
 * looked up through the GUID held in ID. Each SDK call is awaited through TaskWaiting with a
 * 15-second limit, and each failure is turned by SetLoginError into LastErrorMessage. New tokens,
 * from TokenRefresh or from the SDK's own refresh, are saved to OAuth2TokenManager and announced
 * through OnRefreshAccountInfo. CheckToken later replaces a caller's client whose token differs
 * from the stored one. Backup settings live in ExtData, and name helpers reject or strip
 * characters the pattern forbids.
 */
using Box.V2;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Converter;
using Box.V2.Exceptions;
using Box.V2.Models;
using Box.V2.Request;
using Box.V2.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace CalmeLix
{
    [Serializable]
    public class BoxAccount : IAccount
    {
        public AccountTypes Type { get; private set; } = AccountTypes.Box;
        public string AccountTitle => Type.DisplayName();
        public string ID { get; set; } = "";
        public string IDTitle { get => ""; }
        public string Key { get; set; } = "";
        public string KeyTitle { get => ""; }
        public string TargetName { get; set; } = "";     //バックアップ先フォルダー
        public string TargetNameTitle { get => "バックアップ先フォルダー"; }
        public string RootPrifix { get; set; } = "";
        public string RootTitle { get => "フォルダー"; }

        public int IDMaxLength { get => 0; }
        public int KeyMaxLength { get => 0; }
        public int TargetNameMaxLength { get => 255; }   //フォルダー名は１字上限255字

        public string ExtData { get; set; }      //追加データはKey=Valueをタブ区切りで並べたフォーマットで入力
        public string LastErrorMessage { get => _LastErrorMessage; }
        /// <summary>
        /// As a NonSerialized field it is not restored on deserialization, so it stays null there
        /// until a method of this class assigns it.
        /// </summary>
        [NonSerialized]
        private string _LastErrorMessage = "";

        /// <summary>
        /// Static, so one lock is shared by every instance; ExceptionDump holds it while writing
        /// the outermost exception's lines.
        /// </summary>
        private static object Lockobj = new object();       //ロック用オブジェクト

        //アクセストークンのGUID
        public Guid? TokenGuid { get => string.IsNullOrEmpty(ID) ? (Guid?)null : new Guid(ID); set { ID = value == null ? "" : value.ToString(); } }

        /// <summary>
        /// Shared by all Box accounts; CreateBoxClient returns null while either value is empty, so
        /// both must be set before any login.
        /// </summary>
        public static string ClientID { get; set; } = "";
        public static string ClientSecret { get; set; } = "";

        [field: NonSerialized]  // リリースでは InvalidOperationException が発生するので対策入れた
        public event EventHandler<RefreshAccountInfoEventArgs> OnRefreshAccountInfo;

        public bool IsIgnoreCase { get { return true; } }
        public bool IsUseMaintenance { get { return false; } }

        public BoxAccount() { }
        /// <summary>
        /// Copies only the stored settings; event subscribers and the last error text are not taken
        /// from src.
        /// </summary>
        public BoxAccount(IAccount src)
        {
            TargetName = src.TargetName;
            ID = src.ID;
            Key = src.Key;
            ExtData = src.ExtData;
            RootPrifix = src.RootPrifix;
        }

        /// <summary>
        /// Limit used for every Box request in this class, compared as 15 * 1000 = 15000 ms of
        /// stopwatch time.
        /// </summary>
        private const int TimeOutSeconds = 15;
        // タイムアウト(timeout秒)付きタスク待機メソッド
        // task==タスク, timeout==タイムアウト時間(秒)
        private void TaskWaiting(Task task, int timeout = 0, CancellationTokenSource cancel = null)
        {
            // Polls in 100 ms slices, so the timeout is checked only between slices; with timeout
            // 0 the stopwatch never starts and the loop waits until the task ends. A faulted task
            // makes Wait throw AggregateException, and a cancelled token makes Wait throw
            // OperationCanceledException; both reach the caller.
            Stopwatch stopwatch = new Stopwatch();
            if (timeout > 0) stopwatch.Start();
            if (cancel == null)
            {
                while (!task.Wait(100))
                {
                    if (timeout > 0 && stopwatch.ElapsedMilliseconds >= timeout * 1000) throw new TimeoutException("タイムアウトしました。");
                };
            }
            else
            {
                while (!(task.Wait(100, cancel.Token)))
                {
                    if (timeout > 0 && stopwatch.ElapsedMilliseconds >= timeout * 1000) throw new TimeoutException("タイムアウトしました。");
                };
            }
        }

        /// <summary>
        /// Builds a one-off AuthRepository around a session made from the stored token pair and
        /// asks Box for new tokens. It saves them under TokenGuid, then raises OnRefreshAccountInfo
        /// with the saved entry. Returns false when no token is stored or any step throws, leaving
        /// the reason in LastErrorMessage.
        /// </summary>
        public bool TokenRefresh()
        {
            try
            {
                var httpClient = new BoxService(new HttpRequestHandler());
                var config = new BoxConfig(ClientID, ClientSecret, null);
                var converter = new BoxJsonConverter();

                var token = GetOAuth2Token(false);
                if (token != null)
                {
                    // The 3600-second lifetime is a fixed value given to the SDK session, not one
                    // read from the stored token.
                    var session = new OAuthSession(token.Value.AccessToken, token.Value.RefreshToken, 3600, "bearer");
                    var asyncRepo = new AuthRepository(config, httpClient, converter, session);
                    var tsk = asyncRepo.RefreshAccessTokenAsync(token.Value.AccessToken);

                    TaskWaiting(tsk, TimeOutSeconds);

                    // tsk.Result is safe to read here because TaskWaiting returns only after the
                    // task has completed.
                    var gid = TokenGuid.Value;
                    Functions.DebugLog($"トークン更新(手動)\tguid : {gid} / {token.Value.AccessToken} → {tsk.Result.AccessToken}", "*" + DateTime.Now.ToString() + "\t");
                    var latest = OAuth2TokenManager.UpdateEntry(gid, new OAuth2Token(tsk.Result.AccessToken, tsk.Result.RefreshToken));

                    OnRefreshAccountInfo?.Invoke(this, new RefreshAccountInfoEventArgs(latest));

                    //BoxClientへの反映は次回使用時に行う

                    return true;
                }
            }
            catch (Exception ex)
            {
                SetLoginError(ex, "BoxAccount.TokenRefresh");
            }

            return false;
        }


        /// <summary>
        /// Reads the token with isUpdateAccessTime true. Returns null when no token is stored or a
        /// client credential is empty. The SessionAuthenticated hook makes refreshes done inside
        /// the SDK persist through OnSessionAuthenticated.
        /// </summary>
        private BoxClient CreateBoxClient()
        {
            var token = GetOAuth2Token(true);
            if (token == null) return null;
            if (string.IsNullOrEmpty(ClientID) || string.IsNullOrEmpty(ClientSecret)) return null;
            Functions.DebugLog($"Guid : {TokenGuid}\tAccessToken {token.Value.AccessTokenDisplayText}", "");
            var boxClient = new BoxClient(new BoxConfig(ClientID, ClientSecret), new OAuthSession(token.Value.AccessToken, token.Value.RefreshToken, 3600, "bearer"));
            boxClient.Auth.SessionAuthenticated += OnSessionAuthenticated;
            return boxClient;
        }

        /// <summary>
        /// When the client's session token differs from the stored one, for example after
        /// TokenRefresh, the caller's reference is replaced by a client built from the stored pair.
        /// The lock keeps two callers on this instance from rebuilding at once, and the new client
        /// can be null when CreateBoxClient lacks a token or credentials.
        /// </summary>
        public void CheckToken(ref object client)
        {
            lock (this)
            {
                if (((BoxClient)client).Auth.Session.AccessToken != GetOAuth2Token(false).Value.AccessToken)
                {
                    Functions.DebugLog($"!!!!!!-------Box Client 更新");
                    // 更新作業
                    client = CreateBoxClient();
                }
            }
        }

        /// <summary>
        /// Returns the client only after the root request succeeds. On missing data, a timeout or
        /// an SDK error it returns null with LastErrorMessage set.
        /// </summary>
        public object LoginUI()
        {
            BoxClient boxClient = null;
            try
            {
                boxClient = CreateBoxClient();
                if (boxClient == null)
                {
                    _LastErrorMessage = "アカウント認証に必要な情報がありません。";
                    return null;
                }

                //トークンが有効かチェックするためにとりあえずルートのフォルダを一つ取得する
                var fields = new List<string> { "name" };
                var tsk = boxClient.FoldersManager.GetInformationAsync("0", fields);
                TaskWaiting(tsk, TimeOutSeconds);
            }
            catch (Exception ex)
            {
                SetLoginError(ex, "BoxAccount.LoginUI");
                boxClient = null;
            }
            return boxClient;
        }

        /// <summary>
        /// When listRoots is given, listing the root serves as the check, and only entries of type
        /// folder are appended to listRoots.
        /// </summary>
        public object LoginUI(List<string> listRoots)
        {
            BoxClient boxClient = null;
            try
            {
                boxClient = CreateBoxClient();
                if (boxClient == null)
                {
                    _LastErrorMessage = "アカウント認証に必要な情報がありません。";
                    return null;
                }

                var fields = new List<string> { "name" };
                if (listRoots != null)
                {
                    const int LimitNum = 100;
                    // Pages of up to 100 entries are fetched until an empty page returns. With 230
                    // items the offsets are 0, 100, 200 and 230, and the last page is empty.
                    int offset = 0;
                    while (true)
                    {
                        var tsk = boxClient.FoldersManager.GetFolderItemsAsync("0", LimitNum, offset, fields);
                        TaskWaiting(tsk, TimeOutSeconds);
                        BoxCollection<BoxItem> items = tsk.Result;
                        if (items.Entries.Count == 0) break;
                        items.Entries.ForEach(x => { if (x.Type == "folder") listRoots.Add(x.Name); });
                        offset += items.Entries.Count;
                    }
                }
                else
                {
                    var tsk = boxClient.FoldersManager.GetInformationAsync("0", fields);
                    TaskWaiting(tsk, TimeOutSeconds);
                }
            }
            catch (Exception ex)
            {
                // SetLoginError sets a general message first, and the checks below replace it when
                // a Box error appears anywhere in the chain. The session-invalidated test comes
                // first because that exception is also a BoxException and would otherwise get the
                // folder text.
                SetLoginError(ex, "BoxAccount.LoginUI");
                // Also found inside the AggregateException that Task.Wait wraps it in.
                if (FindInnerException(ex, typeof(BoxSessionInvalidatedException)) != null)
                {
                    _LastErrorMessage = "無効なアカウント認証情報です。もう一度認証を行ってください。";
                } else if (FindInnerException(ex, typeof(BoxException)) != null)
                {
                    if (listRoots != null)
                        _LastErrorMessage = "フォルダー一覧取得に失敗しました。";
                    else
                        _LastErrorMessage = "フォルダー情報取得に失敗しました。";
                }
                boxClient = null;
            }
            return boxClient;
        }

        /// <summary>
        /// Unlike LoginUI, the wait honours cancel. Cancelling surfaces as
        /// OperationCanceledException, which matches none of SetLoginError's known types and so
        /// gets its unexpected-error text.
        /// </summary>
        public object Login(CancellationTokenSource cancel)
        {
            BoxClient boxClient = null;
            try
            {
                boxClient = CreateBoxClient();

                var fields = new List<string> { "name" };
                var tsk = boxClient.FoldersManager.GetInformationAsync("0", fields);
                TaskWaiting(tsk, TimeOutSeconds, cancel);
            }
            catch (Exception ex)
            {
                SetLoginError(ex, "BoxAccount.Login");
                boxClient = null;
            }
            return boxClient;
        }

        public async Task<object> LoginAsync(CancellationTokenSource cancel)
        {
            BoxClient boxClient = null;

            await Task.Run(() =>
            {
                Thread.Sleep(0);
            });

            return boxClient;
        }

        /// <summary>
        /// Box例外処理
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="title">null以外の時、メッセージを出力しない。スタックトレースを省略する</param>
        private void SetLoginError(Exception ex, string title, [CallerLineNumber] int line = 0, [CallerMemberName] string name = "", [CallerFilePath] string path = "")
        {
            // A non-null title marks the top-level call. The whole chain is dumped to the trace
            // log and the message cleared, so the branches below start from empty.
            if (title != null)
            {
                ExceptionDump(title, ex, "", line, name, path);
                _LastErrorMessage = "";
                Functions.DebugLog("-------------", "SetLoginError type");
            }

            // Reached at the end of the recursion; an earlier level's message is kept, and only an
            // empty one is replaced.
            if (ex == null)
            {
                if (_LastErrorMessage.Length == 0) _LastErrorMessage = "不明な例外発生";
                return;
            }
            
            Functions.DebugLog(ex.GetType().ToString(), "SetLoginError type");

            // Types are compared exactly, so subclasses and the AggregateException from Task.Wait
            // fall through to the generic text. For example, an AggregateException wrapping a
            // BoxException first gets the wrapper's message, and the recursive call then
            // overwrites it with the status code and message.
            if (ex.GetType() == typeof(System.Net.WebException))
            {
                _LastErrorMessage = ("応答有りませんでした。");
                return;
            }
            
            if (ex.GetType() == typeof(TimeoutException))
            {
                _LastErrorMessage = ("応答有りませんでした。");
                return;
            }

            if (ex.GetType() == typeof(BoxException))
            {
                var be = (BoxException)ex;
                _LastErrorMessage = GetExceptionText(be);
                return;
            }

            if (ex.GetType() == typeof(BoxSessionInvalidatedException))
            {
                var be = (BoxException)ex;
                _LastErrorMessage = GetExceptionText(be);
                return;
            }

            // The recursion rewrites this text for every unrecognised inner exception. The
            // innermost unrecognised message wins unless a known type is met first.
            _LastErrorMessage = "想定外のエラーが起こりました。（エラー＝" + ex.Message + "）";
            SetLoginError(ex.InnerException, null);
        }

        /// <summary>
        /// InnerExceptionで特定の例外タイプを再帰検査する
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="checkExceptionType"></param>
        /// <returns>特定の例外 or null</returns>
        public static Exception FindInnerException(Exception ex, Type checkExceptionType)
        {
            // Returns the first exception down the InnerException chain whose type equals
            // checkExceptionType or derives from it. Only the single InnerException link is
            // followed, so AggregateException entries after the first are not searched.
            if (ex == null) return null;
            if (ex.GetType() == checkExceptionType) return ex;
            if (ex.GetType().IsSubclassOf(checkExceptionType)) return ex;

            return FindInnerException(ex.InnerException, checkExceptionType);
        }

        /// <summary>
        /// Only drops the caller's reference; nothing is sent to Box and the stored tokens stay as
        /// they are.
        /// </summary>
        public void Logout(ref object obj)
        {
            obj = null;
        }


        /// <summary>
        /// Creates a folder named root directly under Box root "0" and reports whether the request
        /// finished within the timeout without throwing. On failure the message also goes to the
        /// trace log.
        /// </summary>
        public bool CreateRoot(string root, string createBucketRegion = "")
        {
            bool success = true;
            try
            {
                var boxClient = CreateBoxClient();
                //レスポンスを取得したい属性群を指定します。(レスポンスの効率化のため)
                var fields = new List<string> { "name" };
                var folderParam = new BoxFolderRequest { Name = root, Parent = new BoxRequestEntity() { Id = "0" } };
                var tsk = boxClient.FoldersManager.CreateAsync(folderParam, fields);
                TaskWaiting(tsk, TimeOutSeconds);

                success = true;

            }
            catch (Exception ex)
            {
                SetLoginError(ex, "BoxAccount.CreateRoot");
                Functions.TraceLog(_LastErrorMessage, "BoxAccount.CreateRoot");
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Called by the SDK when it renews the session itself. The new pair is saved and announced
        /// like a manual refresh, and only the first five characters of the new token are logged.
        /// </summary>
        private void OnSessionAuthenticated(object sender, SessionAuthenticatedEventArgs param)
        {
            //更新が必要になったときに行われる
            var gid = TokenGuid.Value;

            var token = OAuth2TokenManager.GetEntry(gid);
            Functions.DebugLog($"トークン更新 guid : {gid}" + "\t" + (token.Value.AccessTokenDisplayText) + " → " + (param.Session.AccessToken.Substring(0, 5)) + "....");
            var latest = OAuth2TokenManager.UpdateEntry(gid, new OAuth2Token(param.Session.AccessToken, param.Session.RefreshToken));

            OnRefreshAccountInfo?.Invoke(this, new RefreshAccountInfoEventArgs(latest));
        }

        /// <summary>
        /// Box固有の例外処理
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public string GetExceptionText(BoxException ex)
        {
            // StatusCode is printed by its enum name, so a 404 with message m yields "NotFound", a
            // line break, then " (m)".
            Functions.DebugLog($"GetExceptionText {ex.Message} / Status:({ex.StatusCode.ToString()})");

            return ex.StatusCode.ToString() + "\n (" + ex.Message + ")";
        }

        /// <summary>
        /// Exception情報のトレース表示
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="prifixspace"></param>
        /// <returns></returns>
        public static void ExceptionDump(string title, Exception ex, string prifixspace = "", int line = 0, string name = "", string path = "")
        {
            // Writes one level of the chain. The header and the caller's file, member and line
            // appear only at the outermost level, where prifixspace is empty.
            void dumpfunc()
            {
                if (prifixspace.Length == 0)
                {
                    Functions.TraceLog("-------------例外発生-------------\t" + title);
                    if (path.Length > 0) Functions.TraceLog($"{Path.GetFileName(path)}\t{name}\t{line}");
                }
                Functions.TraceLog(prifixspace + "Exception Type : " + ex.GetType().ToString());
                Functions.TraceLog(prifixspace + "Exception Message : " + ex.Message);
                // X8 prints all 32 bits as eight hex digits, so an HResult of -1 appears as
                // 0xFFFFFFFF.
                Functions.TraceLog(prifixspace + "HResult : 0x" + ex.HResult.ToString("X8"));

                if (ex.GetType() == typeof(BoxException) || ex.GetType().IsSubclassOf(typeof(BoxException)))
                {
                    var be = (BoxException)ex;
                    Functions.TraceLog(prifixspace + "StatusCode : " + be.StatusCode.ToString());
                    if (be.Error != null)
                    {
                        Functions.TraceLog(prifixspace + "Error.Message : " + be.Error.Message);
                        Functions.TraceLog(prifixspace + "Error.Status : " + be.Error.Status);
                        Functions.TraceLog(prifixspace + "Error.Code : " + be.Error.Code);
                        Functions.TraceLog(prifixspace + "Error.Name : " + be.Error.Name);
                        Functions.TraceLog(prifixspace + "Error.Description : " + be.Error.Description);
                    }
                }
            }
            // The null check ends the recursion. Each deeper level is indented four more spaces,
            // so the third exception in the chain gets eight.
            if (ex == null) return;

            if (prifixspace.Length == 0)
            {
                lock (Lockobj)
                {
                    dumpfunc();
                }
            }
            else
            {
                dumpfunc();
            }

            ExceptionDump(title, ex.InnerException, prifixspace + "    ");
        }

        /// <summary>
        /// ID must hold a GUID string; an empty or malformed ID makes new Guid throw
        /// FormatException, which the login methods' catch blocks report.
        /// </summary>
        private OAuth2Token? GetOAuth2Token(bool isUpdateAccessTime)
        {
            return OAuth2TokenManager.GetEntry(new Guid(ID), isUpdateAccessTime);
        }

        /// <summary>
        /// Writes the form GetExtDataItem reads, so a folder name containing a tab or '=' is not
        /// read back as one value. Example: Upload, NAS, "docs" gives
        /// "Direction=Upload\tPriority=NAS\tFolderName=docs".
        /// </summary>
        public void SetExtData(BackupDirection dir, BackupDirPriority pri, string foldername)
        {
            ExtData = $"{Ext_Direction}={dir}\t" +
                $"{Ext_Priority}={pri}\t" +
                $"{Ext_FolderName}={foldername}";
        }

        public const string Ext_Direction = "Direction";
        public BackupDirection BackupDirection
        {
            get
            {
                // Enum.Parse ignores case here. When ExtData lacks the key, the null value makes
                // Enum.Parse throw ArgumentNullException, so SetExtData must have run first.
                var val = Account.GetExtDataItem(ExtData, Ext_Direction);
                return (BackupDirection)Enum.Parse(typeof(BackupDirection), val, true);
            }
        }
        public const string Ext_Priority = "Priority";
        public BackupDirPriority BackupDirPriority
        {                                                //Box同期優先度
            get
            {
                // Parsed like BackupDirection, and it throws the same way when the Priority pair
                // is missing.
                var val = Account.GetExtDataItem(ExtData, Ext_Priority);
                return (BackupDirPriority)Enum.Parse(typeof(BackupDirPriority), val, true);
            }
        }
        public static string DisplayName(BackupDirPriority pri)
        {
            // Every value other than NAS gets the Box-priority text.
            if (pri == BackupDirPriority.NAS) return "NAS優先";
            return "Box優先";
        }

        public const string Ext_FolderName = "FolderName";

        //フォルダ/ファイル名不正文字
        //ファイル　\ / : * ? " < > | 制御文字 4バイト文字(U+010000以降)  行の先頭、末尾  . .. も不可
        //フォルダ　ファイルと同様
        static string IlligalFileNameCodePattern = @"[\x00-\x1F\u007F-\u00A0\u00AD\uFFF0-\uFFFF\\/:\*?""<>|]|^(\x20)|(\x20)$|^(\x2E)$|^(\x2E\x2E)$";
        /// <summary>
        /// Besides the listed characters, it matches a leading or trailing space and a whole name
        /// of "." or "..". Surrogate code units are outside the character class, which is why
        /// 4-byte characters are checked separately.
        /// </summary>
        static string IlligalFolderNameCodePattern = @"[\x00-\x1F\u007F-\u00A0\u00AD\uFFF0-\uFFFF\\/:\*?""<>|]|^(\x20)|(\x20)$|^(\x2E)$|^(\x2E\x2E)$";

        // 制御文字はboxへのファイル送信は不可
        //    制御文字でNGファイルを弾けばＯＫ（U+0000から始まり、001Fで終わる）
        public bool CheckIlligalFileNameCode(string name)
        {
            // Any character outside the Basic Multilingual Plane makes the name invalid before the
            // regex runs.
            if (Check4ByteUnicode(name)) return true;

            return Regex.IsMatch(name, IlligalFileNameCodePattern, RegexOptions.Singleline);
        }

        public string ReplaceIlligalFileNameCode(string name)
        {
            // Example: "a:b?.txt" becomes "ab.txt". A name that is exactly ".." becomes empty, so
            // the result can be an empty string.
            name = Replace4ByteUnicode(name);
            return Regex.Replace(name, IlligalFileNameCodePattern, "");
        }

        public bool CheckIlligalFolderNameCode(string name)
        {
            if (Check4ByteUnicode(name)) return true;

            return Regex.IsMatch(name, IlligalFolderNameCodePattern, RegexOptions.Singleline);
        }

        public string ReplaceIlligalFolderNameCode(string name)
        {
            name = Replace4ByteUnicode(name);
            return Regex.Replace(name, IlligalFolderNameCodePattern, "");
        }

        /// <summary>
        /// Tests each adjacent pair of UTF-16 code units. Strings shorter than two characters never
        /// enter the loop and return false.
        /// </summary>
        public bool Check4ByteUnicode(string name)
        {
            for (var idx = 0; idx < (name.Length - 1); idx++)
            {
                if (char.IsSurrogatePair(name[idx], name[idx + 1])) return true;
            }
            return false;
        }

        public string Replace4ByteUnicode(string name)
        {
            // Records both positions of every surrogate pair found.
            var pos = new List<int>();
            for (var idx = 0; idx < (name.Length - 1); idx++)
            {
                if (char.IsSurrogatePair(name[idx], name[idx + 1]))
                {
                    pos.Add(idx);
                    pos.Add(idx + 1);
                }
            }

            //ソート  後ろから削除する
            pos.Sort((a, b) => b - a);

            // Positions are removed from highest to lowest so earlier indexes stay valid. For "a",
            // one surrogate pair, then "b", it collects 1 and 2, removes 2 then 1, and yields
            // "ab".
            foreach (var idx in pos)
            {
                name = name.Remove(idx, 1);
            }
            return name;
        }
    }
}
