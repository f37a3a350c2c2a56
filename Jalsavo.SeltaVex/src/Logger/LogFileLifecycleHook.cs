using System.IO;
using System.Text;
using Serilog.Sinks.File;


namespace Jalsavo.SeltaVex.Logger;

//Captures current log file name in RLog
public class LogFileLifecycleHook : FileLifecycleHooks
{
    public override Stream OnFileOpened(string path, Stream underlyingStream, Encoding encoding)
    {
        // Read before the name is replaced, so the first file opened is not announced, only later
        // ones.
        bool isLog = !string.IsNullOrEmpty(RLog.LogFilename);
        // Store the opened log file's name in RLog
        RLog.LogFilename = path;
        if (isLog)
        {
            RLog.Info("Log filename: " + RLog.LogFilename);
        }

        return base.OnFileOpened(path, underlyingStream, encoding);
    }
}
