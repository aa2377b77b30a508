/*
 * Checks that error and confirmation lookups answer in English or Japanese depending on the
 * culture at the moment of the call, and give null for ids outside their tables. The culture is
 * process-visible state on this thread, so the test saves it and restores it in finally.
 */
using System.Globalization;
using browserClient;
using Xunit;

public class MessageTests
{
    [Fact]
    public void LookupsFollowTheCurrentCultureAndGiveNullOutsideTheTables()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        UtilStrByteMode utilStrByteMode = new UtilStrByteMode();
        ErrorMsg errorMsg = new ErrorMsg(utilStrByteMode);
        ConfirmMsg confirmMsg = new ConfirmMsg(utilStrByteMode);
        try
        {
            // The objects are built once and only the culture changes, showing that the language
            // is chosen on each lookup and not at construction.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal("Bad number", errorMsg.getMessageString(ErrorMsgInferface.WRONG_FORMAT_NUMBER));
            Assert.Equal("Confirm Delete Operation?", confirmMsg.getMessageString(ErrorMsgInferface.MSG_CONFIRM_DELETE));
            Assert.Equal("Bad time", errorMsg.getMessageString(ErrorMsgInferface.WRONG_FORMAT_TIME));

            CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
            Assert.Equal("数字を入力してください.", errorMsg.getMessageString(ErrorMsgInferface.WRONG_FORMAT_NUMBER));
            Assert.Equal("削除しますか？", confirmMsg.getMessageString(ErrorMsgInferface.MSG_CONFIRM_DELETE));

            Assert.Equal("カーソルがパークできる項目がありません.", errorMsg.getMessageString(ErrorMsgInferface.CURSOR_CANNOT_PARK_ON_ANY_CONTROL));
            // Ids past the end of a table and negative ids both give null rather than throwing.
            Assert.Null(errorMsg.getMessageString(12));
            Assert.Null(confirmMsg.getMessageString(3));
            Assert.Null(errorMsg.getMessageString(-1));
            Assert.Null(confirmMsg.getMessageString(-1));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
