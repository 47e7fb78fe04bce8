using System;

namespace Brimevex.Global
{
    public static class DateHelpers
    {
        /// <summary>
        /// Russian text for a date near today, such as "вчера в 14:30" or "завтра в 09:00". Other
        /// dates give null when isNearOnly is set, so the caller formats them itself, and otherwise
        /// "3 дня назад" or "через 3 дня".
        /// </summary>
        public static string GetPrettyDateDifference(this DateTime date, bool isNearOnly)
        {
            var days = (date.Date - DateTime.Today).Days;
            switch (days)
            {
                case -2: return $"позавчера в {date:HH:mm}";
                case -1: return $"вчера в {date:HH:mm}";
                case 0: return $"сегодня в {date:HH:mm}";
                case 1: return $"завтра в {date:HH:mm}";
                case 2: return $"послезавтра в {date:HH:mm}";
            }

            if (isNearOnly)
                return null;

            var count = Math.Abs(days);
            var text = $"{count} {TextHelpers.Case(count, "день", "дня", "дней")}";
            return days < 0 ? $"{text} назад" : $"через {text}";
        }
    }
}
