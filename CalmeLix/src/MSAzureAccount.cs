/*
 * Connects to Azure Blob storage with shared-key credentials. Every login and CreateRoot call goes
 * through Connect, which builds a client from Config.AzureBlobEndpoint with ID as the account
 * name, runs one request, and returns the client or null. On failure, ExceptionDump writes the
 * exception chain to the trace log and GetExceptionText turns it into a user message, which is
 * left in LastErrorMessage for the caller. LoginAsync only moves Login onto the thread pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace CalmeLix
{
    /// <summary>
    /// Microsoft Azure (Blob) アカウント情報
    /// ID がストレージアカウント名、Key がアクセスキー、TargetName がコンテナー名
    /// </summary>
    [Serializable]
    public class MSAzureAccount : IAccount
    {
        /// <summary>
        /// 禁止文字の判定は Amazon S3 と同じ規則
        /// </summary>
        private static readonly AmazonS3Account NameRules = new AmazonS3Account();

        #region IAccountインターフェイス
        public AccountTypes Type => AccountTypes.MSAzure;
        public string ID { get; set; } = "";
        public string Key { get; set; } = "";
        public string TargetName { get; set; } = "";
        public string RootPrifix { get; set; } = "";
        public string AccountTitle => Type.DisplayName();
        public string IDTitle => "ストレージアカウント名";
        public string KeyTitle => "アクセスキー";
        public string TargetNameTitle => "コンテナー名";
        public string RootTitle => "コンテナー";
        /// <summary>
        /// 24 and 63 match Azure's upper limits for storage account names and container names.
        /// </summary>
        public int IDMaxLength => 24;
        public int KeyMaxLength => 100;
        public int TargetNameMaxLength => 63;
        public string ExtData { get; set; }
        public string LastErrorMessage => _LastErrorMessage;
        public bool IsIgnoreCase => false;
        public BackupDirection BackupDirection => BackupDirection.Upload;
        public BackupDirPriority BackupDirPriority => BackupDirPriority.NAS;
        [field: NonSerialized]
        public event EventHandler<RefreshAccountInfoEventArgs> OnRefreshAccountInfo;
        public bool IsUseMaintenance => true;
        #endregion

        [NonSerialized]
        private string _LastErrorMessage = "";

        public MSAzureAccount()
        {
        }

        /// <summary>
        /// The prefix is what LoginUI(List) filters container names by.
        /// </summary>
        public MSAzureAccount(string containerNamePrifix)
        {
            RootPrifix = containerNamePrifix;
        }

        public MSAzureAccount(IAccount src)
        {
            TargetName = src.TargetName;
            ID = src.ID;
            Key = src.Key;
            ExtData = src.ExtData;
            RootPrifix = src.RootPrifix;
        }

        /// <summary>
        /// Azure へのログイン (コンテナー一覧の取得で確認)
        /// </summary>
        public object LoginUI()
        {
            // One listing segment forces an authenticated request, so a wrong name or key surfaces
            // here; the listing itself is discarded.
            return Connect(nameof(MSAzureAccount) + "." + nameof(LoginUI), client => client.ListContainersSegmented(null));
        }

        /// <summary>
        /// Azure へのログイン (RootPrifix で始まるコンテナー一覧取得付き)
        /// The list is appended to, and stays untouched when login fails.
        /// </summary>
        public object LoginUI(List<string> listRoots)
        {
            return Connect(nameof(MSAzureAccount) + "." + nameof(LoginUI), client =>
            {
                var names = new List<string>();
                // ListContainers filters by prefix on the service side and pages lazily, and an
                // empty RootPrifix returns every container. Names go into a local list first, so a
                // failure part-way adds nothing to listRoots.
                foreach (var container in client.ListContainers(RootPrifix))
                {
                    names.Add(container.Name);
                }
                listRoots.AddRange(names);
            });
        }

        /// <summary>
        /// Azure へのログイン (サービスから呼び出し)
        /// </summary>
        public object Login(CancellationTokenSource cancel)
        {
            return Connect(nameof(MSAzureAccount) + "." + nameof(Login), client =>
            {
                // Wait throws an AggregateException that wraps the storage error, and cancellation
                // throws OperationCanceledException. Connect catches both, which is why it walks
                // InnerException.
                if (cancel != null)
                    client.ListContainersSegmentedAsync(null, cancel.Token).Wait(cancel.Token);
                else
                    client.ListContainersSegmented(null);
            });
        }

        public Task<object> LoginAsync(CancellationTokenSource cancel)
        {
            // Runs the blocking Login on a pool thread so the caller is not blocked; the same
            // cancel source is passed through.
            return Task.Run(() => Login(cancel));
        }

        public void Logout(ref object obj)
        {
            obj = null;
        }

        /// <summary>
        /// コンテナー作成
        /// </summary>
        public bool CreateRoot(string root, string createBucketRegion = "")
        {
            // Create throws when the container already exists, and the user then sees the service
            // error code with its message; createBucketRegion is not used.
            return Connect(nameof(MSAzureAccount) + "." + nameof(CreateRoot), client => client.GetContainerReference(root).Create()) != null;
        }

        /// <summary>
        /// Config.AzureBlobEndpoint のクライアントで action を実行し、失敗したら null を返して
        /// LastErrorMessage にエラー内容を設定する
        /// </summary>
        private CloudBlobClient Connect(string title, Action<CloudBlobClient> action)
        {
            _LastErrorMessage = "";
            try
            {
                var client = new CloudBlobClient(new Uri(string.Format(Config.AzureBlobEndpoint, ID)), new StorageCredentials(ID, Key));
                // 応答待ちは 15 秒まで
                client.DefaultRequestOptions.MaximumExecutionTime = TimeSpan.FromSeconds(15);
                action(client);
                // Callers treat a non-null return as success.
                return client;
            }
            catch (Exception ex)
            {
                ExceptionDump(title, ex);
                // The first recognised exception in the chain gives the user message; otherwise
                // the deepest message is shown.
                for (var e = ex; e != null; e = e.InnerException)
                {
                    // Example: take an AggregateException that wraps a StorageException with code
                    // AuthenticationFailed. The outer exception yields null, so its Message is
                    // kept for now; the inner one yields the key-mismatch text and the loop stops.
                    string text = GetExceptionText(e);
                    _LastErrorMessage = text ?? e.Message;
                    if (text != null)
                        break;
                }
                Functions.TraceLog(_LastErrorMessage, title);
                return null;
            }
        }

        /// <summary>
        /// ユーザーエラー文字列を取得 (該当しなければ null)
        /// </summary>
        private string GetExceptionText(Exception ex)
        {
            // A StorageException with no error code, as when the host cannot be reached, returns
            // null, so the loop moves on to its inner WebException and shows this message.
            if (ex is System.Net.WebException || ex is TimeoutException)
            {
                return "応答が有りませんでした。";
            }
            if (ex is FormatException)
            {
                return "指定されている " + KeyTitle + " は不正です。";
            }
            // ErrorCode comes from the service's response, so it is empty when no response
            // arrived.
            string code = (ex as StorageException)?.RequestInformation?.ErrorCode;
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            if (code == "AuthenticationFailed" || code == "AuthorizationFailure")
            {
                return "指定されている " + KeyTitle + " が一致しません。";
            }
            if (code == "InvalidResourceName" || code == "OutOfRangeInput")
            {
                return "指定されている " + TargetNameTitle + " は不正です。\n使用出来ない文字が含まれていないか確認してください。";
            }
            // Any other code counts as recognised, so the loop stops here and shows the code
            // followed by the service message.
            return code + " (" + ex.Message + ")";
        }

        /// <summary>
        /// 例外情報のダンプ
        /// </summary>
        public static void ExceptionDump(string title, Exception ex, string prifixspace = "")
        {
            if (ex == null)
                return;

            // Only the outermost call writes the header. Each nested level adds four spaces, so
            // inner exceptions appear indented beneath their outer one.
            if (prifixspace.Length == 0)
            {
                Functions.TraceLog("-------------" + title + " : 例外発生-------------");
            }
            Functions.TraceLog(prifixspace + "Exception Type : " + ex.GetType().ToString());
            Functions.TraceLog(prifixspace + "Exception Message : " + ex.Message);
            // X8 prints the 32 bits as eight hex digits, so a negative HResult appears in its
            // usual 0x8XXXXXXX form.
            Functions.TraceLog(prifixspace + "HResult : 0x" + ex.HResult.ToString("X8"));

            if (ex is System.Net.WebException wex)
            {
                Functions.TraceLog(prifixspace + "Status : " + wex.Status.ToString());
            }
            else if (ex is StorageException sex && sex.RequestInformation != null)
            {
                Functions.TraceLog(prifixspace + "ErrorCode : " + (sex.RequestInformation.ErrorCode ?? "null"));
                Functions.TraceLog(prifixspace + "StatusCode : " + sex.RequestInformation.HttpStatusCode.ToString());
            }
            // Recursion follows InnerException until it is null; for an AggregateException only
            // the first inner exception is dumped.
            ExceptionDump(title, ex.InnerException, prifixspace + "    ");
        }

        public bool CheckIlligalFileNameCode(string name) => NameRules.CheckIlligalFileNameCode(name);

        public string ReplaceIlligalFileNameCode(string name) => NameRules.ReplaceIlligalFileNameCode(name);

        public bool CheckIlligalFolderNameCode(string name) => NameRules.CheckIlligalFolderNameCode(name);

        public string ReplaceIlligalFolderNameCode(string name) => NameRules.ReplaceIlligalFolderNameCode(name);
    }
}
