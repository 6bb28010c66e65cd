namespace CalmeLix
{
    /// <summary>
    /// タスク共通情報
    /// </summary>
    public static class TaskInfo
    {
        private static readonly object Lockobj = new object();

        /// <summary>
        /// 次に割り当てるタスクID
        /// </summary>
        public static int NextTaskID { get; set; } = 1;

        /// <summary>
        /// サービス終了中
        /// </summary>
        public static bool IsEndService { get; set; }

        /// <summary>
        /// 新しいタスクIDを払い出す
        /// </summary>
        public static int CreateNextTaskID()
        {
            lock (Lockobj)
            {
                return NextTaskID++;
            }
        }
    }
}
