/*
 * Maps integer message ids to localized text for a client UI. ErrorMsgInferface holds the ids:
 * MSG_IN_ENG and MSG_IN_JPN pick a column, and the other constants pick a row in one of the two
 * message tables. Each message class gets a UtilStrByteMode at construction. On every lookup it
 * asks that object whether the locale's default language is Japanese, then reads row msgId, column
 * 0 or 1, of its static table. An id outside the table yields null instead of an exception.
 */
using System;

namespace browserClient
{
    /// <summary>
    /// Constant groups reuse values, so the meaning of an id depends on which class it is passed
    /// to. For example, 1 is WRONG_FORMAT_NUMBER for ErrorMsg and MSG_CONFIRM_DELETE for
    /// ConfirmMsg.
    /// </summary>
    internal class ErrorMsgInferface
    {
        /// <summary>
        /// These are column indexes within each table row: 0 is the English text and 1 is the
        /// Japanese text.
        /// </summary>
        public const int MSG_IN_ENG = 0;
        public const int MSG_IN_JPN = 1;
        public const int WRONG_FORMAT_RANGE = 0;
        public const int WRONG_FORMAT_NUMBER = 1;
        public const int WRONG_FORMAT_DATE = 2;
        /// <summary>
        /// The rows at these ids hold every month or weekday name in one space-separated string
        /// rather than a single message.
        /// </summary>
        public const int MONTHS_PTR = 3;
        public const int DAYS_PTR = 4;
        public const int WRONG_FORMAT_TIME = 5;
        public const int WRONG_FORMAT_LOGICAL = 6;
        public const int CONTROL_MUST_BE_UPDATED = 7;
        public const int INVALID_NUMBER = 8;
        public const int MODIFY_CANCELED_QUERY_MODE = 9;
        public const int ROW_NOT_FOUND_IN_TABLE = 10;
        public const int CURSOR_CANNOT_PARK_ON_ANY_CONTROL = 11;
        public const int DATEHEB_MONTH_STR = 16;
        public const int DATEHEB_DOW_STR = 17;
        public const int MSG_CONFIRM_CANCEL = 0;
        public const int MSG_CONFIRM_DELETE = 1;
        public const int MSG_CONFIRM_UPDATE = 2;
    }
}
namespace browserClient
{
    internal class ConfirmMsg
    {
        private readonly UtilStrByteMode utilStrByteMode;

        /// <summary>
        /// Row order matches MSG_CONFIRM_CANCEL, MSG_CONFIRM_DELETE and MSG_CONFIRM_UPDATE (0 to
        /// 2), and each row is {English, Japanese} to match the MSG_IN_* column indexes.
        /// </summary>
        private static string[][] message_tbl = new string[][]
        {
            new string[] { "Confirm Cancel Operation?", "中断しますか？" },
            new string[] { "Confirm Delete Operation?", "削除しますか？" },
            new string[] { "Confirm Update?", "更新しますか？" }
        };

        protected internal ConfirmMsg(UtilStrByteMode utilStrByteMode_)
        {
            utilStrByteMode = utilStrByteMode_;
        }

        /// <summary>
        /// The locale is checked on every call, so the result follows the current setting. On a
        /// Japanese locale, getMessageString(MSG_CONFIRM_UPDATE) reads message_tbl[2][1].
        /// </summary>
        protected internal virtual string getMessageString(int msgId)
        {
            int lang_id;
            if (utilStrByteMode.isLocaleDefLangJPN())
            {
                lang_id = ErrorMsgInferface.MSG_IN_JPN;
            }
            else
            {
                lang_id = ErrorMsgInferface.MSG_IN_ENG;
            }

            // A msgId below 0 or above 2 makes the array access throw, and the catch turns that
            // into null, so callers must handle a null result.
            try
            {
                return message_tbl[msgId][lang_id];
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
    }
}
namespace browserClient
{
    internal class ErrorMsg
    {
        private readonly UtilStrByteMode utilStrByteMode;

        /// <summary>
        /// Row order must stay aligned with ErrorMsgInferface ids 0 through 11, because inserting a
        /// row shifts every later message to a different id.
        /// </summary>
        private static string[][] message_tbl = new string[][]
        {
            new string[] { "Valid control input range is: ", "入力範囲: " },
            new string[] { "Bad number", "数字を入力してください." },
            new string[] { "Bad date", "日付が不正です." },
            new string[] { "January February March April May June July August September October November December", "1月 2月 3月 4月 5月 6月 7月 8月 9月 10月 11月 12月" },
            new string[] { "Sunday Monday Tuesday Wednesday Thursday Friday Saturday", "日曜日 月曜日 火曜日 水曜日 木曜日 金曜日 土曜日" },
            new string[] { "Bad time", "時間が不正です." },
            new string[] { "Bad logical", "論理型が不正です." },
            new string[] { "Control must be updated", "データを入力してください." },
            new string[] { "Invalid number", "数字を入力してください." },
            new string[] { "Warning - modify operation canceled due to task Query mode", "警告：照会モードのためレコードは修正できません." },
            new string[] { "Row not found in table: ", "レコードが見つかりません: " },
            new string[] { "Cursor cannot park on any control", "カーソルがパークできる項目がありません." }
        };

        protected internal ErrorMsg(UtilStrByteMode utilStrByteMode_)
        {
            utilStrByteMode = utilStrByteMode_;
        }

        /// <summary>
        /// Same lookup as in ConfirmMsg: picks the language column, then returns null for any id
        /// outside the twelve rows.
        /// </summary>
        protected internal virtual string getMessageString(int msgId)
        {
            int lang_id;
            if (utilStrByteMode.isLocaleDefLangJPN())
            {
                lang_id = ErrorMsgInferface.MSG_IN_JPN;
            }
            else
            {
                lang_id = ErrorMsgInferface.MSG_IN_ENG;
            }

            try
            {
                return message_tbl[msgId][lang_id];
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
    }
}
