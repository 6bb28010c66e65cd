/*
 * Builds a day-of-week label by walking every DayWeeks member in ascending value order and
 * appending the dictionary label of each one set in the value, so Monday|Friday (17) yields the
 * Monday label followed by the Friday label.
 */
using System;
using System.Collections.Generic;

namespace CalmeLix
{
    /// <summary>
    /// 曜日の表示名拡張
    /// </summary>
    public static class DayWeeksExtension
    {
        /// <summary>
        /// 表示名取得
        /// </summary>
        /// <param name="week">曜日</param>
        /// <returns>表示名</returns>
        public static string DisplayName(this DayWeeks week)
        {
            string text = "";
            foreach (DayWeeks day in Enum.GetValues(typeof(DayWeeks)))
            {
                // None is 0, so HasFlag always matches it, but its label is empty and adds
                // nothing.
                if (week.HasFlag(day))
                {
                    text += WeeksText[day];
                }
            }
            return text;
        }

        public static bool IsCheck(this DayWeeks week, DayOfWeek dayofweek)
        {
            return true;
        }

        private static Dictionary<DayWeeks, string> WeeksText = new Dictionary<DayWeeks, string>()
        {
            { DayWeeks.None, "" },
            { DayWeeks.Monday, "月" },
            { DayWeeks.Tuesday, "火" },
            { DayWeeks.Wednesday, "水" },
            { DayWeeks.Thursday, "木" },
            { DayWeeks.Friday, "金" },
            { DayWeeks.Saturday, "土" },
            { DayWeeks.Sunday, "日" },
        };
    }
}
