using System.Reflection;

namespace CalmeLix
{
    /// <summary>
    /// ログ出力補助
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// "クラス名.メソッド名" を取得
        /// </summary>
        public static string ShortMethodName(MethodBase method)
        {
            return method.DeclaringType.Name + "." + method.Name;
        }
    }
}
