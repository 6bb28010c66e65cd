using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TalreTix
{
  public class WriteEventLogEventArgs : EventArgs
  {
    public string Message;
    public CalmeLix.EventLogID LogID;
    /// <summary>
    /// Passes the message through unchanged, unlike the task-failure overload, which builds its own
    /// text.
    /// </summary>
    public WriteEventLogEventArgs(string message, CalmeLix.EventLogID eventLogID)
    {
      Message = message;
      LogID = eventLogID;
    }
    public WriteEventLogEventArgs(string taskname, string error, CalmeLix.EventLogID eventLogID)
    {
      // Fixed Japanese failure text; the task name goes inside the brackets on the first line and
      // the error text on a second line after the \n break.
      Message = string.Format("バックアップタスク「{0}」の実行に失敗しました。\nエラー[{1}]",taskname, error);
      LogID = eventLogID;
    }
  }
  public class WriteReportFileEventArgs : EventArgs
  {
    public string Message;
    public WriteReportFileEventArgs(string message)
    {
      Message = message;
    }
  }
}
