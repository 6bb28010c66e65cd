/*
 * Maps each Statuses value to its Japanese display label through a private static dictionary.
 */
using System.Collections.Generic;

namespace CalmeLix
{
    /// <summary>
    /// 状態の表示名拡張
    /// </summary>
    public static class StatusesExtension
    {
        /// <summary>
        /// 表示名取得
        /// </summary>
        /// <param name="stat">状態</param>
        /// <returns>表示名</returns>
        public static string DisplayName(this Statuses stat)
        {
            // The indexer throws KeyNotFoundException for a value with no entry, such as an
            // integer outside 0 to 7 cast to Statuses.
            return StatusesText[stat];
        }

        /// <summary>
        /// Holds one entry for each of the eight Statuses members.
        /// </summary>
        private static Dictionary<Statuses, string> StatusesText = new Dictionary<Statuses, string>()
        {
            { Statuses.Waiting, "待機中" },
            { Statuses.Unexecuted, "未実行" },
            { Statuses.Ready, "実行待ち" },
            { Statuses.Running, "バックアップ中" },
            { Statuses.StopProcessing, "停止処理中" },
            { Statuses.Deleting, "削除中" },
            { Statuses.Invalid, "無効" },
            { Statuses.Error, "エラー中断" },
        };
    }
}
