/*
 * Stores the S3 credentials (ID, Key) and a bucket-name prefix, verifies them by listing buckets
 * through an AmazonS3Client, and can create buckets with versioning enabled. Each login method
 * rebuilds the Config field from CalmeLix.Config.AWSServiceURL and builds a client from ID and
 * Key. On failure it disposes the client and returns null; on success it returns the client as an
 * object, which the caller later passes back to Logout. Failures go through SetLoginError, which
 * logs the exception chain via ExceptionDump and leaves a user-facing message in _LastErrorMessage
 * for LastErrorMessage to expose. Helper methods check or strip characters that S3 file and folder
 * names must not contain, including surrogate pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Amazon.S3;
using Amazon.S3.Model;

namespace CalmeLix
{
	/// <summary>
	/// Amazon S3アカウント情報
	/// </summary>
	[Serializable]
	public class AmazonS3Account : IAccount
	{
		#region プロパティ
		/// <summary>
		///  Amazon S3 Config
		/// </summary>
		[NonSerialized]
		public AmazonS3Config Config;
		#endregion

		/// <summary>
		/// ファイル名の禁止文字パターン
		/// </summary>
		private const string IlligalFileNameCodePattern = "[\\x00-\\x1F\\u007F-\\u00A0\\u00AD\\uFFF0-\\uFFFF\\\\/:\\*?\"<>|]|^(\\x20)|(\\x20)$|^(\\x2E)$|^(\\x2E\\x2E)$";

		/// <summary>
		/// フォルダ名の禁止文字パターン
		/// </summary>
		private const string IlligalFolderNameCodePattern = "[\\x00-\\x1F\\u007F-\\u00A0\\u00AD\\uFFF0-\\uFFFF\\\\/:\\*?\"<>|]|^(\\x20)|(\\x20)$|^(\\x2E)$|^(\\x2E\\x2E)$";

		#region IAccountインターフェイス
		public AccountTypes Type { get; }
		public string ID { get; set; } = "";
		public string Key { get; set; } = "";
		public string TargetName { get; set; } = "";
		/// <summary>
		/// LoginUI(List) keeps only buckets whose names start with this prefix; with the default
		/// empty string, StartsWith("") is true, so every bucket is listed.
		/// </summary>
		public string RootPrifix { get; set; } = "";
		public string AccountTitle => Type.DisplayName();
		public string IDTitle => "アクセスキー ID";
		public string KeyTitle => "シークレットアクセスキー";
		public string TargetNameTitle => "バケット名";
		public string RootTitle => "バケット";
		public int IDMaxLength => 50;
		public int KeyMaxLength => 100;
		public int TargetNameMaxLength => 255;
		/// <summary>
		/// Nothing in this class reads ExtData; only the copy constructor passes it along.
		/// </summary>
		public string ExtData { get; set; }
		/// <summary>
		/// Not cleared by a successful call, so after a failure it keeps the last message until
		/// another failure overwrites it.
		/// </summary>
		public string LastErrorMessage => _LastErrorMessage;

		/// <summary>
		/// ストレージの大文字小文字を区別する
		/// </summary>
		public bool IsIgnoreCase => false;

		/// <summary>
		/// ストレージのバックアップ方向
		/// </summary>
		public BackupDirection BackupDirection => BackupDirection.Upload;

		/// <summary>
		/// ストレージのバックアップの場合の優先方向
		/// </summary>
		public BackupDirPriority BackupDirPriority => BackupDirPriority.NAS;

		/// <summary>
		/// アカウント情報の再取得要求イベント
		/// </summary>
		public event EventHandler<RefreshAccountInfoEventArgs> OnRefreshAccountInfo;

		/// <summary>
		///  メンテナンス注意喚起情報を表示するかどうか
		/// </summary>
		public bool IsUseMaintenance => true;
		#endregion


		/// <summary>
		/// Marked NonSerialized like Config, so an error message is not stored with the serialized
		/// account.
		/// </summary>
		[NonSerialized]
		private string _LastErrorMessage = "";

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AmazonS3Account()
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="bucketNamePrifix"></param>
		public AmazonS3Account(string bucketNamePrifix)
		{
			// Sets the prefix that LoginUI(List) uses to filter bucket names.
			RootPrifix = bucketNamePrifix;
		}

		/// <summary>
		/// Copies only the credential, bucket and prefix values from any IAccount; Config is not
		/// copied and is rebuilt by the next login.
		/// </summary>
		public AmazonS3Account(IAccount src)
		{
			TargetName = src.TargetName;
			ID = src.ID;
			Key = src.Key;
			ExtData = src.ExtData;
			RootPrifix = src.RootPrifix;
		}

		/// <summary>
		/// Amazon S3へのログイン (サービスを使用しない)
		/// </summary>
		/// <returns></returns>
		public object LoginUI()
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			// Assigned to the public field rather than a local, so the endpoint settings stay
			// readable after the call; each login replaces it.
			Config = new AmazonS3Config() { ServiceURL = CalmeLix.Config.AWSServiceURL };
			IAmazonS3 s3 = null;
			bool isOK = true;
			try
			{
				// Building the client does not contact the service; the ListBuckets call below is
				// what actually tests the credentials.
				s3 = new AmazonS3Client(ID, Key, Config);

				using (CancellationTokenSource cancel = new CancellationTokenSource())
				{
					Task<ListBucketsResponse> task = s3.ListBucketsAsync(cancel.Token);
					// Waits up to 15 seconds. For example, a request that takes 20 s makes Wait
					// return false at 15 s, sets the no-response message, and cancels the token so
					// the pending call is abandoned.
					if (task.Wait(15000, cancel.Token) == true)
					{
						// The bucket list is discarded; only the fact that the call completed
						// matters here.
						var res = task.Result;
					}
					else
					{
						_LastErrorMessage = "応答が有りませんでした。";
						isOK = false;
						cancel.Cancel();
					}
				}
			}
			catch (Exception ex)
			{
				isOK = false;
				SetLoginError(ex, nameof(AmazonS3Account) + "." + nameof(LoginUI));
				Functions.TraceLog(_LastErrorMessage, nameof(AmazonS3Account) + "." + nameof(LoginUI));
			}

			// On any failure the half-built client is disposed and null is returned, so callers
			// test for null and then read LastErrorMessage.
			if (isOK == false)
			{
				if (s3 != null)
				{
					s3.Dispose();
					s3 = null;
				}
			}

			sw.Stop();

			return s3;
		}

		/// <summary>
		/// Amazon S3へのログイン (バケット一覧取得付き)
		/// </summary>
		/// <param name="listRoots">バケット一覧取得用の配列</param>
		/// <returns></returns>
		public object LoginUI(List<string> listRoots)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			Config = new AmazonS3Config() { ServiceURL = CalmeLix.Config.AWSServiceURL };
			IAmazonS3 s3 = null;
			bool isOK = true;
			try
			{
				s3 = new AmazonS3Client(ID, Key, Config);

				ListBucketsResponse res = null;
				using (CancellationTokenSource cancel = new CancellationTokenSource())
				{
					Task<ListBucketsResponse> task = s3.ListBucketsAsync(cancel.Token);
					// Same 15-second limit as the plain LoginUI; a faulted task makes Wait throw,
					// which is handled by the catch below.
					if (task.Wait(15000, cancel.Token) == true)
					{
						res = task.Result;
					}
					else
					{
						_LastErrorMessage = "応答が有りませんでした。";
						isOK = false;
						cancel.Cancel();
					}
				}
				if (isOK == true)
				{
					// res is non-null only when isOK is still true, which is why the loop sits
					// behind this check.
					foreach (var bucket in res.Buckets)
					{
						// Example: with prefix "abc", "abc-01" is added and "x-abc" is skipped.
						if (bucket.BucketName.StartsWith(RootPrifix) == true)
						{
							// Appends to the caller's list without clearing it, so reusing one
							// list across calls accumulates names; a null list throws here and is
							// reported as a login failure.
							listRoots.Add(bucket.BucketName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				isOK = false;
				SetLoginError(ex, nameof(AmazonS3Account) + "." + nameof(LoginUI));
				Functions.TraceLog(_LastErrorMessage, nameof(AmazonS3Account) + "." + nameof(LoginUI));
			}

			if (isOK == false)
			{
				if (s3 != null)
				{
					s3.Dispose();
					s3 = null;
				}
			}

			sw.Stop();

			return s3;
		}

		/// <summary>
		/// Amazon S3へのログイン (サービスから呼び出し)
		/// </summary>
		/// <param name="cancel">CancellationTokenSource</param>
		/// <returns></returns>
		public object Login(CancellationTokenSource cancel)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			try
			{
				// Only this variant guards the Config creation separately; if it throws, null is
				// returned before any client exists.
				Config = new AmazonS3Config() { ServiceURL = CalmeLix.Config.AWSServiceURL };
			}
			catch (Exception ex)
			{
				SetLoginError(ex, nameof(AmazonS3Account) + "." + nameof(Login));
				Functions.TraceLog(_LastErrorMessage, nameof(AmazonS3Account) + "." + nameof(Login));
				return null;
			}
			IAmazonS3 s3 = null;
			bool isOK = true;
			try
			{
				s3 = new AmazonS3Client(ID, Key, Config);
				// With no token source the call is synchronous and has no timeout; with one, Wait
				// blocks until the call ends or the token is cancelled, and cancellation throws
				// and is caught as a login failure.
				if (cancel != null)
					s3.ListBucketsAsync(cancel.Token).Wait(cancel.Token);
				else
					s3.ListBuckets();
			}
			catch (Exception ex)
			{
				isOK = false;
				SetLoginError(ex, nameof(AmazonS3Account) + "." + nameof(Login));
				Functions.TraceLog(_LastErrorMessage, nameof(AmazonS3Account) + "." + nameof(Login));
			}

			if (isOK == false)
			{
				if (s3 != null)
				{
					s3.Dispose();
					s3 = null;
				}
			}

			sw.Stop();

			return s3;
		}

		/// <summary>
		/// Amazon S3へのログイン (サービスから呼び出し)
		/// </summary>
		/// <param name="cancel">CancellationTokenSource</param>
		/// <returns></returns>
		public async Task<object> LoginAsync(CancellationTokenSource cancel)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			Config = new AmazonS3Config() { ServiceURL = CalmeLix.Config.AWSServiceURL };
			IAmazonS3 s3 = null;
			bool isOK = true;
			try
			{
				s3 = new AmazonS3Client(ID, Key, Config);
				// Unlike Login, cancel is dereferenced unconditionally; a null value throws inside
				// the try and is reported as a login failure.
				await s3.ListBucketsAsync(cancel.Token);
			}
			catch (Exception ex)
			{
				isOK = false;
				SetLoginError(ex, nameof(AmazonS3Account) + "." + nameof(LoginAsync));
				Functions.TraceLog(_LastErrorMessage, nameof(AmazonS3Account) + "." + nameof(LoginAsync));
			}

			if (isOK == false)
			{
				if (s3 != null)
				{
					s3.Dispose();
					s3 = null;
				}
			}

			sw.Stop();

			return s3;
		}

		/// <summary>
		/// ログイン失敗時の例外からエラーメッセージを作っておく
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="title"></param>
		/// <param name="line"></param>
		/// <param name="name"></param>
		/// <param name="path"></param>
		private void SetLoginError(Exception ex, string title, [CallerLineNumber]int line = 0, [CallerMemberName]string name = "", [CallerFilePath]string path = "")
		{
			// A non-null title marks the top-level call: the whole exception chain is dumped once
			// and the message is reset. The recursive calls pass null, so they neither dump again
			// nor clear the message.
			if (title != null)
			{
				ExceptionDump(title, ex, "", line, name, path);
				_LastErrorMessage = "";
				Functions.DebugLog("-------------", "SetLoginError type");
			}

			// Reached at the end of the inner-exception chain; a message set by an outer level is
			// kept, and the fallback applies only if none was set.
			if (ex == null)
			{
				if (_LastErrorMessage.Length == 0)
					_LastErrorMessage = "不明な例外発生";
				return;
			}

			Functions.DebugLog(ex.GetType().ToString(), "SetLoginError type");

			// Uses exact type comparison, so derived exception types do not match and fall through
			// to ex.Message.
			if (ex.GetType() == typeof(System.Net.WebException))
			{
				_LastErrorMessage = "応答が有りませんでした。";
				return;
			}
			if (ex.GetType() == typeof(Amazon.S3.AmazonS3Exception))
			{
				Amazon.S3.AmazonS3Exception e = (Amazon.S3.AmazonS3Exception)ex;
				_LastErrorMessage = GetExceptionText(e);
				return;
			}
			// Outer messages are provisional. For example, Task.Wait throws an AggregateException
			// wrapping an AmazonS3Exception with code "InvalidAccessKeyId": this level stores the
			// aggregate's message, then the recursion replaces it with GetExceptionText's text. If
			// no inner level matches, the innermost non-null Message remains.
			_LastErrorMessage = ex.Message;

			SetLoginError(ex.InnerException, null);
		}

		/// <summary>
		/// Amazon S3 ログアウト
		/// </summary>
		/// <param name="obj"></param>
		public void Logout(ref object obj)
		{
			// obj is passed by ref so the caller's variable is nulled too; a null obj does
			// nothing, so a second Logout is harmless.
			if (obj != null)
			{
				((IAmazonS3)obj).Dispose();
				obj = null;
			}
		}

		/// <summary>
		/// バケット作成
		/// </summary>
		/// <param name="root"></param>
		/// <param name="createBucketRegion"></param>
		/// <exception cref="AmazonS3Exception"></exception>
		/// <returns></returns>
		public bool CreateRoot(string root, string createBucketRegion = "")
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			Config = new AmazonS3Config() { ServiceURL = CalmeLix.Config.AWSServiceURL };
			// An empty region keeps only the service URL; otherwise a system name such as
			// "ap-northeast-1" selects the region endpoint.
			if (createBucketRegion.Length != 0)
			{
				// バケットのリージョンの設定
				Config.RegionEndpoint = Amazon.RegionEndpoint.GetBySystemName(createBucketRegion);
			}

			IAmazonS3 s3 = null;
			bool isOK = true;
			try
			{
				s3 = new AmazonS3Client(ID, Key, Config);
				// UseClientRegion makes the bucket's location the region the client is configured
				// for.
				s3.PutBucket(new PutBucketRequest()
				{
					BucketName = root,
					UseClientRegion = true
				});
				// バージョニングを有効化する
				s3.PutBucketVersioning(new PutBucketVersioningRequest()
				{
					BucketName = root,
					VersioningConfig = new S3BucketVersioningConfig()
					{
						Status = VersionStatus.Enabled,
						EnableMfaDelete = false
					}
				});
			}
			catch (Exception ex)
			{
				isOK = false;
				SetLoginError(ex, nameof(AmazonS3Account) + "." + nameof(CreateRoot));
				Functions.TraceLog(_LastErrorMessage, nameof(AmazonS3Account) + "." + nameof(CreateRoot));
			}

			// Unlike the login methods, the client is always disposed here, because CreateRoot
			// returns only a success flag.
			if (s3 != null)
			{
				s3.Dispose();
				s3 = null;
			}
			sw.Stop();

			Functions.DebugLog("バケットの作成にかかった時間 : " + sw.ElapsedMilliseconds.ToString());

			// True only when both the bucket creation and the versioning call succeeded.
			return isOK;
		}

		/// <summary>
		/// [テスト用] ユーザーエラー文字列を取得
		/// </summary>
		/// <param name="aex"></param>
		/// <returns></returns>
		public string GetExceptionText(AmazonS3Exception aex)
		{
			// Known S3 error codes become Japanese messages built from the field titles. Any other
			// code falls back to "code (message)", for example "NoSuchBucket (The specified bucket
			// does not exist)".
			if (aex.ErrorCode == "InvalidAccessKeyId")
			{
				return "指定されている " + IDTitle + " が見つかりません。";
			}
			else if (aex.ErrorCode == "SignatureDoesNotMatch")
			{
				return "指定されている " + KeyTitle + " が一致しません。";
			}
			else if (aex.ErrorCode == "InvalidBucketName")
			{
				return "指定されている " + TargetNameTitle + " は不正です。\n使用出来ない文字が含まれていないか確認してください。";
			}
			else if (aex.ErrorCode == "BucketAlreadyExists")
			{
				return "指定されている " + TargetNameTitle + " は他のユーザーで使用されているようです。";
			}
			else if (aex.ErrorCode == "AccessDenied")
			{
				return "アクセスが拒否されました。";
			}
			return aex.ErrorCode + " (" + aex.Message + ")";
		}

		/// <summary>
		/// ログイン失敗時の処理ダンプ
		/// </summary>
		/// <param name="title"></param>
		/// <param name="ex"></param>
		/// <param name="line"></param>
		/// <param name="name"></param>
		/// <param name="path"></param>
		public static void ExceptionDump(string title, Exception ex, string prifixspace = "", int line = 0, string name = "", string path = "")
		{
			// Recursion ends when the inner-exception chain runs out.
			if (ex == null)
				return;

			// The header and caller location are printed only at the top level; each inner level
			// is indented four more spaces by the recursive call.
			if (prifixspace.Length == 0)
			{
				Functions.TraceLog("-------------" + title + " : 例外発生-------------");
				if (path.Length > 0)
				{
					Functions.TraceLog(string.Format("{0}\t{1}\t{2}", Path.GetFileName(path), name, line));
				}
			}
			Functions.TraceLog(prifixspace + "Exception Type : " + ex.GetType().ToString());
			Functions.TraceLog(prifixspace + "Exception Message : " + ex.Message);
			// HResult is printed as eight hex digits, for example 0x80131500.
			Functions.TraceLog(prifixspace + "HResult : 0x" + ex.HResult.ToString("X8"));

			if (ex.GetType() == typeof(System.Net.WebException))
			{
				System.Net.WebException wex = (System.Net.WebException)ex;
				Functions.TraceLog(prifixspace + "Status : " + wex.Status.ToString());
			}
			else if (ex.GetType() == typeof(Amazon.S3.AmazonS3Exception) || ex.GetType() == typeof(Amazon.Runtime.AmazonServiceException))
			{
				// This cast is valid for both matched types, because AmazonS3Exception derives
				// from AmazonServiceException.
				Amazon.Runtime.AmazonServiceException aex = (Amazon.Runtime.AmazonServiceException)ex;
				Functions.TraceLog(prifixspace + "ErrorType : " + aex.ErrorType.ToString());
				Functions.TraceLog(prifixspace + "ErrorCode : " + (aex.ErrorCode == null ? "null" : aex.ErrorCode));
				Functions.TraceLog(prifixspace + "StatusCode : " + aex.StatusCode.ToString());
			}
			// Line, member and path are not passed down, since only the top level prints them.
			ExceptionDump(title, ex.InnerException, prifixspace + "    ");
		}

		/// <summary>
		/// 禁止ファイル名文字のチェックを行う
		/// </summary>
		/// <param name="name"></param>
		/// <returns>true : 禁止文字が含まれている</returns>
		public bool CheckIlligalFileNameCode(string name)
		{
			//■禁止される文字※確定■
			//① 以下の文字
			// \x00-\x1F : 制御文字（U＋0000～U＋001F）の削除
			// \u007F-\u00A0 : 制御文字（U＋007F～U＋00A0）の削除
			// \u00AD : ソフトハイフン（U＋00AD）の削除
			// \uFFF0-\uFFFF : 特殊文字（U＋FFF0～U＋FFFF）の削除
			// \\/:\*?\x22<>| : ファイル名として禁止されている文字の削除
			//②  先頭へ半角スペース
			//③ 末尾へ半角スペース
			//④ 「.」（ピリオド）のみの名称
			//⑤ 「..」（二重ピリオド）のみの名称

			// ４バイト文字が含まれているか確認
			if (Check4ByteUnicode(name) == true)
				return true;

			// 禁止文字か確認
			return Regex.IsMatch(name, IlligalFileNameCodePattern, RegexOptions.Singleline);
		}
		/// <summary>
		/// Black Listに登録されているブラックリスト文字を置き換える
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string ReplaceIlligalFileNameCode(string name)
		{
			//■禁止される文字※確定■
			//① 以下の文字
			// \x00-\x1F : 制御文字（U＋0000～U＋001F）の削除
			// \u007F-\u00A0 : 制御文字（U＋007F～U＋00A0）の削除
			// \u00AD : ソフトハイフン（U＋00AD）の削除
			// \uFFF0-\uFFFF : 特殊文字（U＋FFF0～U＋FFFF）の削除
			// \\/:\*?\x22<>| : ファイル名として禁止されている文字の削除
			//②  先頭へ半角スペース
			//③ 末尾へ半角スペース
			//④ 「.」（ピリオド）のみの名称
			//⑤ 「..」（二重ピリオド）のみの名称

			// ４バイト文字を削除
			name = Replace4ByteUnicode(name);

			// ブラックリスト文字を削除
			return Regex.Replace(name, IlligalFileNameCodePattern, "");
		}

		/// <summary>
		/// バケット名(フォルダ名)の禁止文字をチェックする
		/// </summary>
		/// <param name="name"></param>
		/// <returns>true : 禁止文字が含まれている</returns>
		public bool CheckIlligalFolderNameCode(string name)
		{
			//■禁止される文字※確定■
			//① 以下の文字
			// \x00-\x1F : 制御文字（U＋0000～U＋001F）の削除
			// \u007F-\u00A0 : 制御文字（U＋007F～U＋00A0）の削除
			// \u00AD : ソフトハイフン（U＋00AD）の削除
			// \uFFF0-\uFFFF : 特殊文字（U＋FFF0～U＋FFFF）の削除
			// \\/:\*?\x22<>| : フォルダ名として禁止されている文字の削除
			//②  先頭へ半角スペース
			//③ 末尾へ半角スペース
			//④ 「.」（ピリオド）のみの名称
			//⑤ 「..」（二重ピリオド）のみの名称

			// ４バイト文字が含まれているか確認
			if (Check4ByteUnicode(name) == true)
				return true;

			// 禁止文字か確認
			return Regex.IsMatch(name, IlligalFolderNameCodePattern, RegexOptions.Singleline);
		}
		/// <summary>
		/// 禁止文字を置き換える
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string ReplaceIlligalFolderNameCode(string name)
		{
			//■禁止される文字※確定■
			//① 以下の文字
			// \x00-\x1F : 制御文字（U＋0000～U＋001F）の削除
			// \u007F-\u00A0 : 制御文字（U＋007F～U＋00A0）の削除
			// \u00AD : ソフトハイフン（U＋00AD）の削除
			// \uFFF0-\uFFFF : 特殊文字（U＋FFF0～U＋FFFF）の削除
			// \\/:\*?\x22<>| : フォルダ名として禁止されている文字の削除
			//②  先頭へ半角スペース
			//③ 末尾へ半角スペース
			//④ 「.」（ピリオド）のみの名称
			//⑤ 「..」（二重ピリオド）のみの名称

			// ４バイト文字を削除
			name = Replace4ByteUnicode(name);

			// ブラックリスト文字を削除
			return Regex.Replace(name, IlligalFolderNameCodePattern, "");
		}

		/// <summary>
		/// ４バイト文字が含まれているか確認
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool Check4ByteUnicode(string name)
		{
			// The loop stops at Length-1 so that name[i+1] always exists; empty and one-character
			// strings return false, and an unpaired surrogate is not reported.
			for (int i = 0; i < name.Length - 1; i++)
			{
				if (char.IsSurrogatePair(name[i], name[i + 1]))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// ４バイト文字の削除
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string Replace4ByteUnicode(string name)
		{
			List<int> removeList = new List<int>();
			// A low surrogate cannot start a pair, so each index is added at most once.
			for (int i = 0; i < name.Length - 1; i++)
			{
				if (char.IsSurrogatePair(name[i], name[i + 1]))
				{
					removeList.Add(i);
					removeList.Add(i + 1);
				}
			}
			// Sorted in descending order so that removing a later character does not shift the
			// positions still to be removed. Example: "a😀b" gives [1,2], sorted to [2,1]; removing
			// index 2 and then index 1 leaves "ab".
			removeList.Sort((a, b) =>
			{
				return (b - a);
			});
			foreach (int pos in removeList)
			{
				// Each Remove creates a new string; the caller's original string is unchanged.
				name = name.Remove(pos, 1);
			}
			return name;
		}
	}
}
