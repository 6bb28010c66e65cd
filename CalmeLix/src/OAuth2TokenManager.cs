/*
 * Keeps OAuth2 tokens in a shared memory block of fixed 1024-byte slots, guarded by a named mutex,
 * so a service process and client applications see the same entries. The service creates the mutex
 * and memory, fills the memory from registry values, and mirrors each write back to the registry.
 * Applications attach to the existing memory, read and update entries, and clear unused ones.
 * Every access to the memory goes through MemorySafeBlock, whose lock is reentrant per thread. A
 * separate process-local temporary token stays outside the shared memory until it is fixed under a
 * GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;
using static CalmeLix.OAuth2TokenInfo;

namespace CalmeLix
{
    /// <summary>
    /// OAuth2Token を管理するクラス
    /// </summary>
    public static class OAuth2TokenManager
    {
        /// <summary>
        /// 共有メモリーファイル名
        /// </summary>
        private const string Name_MemoryMappedFile = @"Global\MiveLorOAuth2TokenManager";

        /// <summary>
        /// トークン情報共有ミューテックス名
        /// </summary>
        private const string Name_TokenInfoMutex = @"Global\MiveLorOAuth2TokenManagerTokenInfoMutex";

        /// <summary>
        /// Windows 以外では名前付き共有メモリーがプロセス内だけなので、一時フォルダーのこのファイルで共有する
        /// </summary>
        private static string Path_MemoryMappedFile { get { return Path.Combine(Path.GetTempPath(), Name_MemoryMappedFile.Replace('\\', '_')); } }

        /// <summary>
        /// Win32NT covers NT-based Windows; anything else takes the temp-file and process-local
        /// mutex paths.
        /// </summary>
        private static bool IsWindows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        /// <summary>
        /// データーサイズ (5 + トークン情報最大サイズ)
        /// </summary>
        private const int ItemSize = 1024;

        /// <summary>
        /// トークン情報のサイズを格納しているオフセット
        /// </summary>
        private const int LengthOffset = 1;

        /// <summary>
        /// 保存データのオフセット
        /// </summary>
        private const int DataOffset = 5;


        /// <summary>
        /// トークン情報共有メモリーファイル<br/>
        /// ロックして使用する
        /// </summary>
        private static MemoryMappedFile TokenMemoryMappedFile { get; set; } = null;

        /// <summary>
        /// トークン情報が更新されたときに発生
        /// </summary>
        public static event EventHandler<TokenInfoUpdateEventArgs> OnTokenInfoUpdate = null;

        /// <summary>
        /// トークン情報共有メモリーを利用する準備ができているか
        /// </summary>
        public static bool IsReady { get { return TokenMemoryMappedFile != null; } }

        /// <summary>
        /// サービス登録かどうか
        /// </summary>
        static bool IsService { get; set; } = false;

        /// <summary>
        /// トークン情報共有の排他処理用オブジェクト
        /// </summary>
        static Mutex TokenInfoMutex { get; set; } = null;

        /// <summary>
        /// ロック時のスレッド番号
        /// </summary>
        static int LockThreadID { get; set; } = -1;

        /// <summary>
        /// ロックカウンター
        /// </summary>
        static int LockCount { get; set; } = 0;

        /// <summary>
        /// 一時トークン
        /// </summary>
        private static OAuth2Token TemporaryEntryToken { get; set; }



        #region Function
        /// <summary>
        /// サービスマネージャーを作成
        /// </summary>
        public static void CreateManagerforService()
        {
            // Set first so that WriteEntry mirrors to the registry and SaveRegistory and
            // RemoveRegistory act; LockData also skips its lazy mutex open in this mode.
            IsService = true;
            try
            {
                // 共有メモリー Mutex を作成
                if (CreateMutex())
                {
                    // The mutex must exist first because CreateMemory and LoadRegistory lock
                    // through MemorySafeBlock. Size is one slot per entry: e.g. TaskLimit 10 and
                    // AccountLimit 5 give 10*5*2 = 100 slots, 102400 bytes.
                    CreateMemory(Config.TaskLimit * Config.AccountLimit * 2 * ItemSize);
                    // Runs after the zero-fill, so registry entries are packed into slots starting
                    // at offset 0.
                    LoadRegistory();
                }
            }
            catch (Exception ex)
            {
                // レジストリからの読み込み失敗
                Functions.TraceLog(ex.Message);
                // Leaves IsReady false after any startup failure.
                TokenMemoryMappedFile = null;
            }
        }

        /// <summary>
        /// アプリケーションマネージャーを作成
        /// </summary>
        /// <param name="onTokenInfoUpdate">トークン情報の更新ハンドラ</param>
        public static void CreateManagerforApplication(EventHandler<TokenInfoUpdateEventArgs> onTokenInfoUpdate)
        {
            IsService = false;

            // Each call adds the handler again, so calling twice delivers every event twice.
            OnTokenInfoUpdate += onTokenInfoUpdate;
            // 共有メモリーに接続
            try
            {
                // Attaches to memory the service already created: OpenExisting fails when the
                // named block is absent, and FileMode.Open fails when the temp file is absent. The
                // mutex is opened later, on the first lock.
                TokenMemoryMappedFile = IsWindows ? MemoryMappedFile.OpenExisting(Name_MemoryMappedFile) : MemoryMappedFile.CreateFromFile(Path_MemoryMappedFile, FileMode.Open);
            }
            catch (Exception ex)
            {
                // サービスが常駐していない
                Functions.TraceLog(ex.Message);
                // IsReady stays false, so callers can tell that the service's memory is not
                // available.
                TokenMemoryMappedFile = null;
            }
        }

        /// <summary>
        /// マネージャーを破棄
        /// </summary>
        public static void DestroyManager()
        {
            // Each handle is nulled after disposal, so repeated calls do nothing once both are
            // gone.
            if (TokenInfoMutex != null)
            {
                TokenInfoMutex.Dispose();
                TokenInfoMutex = null;
            }

            if (TokenMemoryMappedFile != null)
            {
                TokenMemoryMappedFile.Dispose();
                TokenMemoryMappedFile = null;
                // On non-Windows only the service removes the temp file; applications just close
                // their mapping.
                if (IsService && !IsWindows)
                {
                    File.Delete(Path_MemoryMappedFile);
                }
            }
        }
        #endregion

        #region 共有メモリー
        /// <summary>
        /// 未使用なトークン情報を削除
        /// </summary>
        /// <param name="usedTokenGuids">有効なトークン情報のリスト</param>
        public static void CleanupUnusedToken(IReadOnlyCollection<Guid> usedTokenGuids)
        {
            // The service returns without touching memory; cleanup is done by the application
            // side, which knows which GUIDs are still in use.
            if (IsService)
            {
                // サービスモード(不必要)
                return;
            }

            try
            {
                bool isRefresh = false;
                MemorySafeBlock(() =>
                {
                    var accessor = TokenMemoryMappedFile.CreateViewAccessor();
                    try
                    {
                        // Snapshot of (GUID, slot offset) for every in-use slot whose payload
                        // decodes.
                        var keys = EnumGuid(accessor);
                        // Except yields each stale GUID once: e.g. memory holding A, B and C with
                        // usedTokenGuids {A} gives [B, C].
                        var removeInfos = keys.Select(x => x.Item1).Except(usedTokenGuids).ToList();
                        isRefresh = removeInfos.Count > 0;
                        foreach (var removeInfo in removeInfos)
                        {
                            // Find takes the first slot carrying that GUID.
                            int offset = keys.Find(x => x.Item1 == removeInfo).Item2;
                            // Only the in-use flag is cleared; length and payload stay behind,
                            // which is how UpdateRegistory(default) later finds these slots and
                            // deletes their registry values.
                            accessor.Write(offset, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.TraceLog(ex.Message ?? "");
                    }
                    finally
                    {
                        accessor.Dispose();
                        accessor = null;
                    }
                });
                // Raised after the lock is released, with empty arguments since several entries
                // may have been removed.
                if (isRefresh) OnTokenInfoUpdate?.Invoke(null, new TokenInfoUpdateEventArgs());
            }
            catch (Exception ex)
            {
                // Also catches exceptions from CreateViewAccessor, e.g. when no memory is
                // attached, because that call sits outside the inner try.
                Functions.TraceLog("LockError : " + ex.Message); // ロック失敗
            }
        }


        /// <summary>
        /// トークン情報の取得
        /// </summary>
        /// <param name="guid">取得するトークン情報のGUID</param>
        /// <param name="isUpdateAccessTime">アクセス時間を更新するかどうか</param>
        public static OAuth2Token? GetEntry(Guid guid, bool isUpdateAccessTime = false)
        {
            // The default GUID stands for the process-local temporary token; shared memory is not
            // consulted.
            if (guid == default)
            {
                return TemporaryEntryToken;
            }

            OAuth2Token? token = null;
            try
            {
                bool isUpdate = false;
                MemorySafeBlock(() =>
                {
                    var accessor = TokenMemoryMappedFile.CreateViewAccessor();
                    try
                    {
                        // The free-slot result is ignored, since reads never allocate a slot.
                        var (foundOffset, info, _) = FindEntry(accessor, guid);

                        if (foundOffset != -1)
                        {
                            // 見つかった
                            token = info.Value.Token;

                            // Rewrites the same slot with a refreshed access time; in service mode
                            // this also rewrites the registry value.
                            if (isUpdateAccessTime)
                            {
                                isUpdate = true;
                                OAuth2TokenInfo temp = info.Value;
                                temp.UpdateAccessTime();
                                WriteEntry(accessor, foundOffset, temp);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.TraceLog(ex.Message ?? "");
                    }
                    finally
                    {
                        accessor.Dispose();
                        accessor = null;
                    }
                });
                // Raised after the locked block has ended.
                if (isUpdate) OnTokenInfoUpdate?.Invoke(null, new TokenInfoUpdateEventArgs(guid, TokenInfoUpdateEventArgs.Types.ACCESSTIME));
            }
            catch (Exception ex)
            {
                Functions.TraceLog("LockError : " + ex.Message); // ロック失敗
            }
            // Null when the GUID is absent, the lock failed, or reading threw.
            return token;
        }

        /// <summary>
        /// トークン情報の更新
        /// </summary>
        /// <param name="guid">取得するトークン情報のGUID</param>
        /// <param name="token">Updateするトークン情報</param>
        /// <param name="isAndRegist">保存して登録するかどうか</param>
        public static OAuth2TokenInfo UpdateEntry(Guid guid, OAuth2Token token, bool isAndRegist = true)
        {
            if (guid == default)
            {
                // A default GUID either becomes a fresh GUID for a new slot or, with isAndRegist
                // false, just replaces the temporary token without touching shared memory.
                if (isAndRegist)
                {
                    guid = Guid.NewGuid();
                }
                else
                {
                    return TemporaryEntry(token);
                }
            }

            OAuth2TokenInfo? info = null;
            try
            {
                MemorySafeBlock(() =>
                {
                    Functions.DebugLog($"UpdateEntry : {guid}");

                    var accessor = TokenMemoryMappedFile.CreateViewAccessor();
                    try
                    {
                        var (foundOffset, result, freeOffset) = FindEntry(accessor, guid);
                        if (foundOffset != -1)
                        {
                            info = new OAuth2TokenInfo(guid, token);
                            // Rewrites only when the token changed, skipping the shared-memory and
                            // registry writes; info is still set, so the call returns it and
                            // raises UPDATE either way.
                            if (!result.Value.Token.EqualToken(token))
                            {
                                WriteEntry(accessor, foundOffset, info.Value);
                            }
                        }
                        else if (freeOffset != -1)
                        {
                            // New entries take the first free slot FindEntry reported, which may
                            // be a slot cleared by CleanupUnusedToken.
                            info = new OAuth2TokenInfo(guid, token);
                            WriteEntry(accessor, freeOffset, info.Value);
                        }
                        else
                        {
                            // info stays null, so the call ends in the exception at the return.
                            Functions.TraceLog("トークン情報に空きがない");
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.TraceLog(ex.Message ?? "");
                        // e.g. WriteEntry's size check rejected the serialized token.
                        info = null; // 書き込めなかった
                    }
                    finally
                    {
                        accessor.Dispose();
                        accessor = null;
                    }
                });
                if (info.HasValue) OnTokenInfoUpdate?.Invoke(null, new TokenInfoUpdateEventArgs(guid, TokenInfoUpdateEventArgs.Types.UPDATE));
            }
            catch (Exception ex)
            {
                Functions.TraceLog("LockError : " + ex.Message); // ロック失敗
            }
            // Every failure (no free slot, oversized token, lock error) surfaces here as the same
            // InvalidOperationException; the details reach only the trace log.
            return info ?? throw new InvalidOperationException("トークン情報を保存できませんでした。");
        }

        /// <summary>
        /// 共有メモリーにトークン情報を書き込む
        /// </summary>
        private static void WriteEntry(MemoryMappedViewAccessor accessor, int offset, OAuth2TokenInfo info, bool isSaveRegistory = true)
        {
            // Slot layout: byte 0 is the in-use flag, bytes 1–4 the Int32 payload length, and the
            // payload starts at byte 5. So a payload may be at most 1019 bytes: e.g. a 1020-byte
            // serialization throws and the slot is left as it was.
            var bytes = info.Serialization();
            if (bytes.Length > ItemSize - DataOffset)
            {
                // 次のエントリーに掛かるので書き込まない
                throw new ArgumentException($"トークン情報が大きすぎる ({bytes.Length}byte)");
            }
            accessor.Write(offset + 0, true);
            accessor.Write(offset + LengthOffset, bytes.Length);
            accessor.WriteArray(offset + DataOffset, bytes, 0, bytes.Length);
            // LoadRegistory passes false because its data has just come from the registry;
            // applications never write the registry.
            if (isSaveRegistory && IsService)
            {
                SaveRegistory(info);
            }
        }

        /// <summary>
        /// 共有メモリーを検索する
        /// </summary>
        private static (int, OAuth2TokenInfo?, int) FindEntry(MemoryMappedViewAccessor accessor, Guid guid)
        {
            // Stays -1 when no slot is free; it is also -1 in the found result, since updating an
            // existing entry needs no free slot.
            int freeOffset = -1;
            // Linear scan, one slot per step; the bound skips any tail shorter than a whole slot.
            for (int offset = 0; offset <= accessor.Capacity - ItemSize; offset += ItemSize)
            {
                bool isUse = accessor.ReadBoolean(offset + 0);
                if (isUse)
                {
                    int length = accessor.ReadInt32(offset + LengthOffset);
                    byte[] binary = new byte[length];
                    accessor.ReadArray(offset + DataOffset, binary, 0, length);
                    // A slot whose payload does not decode is neither a match nor free, so it
                    // stays occupied.
                    OAuth2TokenInfo? info = OAuth2TokenInfo.Deserialization(binary);
                    if (info.HasValue)
                    {
                        if (info.Value.Guid == guid)
                        {
                            return (offset, info, -1);
                        }
                    }
                }
                else if (freeOffset == -1)
                {
                    // Only the first free slot is remembered, so new entries fill from the front.
                    freeOffset = offset;
                }
            }
            // Not found: (-1, null, first free offset, or -1 when every slot is taken).
            return (-1, null, freeOffset);
        }

        /// <summary>
        /// 使用中のトークン情報のGUIDとオフセットを列挙する
        /// </summary>
        private static List<(Guid, int)> EnumGuid(MemoryMappedViewAccessor accessor)
        {
            var guidList = new List<(Guid, int)>();
            // Same scan as FindEntry, collecting every decodable in-use slot in slot order.
            for (int offset = 0; offset <= accessor.Capacity - ItemSize; offset += ItemSize)
            {
                bool isUse = accessor.ReadBoolean(offset + 0);
                if (isUse)
                {
                    int length = accessor.ReadInt32(offset + LengthOffset);
                    byte[] binary = new byte[length];
                    accessor.ReadArray(offset + DataOffset, binary, 0, length);
                    OAuth2TokenInfo? info = OAuth2TokenInfo.Deserialization(binary);
                    if (info.HasValue)
                    {
                        guidList.Add((info.Value.Guid, offset));
                    }
                }
            }
            return guidList;
        }
        #endregion

        #region TemporaryEntry
        /// <summary>
        /// 一時的なトークン情報を作成
        /// </summary>
        /// <param name="token">保存するトークン情報</param>
        public static OAuth2TokenInfo TemporaryEntry(OAuth2Token token)
        {
            // A single process-local slot: each call replaces the previous temporary token.
            TemporaryEntryToken = token;
            // The default GUID marks the entry as temporary; GetEntry(default) returns this token.
            return new OAuth2TokenInfo(default, TemporaryEntryToken);
        }

        /// <summary>
        /// 一時的なトークン情報を確定させる
        /// </summary>
        /// <returns>保存したトークン情報</returns>
        public static Guid FixTemporaryEntry()
        {
            // Stores the temporary token under a new GUID through UpdateEntry, so that method's
            // exception applies here too; the temporary token itself stays set.
            return UpdateEntry(Guid.NewGuid(), TemporaryEntryToken).Guid;
        }

        #endregion

        #region レジストリ
        /// <summary>
        /// token manager用レジストリパス
        /// </summary>
        private static string TokenManagerRegKey { get { return Config.RegKeySubPath + @"\TokenManager"; } }

        /// <summary>
        /// レジストリからトークンキャッシュを読み込む
        /// </summary>
        private static void LoadRegistory()
        {
            // Holds the lock for the whole load, so application accesses wait until it finishes.
            MemorySafeBlock(() =>
            {
                // The hive must match SaveRegistory and RemoveRegistory, which choose it the same
                // way.
                var regKey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
                RegistryKey tokenKey = null;
                try
                {
                    tokenKey = regKey.OpenSubKey(TokenManagerRegKey);
                    if (tokenKey != null)
                    {
                        // サブキー(key) 一覧
                        var keys = tokenKey.GetValueNames();

                        using (var accessor = TokenMemoryMappedFile.CreateViewAccessor())
                        {
                            // 値(value) 取得
                            int offset = 0;
                            foreach (string key in keys)
                            {
                                // Value names are GUID strings and values are the token text
                                // written by SaveRegistory; the two-string OAuth2TokenInfo
                                // constructor converts both.
                                string value = (string)tokenKey.GetValue(key);

                                // コンバート
                                try
                                {
                                    WriteEntry(accessor, offset, new OAuth2TokenInfo(key, value), false);
                                    // The offset advances only after a successful write, so the
                                    // slot of an invalid value is reused by the next value.
                                    offset += ItemSize;
                                }
                                catch (Exception)
                                {
                                    Functions.DebugLog($"無効なデータ {key}");
                                }
                                // e.g. with capacity 102400, writing the slot at 101376 makes
                                // offset 102400, which exceeds 101376, so the loop stops; any
                                // remaining registry values are not loaded.
                                if (offset > accessor.Capacity - ItemSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // アプリケーションの初回実行時に、キー作成
                        regKey.CreateSubKey(TokenManagerRegKey);
                    }
                }
                catch (Exception ex)
                {
                    Functions.TraceLog(ex.Message);
                }
                finally
                {
                    if (tokenKey != null) tokenKey.Close();
                }
            });
        }

        /// <summary>
        /// レジストリ情報を 更新/削除
        /// </summary>
        /// <param name="guid">操作するトークン情報<br>備考：default を指定したら 全てのトークン情報を更新</br></param>
        public static void UpdateRegistory(Guid guid)
        {
            MemorySafeBlock(() =>
            {
                // A default GUID sweeps the memory for entries that CleanupUnusedToken cleared and
                // deletes their registry values.
                if (guid == default(Guid))
                {
                    using (var accessor = TokenMemoryMappedFile.CreateViewAccessor())
                    for (int offset = 0; offset <= accessor.Capacity - ItemSize; offset += ItemSize)
                    {
                        // A cleared flag with a nonzero length marks a removed entry, because
                        // CleanupUnusedToken leaves the length and payload behind; never-used
                        // slots read length 0 thanks to the zero-fill in CreateMemory. Cleared
                        // slots keep their data, so later sweeps delete the same values again, and
                        // RemoveRegistory traces the resulting DeleteValue error.
                        if (accessor.ReadBoolean(offset) == false)
                        {
                            // 空きエントリの場合
                            int length = accessor.ReadInt32(offset + LengthOffset);
                            if (length > 0)
                            {
                                byte[] binary = new byte[length];
                                accessor.ReadArray(offset + DataOffset, binary, 0, length);
                                OAuth2TokenInfo? info = OAuth2TokenInfo.Deserialization(binary);
                                if (info.HasValue)
                                {
                                    Functions.DebugLog($"トークン情報削除\t{info.Value.Guid}");
                                    RemoveRegistory(info.Value.Guid);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // GetEntry locks again on the same thread; LockData treats this as nested, so
                    // there is no wait on the mutex.
                    var token = GetEntry(guid);
                    if (token is object)
                    {
                        // 更新
                        Functions.DebugLog($"トークン情報更新 保存\t{guid}");
                        // Save and Remove act only in service mode, so in an application both
                        // branches only log.
                        SaveRegistory(new OAuth2TokenInfo(guid, token.Value));
                    }
                    else
                    {
                        // 削除
                        Functions.DebugLog($"トークン情報更新 削除\t{guid}");
                        RemoveRegistory(guid);
                    }
                }
            });
        }

        /// <summary>
        /// レジストリにトークン情報を格納
        /// </summary>
        public static void SaveRegistory(OAuth2TokenInfo token)
        {
            // マネージャーの場合のみ
            if (IsService)
            {
                RegistryKey regKey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
                RegistryKey tokenKey = null;
                try
                {
                    // Opened writable; if the key is missing, it is created on the first save.
                    tokenKey = regKey.OpenSubKey(TokenManagerRegKey, true);
                    if (tokenKey == null)
                    {
                        tokenKey = regKey.CreateSubKey(TokenManagerRegKey);
                    }

                    // レジストリ更新
                    tokenKey.SetValue(token.Guid.ToString(), token.Token.ToString("Registory"));
                }
                catch (Exception ex)
                {
                    // Registry errors are only traced and never reach the caller.
                    Functions.TraceLog(ex.Message);
                }
                finally
                {
                    if (tokenKey != null) tokenKey.Close();
                }
            }
        }


        /// <summary>
        /// レジストリにからトークン情報を削除
        /// </summary>
        /// <param name="guid">削除するトークン情報のGUID</param>
        public static void RemoveRegistory(Guid guid)
        {
            // マネージャーの場合のみ
            if (IsService)
            {
                RegistryKey regKey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
                RegistryKey tokenKey = null;
                try
                {
                    tokenKey = regKey.OpenSubKey(TokenManagerRegKey, true);
                    // Without the key there are no values to delete.
                    if (tokenKey != null)
                    {
                        tokenKey.DeleteValue(guid.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Includes the DeleteValue error raised when the value is already gone.
                    Functions.TraceLog(ex.Message);
                }
                finally
                {
                    if (tokenKey != null) tokenKey.Close();
                }
            }
        }
        #endregion

        #region ロック処理
        /// <summary>
        /// 共有メモリー作成
        /// ※「Local」プレフィックス付記：セッションが現在のログオン セッションに制限される
        /// ※「Global」プレフィックス付記：セッション0でも見ることができる
        /// </summary>
        /// <param name="size">メモリーサイズ(byte)</param>
        private static void CreateMemory(int size)
        {
            Functions.TraceLog($"共有メモリーを作成\t({Name_MemoryMappedFile}\tsize {size}byte)");

            // 「Everyone」グループには、各ユーザーのクライアントが使う読み書きだけを許可する
            // The ACL exists on Windows only; elsewhere the memory is created without one.
            var mmfSecurity = IsWindows ? new MemoryMappedFileSecurity() : null;
            mmfSecurity?.AddAccessRule(new AccessRule<MemoryMappedFileRights>(@"everyone",
                            MemoryMappedFileRights.ReadWrite,
                            AccessControlType.Allow));

            // Up to 60 attempts one second apart, so startup can block for about a minute before
            // giving up with IsReady false.
            for (int retryCount = 0; retryCount < 60; retryCount++)
            {
                // 共有メモリー作成
                MemorySafeBlock(() =>
                {
                    try
                    {
                        // On non-Windows, FileMode.Create replaces any leftover temp file.
                        TokenMemoryMappedFile = !IsWindows ? MemoryMappedFile.CreateFromFile(Path_MemoryMappedFile, FileMode.Create, null, size) :
                                                                            MemoryMappedFile.CreateNew(Name_MemoryMappedFile,
                                                                            size,
                                                                            MemoryMappedFileAccess.ReadWrite,
                                                                            MemoryMappedFileOptions.None,
                                                                            mmfSecurity,
                                                                            HandleInheritability.Inheritable);

                        // 初期化
                        using (var accessor = TokenMemoryMappedFile.CreateViewAccessor())
                        {
                            // The zero-fill makes every flag read false and every length 0;
                            // FindEntry and UpdateRegistory(default) rely on this to tell
                            // never-used slots from cleared ones.
                            var source = Enumerable.Repeat((byte)0, (int)accessor.Capacity).ToArray();
                            accessor.WriteArray(0, source, 0, source.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        Functions.TraceLog($"共有メモリー作成エラー\t0x{ex.HResult:X}\t{ex.Message}");
                        if (TokenMemoryMappedFile is object) // 以前の CreateNew もエラーだった場合
                        {
                            TokenMemoryMappedFile.Dispose();
                            TokenMemoryMappedFile = null;
                        }
                    }
                });

                if (TokenMemoryMappedFile is object)
                {
                    Functions.TraceLog($"共有メモリー作成OK\tRetry {retryCount}回");
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// 共有メモリー Mutex を作成
        /// ※「Local」プレフィックス付記：セッションが現在のログオン セッションに制限される
        /// ※「Global」プレフィックス付記：セッション0でも見ることができる
        /// </summary>
        private static bool CreateMutex()
        {
            Functions.TraceLog($"共有メモリー Mutex を作成\t({Name_TokenInfoMutex})");

            // 全てのアカウント(everyone) にミューテックスの操作を許可
            // The ACL exists on Windows only; elsewhere the mutex is created without one.
            var mutexSecurity = IsWindows ? new MutexSecurity() : null;
            mutexSecurity?.AddAccessRule(new MutexAccessRule(@"everyone", MutexRights.FullControl, AccessControlType.Allow));

            // Same retry scheme as CreateMemory: up to 60 attempts one second apart.
            for (int retryCount = 0; retryCount < 60; retryCount++)
            {
                try
                {
                    // 共有メモリー用ミューテックス
                    TokenInfoMutex = new Mutex(false, Name_TokenInfoMutex, out _, mutexSecurity);
                }
                catch (Exception ex)
                {
                    Functions.TraceLog($"共有メモリー Mutex 作成エラー\t0x{ex.HResult:X}\t{ex.Message}");
                    if (TokenInfoMutex is object)
                    {
                        TokenInfoMutex.Dispose();
                        TokenInfoMutex = null;
                    }
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            // False makes CreateManagerforService skip creating the memory entirely.
            return TokenInfoMutex != null;
        }

        /// <summary>
        /// 安全なトークン情報の操作
        /// </summary>
        /// <param name="func">動作</param>
        private static void MemorySafeBlock(Action func)
        {
            // Passed by ref so the finally knows whether a lock was taken even when LockData or
            // func throws; exceptions from func propagate to the caller after the unlock.
            bool isLock = false;
            try
            {
                if (LockData(ref isLock))
                {
                    func.Invoke();
                }
                else
                {
                    Functions.TraceLog("共有メモリー ロック異常");
                }
            }
            finally
            {
                if (isLock)
                {
                    UnlockData();
                }
            }
        }

        /// <summary>
        /// メモリーロック
        /// </summary>
        /// <param name="isLock">ロックの可否</param>
        private static bool LockData(ref bool isLock)
        {
            // The same thread already holds the lock, e.g. UpdateRegistory calling GetEntry; the
            // count goes up and no wait happens.
            if (LockThreadID == Thread.CurrentThread.ManagedThreadId) // ネストしたら無言でリターン
            {
                isLock = true;
            }
            else
            {
                // Service mode never opens the mutex here; its handle comes from CreateMutex, and
                // if that failed isLock stays false.
                if (!IsService && TokenInfoMutex == null)
                {
                    // 一度開いたハンドルはスレッド間で共有し、DestroyManager で破棄する
                    // Mono の名前付き Mutex はプロセス内だけなので、アプリケーション側は自分で作る (プロセス間ではロックしない)
                    TokenInfoMutex = IsWindows ? Mutex.OpenExisting(Name_TokenInfoMutex) : new Mutex(false, Name_TokenInfoMutex);
                }

                if (TokenInfoMutex is object)
                {
                    // サードパーティのセキュリティソリューション(CylancePROTECT)により 処理速度が著しく低下するのを対策
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    // Waits up to 60 seconds; on timeout isLock stays false and MemorySafeBlock
                    // skips the action.
                    isLock = TokenInfoMutex.WaitOne(60000);
                    stopwatch.Stop();
                }
            }

            if (isLock)
            {
                // The owner thread and depth are recorded only on success, for nested calls and
                // UnlockData.
                LockThreadID = Thread.CurrentThread.ManagedThreadId;
                LockCount++;
            }

            return isLock;
        }

        /// <summary>
        /// ロック解除
        /// </summary>
        private static void UnlockData()
        {
            // Only the outermost unlock releases the mutex: e.g. UpdateRegistory then GetEntry
            // takes the count from 1 to 2, the inner unlock goes 2→1 and keeps the mutex, and the
            // outer unlock goes 1→0 and releases it.
            if (--LockCount <= 0)
            {
                LockThreadID = -1; // for ReLock
                if (TokenInfoMutex != null) TokenInfoMutex.ReleaseMutex();
            }
        }
        #endregion
    }
}
