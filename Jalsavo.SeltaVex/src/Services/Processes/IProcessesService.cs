namespace Jalsavo.SeltaVex.Services.Processes;

/// <summary>
/// Starts helper programs whose output the application follows line by line.
/// </summary>
public interface IProcessesService
{
    /// <summary>
    /// Starts <paramref name="fileName"/> in <paramref name="workingDirectory"/> with extra environment variables
    /// (a PATH entry is put in front of the current PATH) and hands each output and error line to the callbacks.
    /// </summary>
    /// <param name="killOnExit">Whether the program is ended when this application exits.</param>
    ActiveProcess StartProcess(
        string fileName,
        string arguments,
        string workingDirectory,
        IDictionary<string, string> environment,
        bool killOnExit,
        Action<string> onOutput,
        Action<string> onError);
}
