using System;
using browserClient;

// Prints the error text and the confirmation text of each message id on the command line, in
// the language of the current culture (set from LC_ALL or LANG).
UtilStrByteMode utilStrByteMode = new UtilStrByteMode();
ErrorMsg errorMsg = new ErrorMsg(utilStrByteMode);
ConfirmMsg confirmMsg = new ConfirmMsg(utilStrByteMode);

foreach (string arg in args)
{
    int msgId = Int32.Parse(arg);
    Console.WriteLine(msgId + " error:   " + (errorMsg.getMessageString(msgId) ?? "(none: no such error message)"));
    Console.WriteLine(msgId + " confirm: " + (confirmMsg.getMessageString(msgId) ?? "(none: no such confirmation message)"));
}
