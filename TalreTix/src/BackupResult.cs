/*
 * Collects the counters and timings of one backup run in public fields. ResultLogout writes them
 * to the trace log as label and value pairs, with times in msec and capacities in bytes. Two
 * exception types let backup code end a run: AbortException for a stop order, and
 * BackupErrorException, which carries the event log code to record.
 */
using CalmeLix;
using System;

namespace TalreTix
{
    /// <summary>
    /// バックアップの実行結果を記録する構造体です
    /// </summary>
    public class BackupResult
    {
        /// <summary>
        /// 対象フォルダの総数
        /// </summary>
        public int TotalFolderCount;
        /// <summary>
        /// 作成したフォルダ数
        /// </summary>
        public int CreateFolderCount;
        /// <summary>
        /// 作成に失敗したフォルダ数
        /// </summary>
        public int CreateFailedFolderCount;
        /// <summary>
        /// フォルダが既に存在している場合のフォルダ数
        /// </summary>
        public int ExitstsFolderCount;

        /// <summary>
        /// 対象ファイルの総数
        /// </summary>
        public int TotalFileCount;
        /// <summary>
        /// アップロード成功したファイル数
        /// </summary>
        public int SuccessFileCount;
        /// <summary>
        /// アップロードに失敗したファイル数
        /// </summary>
        public int FailedFileCount;
        /// <summary>
        /// バックアップしなかったファイル数
        /// </summary>
        public int NoUploadFileCount;

        /// <summary>
        /// 削除したバックアップ先のフォルダ数
        /// </summary>
        public int TargetDeleteFolderCount;
        /// <summary>
        /// 削除に失敗したバックアップ先のフォルダ数
        /// </summary>
        public int TargetDeleteErrorFolderCount;
        /// <summary>
        /// 削除したバックアップ先のファイル数
        /// </summary>
        public int TargetDeleteFileCount;
        /// <summary>
        /// 削除に失敗したバックアップ先のファイル数
        /// </summary>
        public int TargetDeleteErrorFileCount;

        /// <summary>
        /// 退避したフォルダ数
        /// </summary>
        public int EvacuationFolderCount;
        /// <summary>
        /// 退避したファイル数
        /// </summary>
        public int EvacuationFileCount;

        /// <summary>
        /// バックアップにかかった時間
        /// </summary>
        public long BackupExeTime;
        /// <summary>
        /// バックアップ処理にかかった時間
        /// </summary>
        public long BackupTime;
        /// <summary>
        /// バックアップ先データの削除処理にかかった時間
        /// </summary>
        public long DeleteTime;
        /// <summary>
        /// バックアップ対象フォルダの使用容量
        /// </summary>
        public long UsedCapacity;
        /// <summary>
        /// バックアップ対象フォルダの使用容量を算出するのにかかった時間
        /// </summary>
        public long UsedCapacityTime;

        /// <summary>
        /// バックアップ先にしか存在しないフォルダの数
        /// </summary>
        public int? TargetOnlyFolderCount;
        /// <summary>
        /// バックアップ先にしか存在しないファイルの数
        /// </summary>
        public int? TargetOnlyFileCount;
        /// <summary>
        /// バックアップ先にしか存在しないファイルの使用容量
        /// </summary>
        public long TargetOnlyCapacity;
        /// <summary>
        /// バックアップ先にしか存在しないファイルの容量を算出するのにかかった時間
        /// </summary>
        public long TargetOnlyCapacityTime;

        /// <summary>
        /// 存在しないことを見つけた日を記録するのにかかった時間
        /// </summary>
        public long NotExistsDateMarkTime;
        /// <summary>
        /// 存在しないことを見つけた日を取得するのにかかった時間
        /// </summary>
        public long GetNotExistsDateTime;

        /// <summary>
        /// 拡張子でファイルが除外された数
        /// </summary>
        public long ExtentionsCheckCount;

        /// <summary>
        /// ファイルサイズでファイルが除外された数
        /// </summary>
        public long FileSizeCheckCount;

        /// <summary>
        /// サポート外文字でフォルダが除外された数
        /// </summary>
        public long IlligalFolderNameCodeCount;

        /// <summary>
        /// サポート外文字でファイルが除外された数
        /// </summary>
        public long IlligalFileNameCodeCount;

        /// <summary>
        /// サービスの再起動が実行された回数
        /// </summary>
        public long RebootTotalCount;

        /// <summary>
        /// このクラスが保持するバックアップ結果の情報をログとして出力します
        /// </summary>
        public void ResultLogout()
        {
            // Lines are written as label, tab, value, so the log splits into two columns. Two
            // leading spaces mark a top-level figure and four mark a detail under it. The order is
            // folders, files, exclusions, then deletions, times and capacities.
            Functions.TraceLog("  対象フォルダ数\t" + TotalFolderCount.ToString());

            // When the setting not to create folders without files is on, the three
            // folder-creation lines are omitted whatever the counters hold.
            if (!Config.IsNotCreateFolderWithoutFiles)
            {
                // フォルダを作成しない設定が無効な場合はフォルダ作成情報を出力
                Functions.TraceLog("    作成したフォルダ数\t" + CreateFolderCount.ToString());
                // Failed creations are listed separately from created folders, so these lines need
                // not add up to the total folder count.
                Functions.TraceLog("    作成失敗フォルダ数\t" + CreateFailedFolderCount.ToString());
                Functions.TraceLog("    存在していたフォルダ数\t" + ExitstsFolderCount.ToString());
            }

            // From here on, most lines appear only when their value is above zero. A zero counter
            // and one never touched during the run both leave no line.
            if (EvacuationFolderCount > 0)
            {
                Functions.TraceLog("    退避したフォルダ数\t" + EvacuationFolderCount.ToString());
            }
            // The target-only counts are nullable. Null suppresses the line, while a value of 0 is
            // still written as "0", unlike the zero-checked counters around it.
            if (null != TargetOnlyFolderCount)
            {
                Functions.TraceLog("    バックアップ元に存在しないフォルダ数\t" + TargetOnlyFolderCount.Value.ToString());
            }

            // The total and the three file outcome lines are always written, zeros included, so
            // every log shows the file summary.
            Functions.TraceLog("  対象ファイル数\t" + TotalFileCount.ToString());
            Functions.TraceLog("    バックアップ成功ファイル数\t" + SuccessFileCount.ToString());
            Functions.TraceLog("    バックアップ失敗ファイル数\t" + FailedFileCount.ToString());
            // Skipped files are reported apart from failures, so success plus failure can be less
            // than the total.
            Functions.TraceLog("    バックアップしなかったファイル数\t" + NoUploadFileCount.ToString());

            if (EvacuationFileCount > 0)
            {
                Functions.TraceLog("    退避したファイル数\t" + EvacuationFileCount.ToString());
            }
            if (null != TargetOnlyFileCount)
            {
                Functions.TraceLog("    バックアップ元に存在しないファイル数\t" + TargetOnlyFileCount.Value.ToString());
            }

            // The exclusion counters are long while the other counts are int. Each one is logged
            // only when positive, under the file section.
            if (ExtentionsCheckCount > 0)
            {
                Functions.TraceLog("    拡張子制限で除外されたファイル数\t" + ExtentionsCheckCount.ToString());
            }
            if (FileSizeCheckCount > 0)
            {
                Functions.TraceLog("    ファイルサイズ制限で除外されたファイル数\t" + FileSizeCheckCount.ToString());
            }
            // Folder and file name exclusions are kept in two separate counters and logged on
            // separate lines.
            if (IlligalFolderNameCodeCount > 0)
            {
                Functions.TraceLog("    サポート外文字コードで除外されたフォルダ数\t" + IlligalFolderNameCodeCount.ToString());
            }
            if (IlligalFileNameCodeCount > 0)
            {
                Functions.TraceLog("    サポート外文字コードで除外されたファイル数\t" + IlligalFileNameCodeCount.ToString());
            }

            // Backup time is always written, even as 0 msec. The deletion time below is written
            // only when positive.
            Functions.TraceLog("  バックアップ処理にかかった時間\t" + BackupTime.ToString() + " msec");
            // The four deletion counters are each checked on their own, so a run with only failed
            // deletions shows just the failure lines.
            if (TargetDeleteFolderCount > 0)
            {
                Functions.TraceLog("  削除したバックアップ先のフォルダ数\t" + TargetDeleteFolderCount.ToString());
            }
            if (TargetDeleteErrorFolderCount > 0)
            {
                Functions.TraceLog("  削除に失敗したバックアップ先のフォルダ数\t" + TargetDeleteErrorFolderCount.ToString());
            }
            if (TargetDeleteFileCount > 0)
            {
                Functions.TraceLog("  削除したバックアップ先のファイル数\t" + TargetDeleteFileCount.ToString());
            }
            if (TargetDeleteErrorFileCount > 0)
            {
                Functions.TraceLog("  削除に失敗したバックアップ先のファイル数\t" + TargetDeleteErrorFileCount.ToString());
            }

            // A DeleteTime of 0 omits the line, which also covers runs where no deletion step took
            // place.
            if( DeleteTime > 0 )
            {
                Functions.TraceLog("  削除にかかった時間\t" + DeleteTime.ToString() + " msec");
            }

            // The capacity and its calculation time share one line, gated on the capacity alone.
            // For example, UsedCapacity 0 with UsedCapacityTime 15 writes nothing, so the 15 msec
            // is never logged.
            if (UsedCapacity > 0)
            {
                Functions.TraceLog("  使用容量\t" + UsedCapacity.ToString() + " bytes\t算出時間\t" + UsedCapacityTime.ToString() + " msec");
            }

            // This follows the same rule: TargetOnlyCapacityTime appears only beside a positive
            // TargetOnlyCapacity and has no line of its own.
            if (TargetOnlyCapacity > 0)
            {
                Functions.TraceLog("  バックアップ先にしか存在しないファイル容量\t" + TargetOnlyCapacity.ToString() + " bytes\t算出時間\t" + TargetOnlyCapacityTime.ToString() + " msec");
            }

            // The times for recording and for reading not-exists dates are logged separately, each
            // only when above zero.
            if ( NotExistsDateMarkTime > 0 )
            {
                Functions.TraceLog("  存在しないことを見つけた日を記録するのにかかった時間\t" + NotExistsDateMarkTime.ToString() + " msec");
            }

            if ( GetNotExistsDateTime > 0 )
            {
                Functions.TraceLog("  存在しないことを見つけた日を取得するのにかかった時間\t" + GetNotExistsDateTime.ToString() + " msec");
            }

            // The restart count comes last and is omitted when no restart occurred.
            if ( RebootTotalCount > 0 )
            {
                Functions.TraceLog("  サービスの再起動が実行された回数\t" + RebootTotalCount.ToString());
            }
        }
    }

    /// <summary>
    /// サービスの停止命令を受け取ったときに発生される例外です
    /// </summary>
    public class AbortException : Exception
    {
    }

    /// <summary>
    /// バックアップ中にエラーが発生した時に発生される例外です
    /// </summary>
    public class BackupErrorException : Exception
    {
        /// <summary>
        /// Only the constructor assigns this, so the code chosen when the exception is built is the
        /// one that reaches the event log.
        /// </summary>
        public EventLogID LogID { get; private set; }

        /// <summary>
        /// メッセージを指定して例外を構築します
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="logid">イベントログに記録するエラーコード</param>
        public BackupErrorException(string msg, EventLogID logid = EventLogID.BackupFailed)
            : base(msg)
        {
            // When the caller gives no code, BackupFailed is used, so every BackupErrorException
            // carries an event log code.
            LogID = logid;
        }
    }
}
