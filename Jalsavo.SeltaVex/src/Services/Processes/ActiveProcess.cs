using System.Diagnostics;

namespace Jalsavo.SeltaVex.Services.Processes;

/// <summary>
/// A program started by <see cref="IProcessesService"/>.
/// </summary>
public sealed class ActiveProcess
{
    #region Fields

    private readonly Process _process;

    #endregion

    internal ActiveProcess(Process process)
    {
        _process = process;
        _process.EnableRaisingEvents = true;
        _process.Exited += (_, e) => Exited?.Invoke(this, e);
    }

    /// <summary>Raised when the program ends.</summary>
    public event EventHandler? Exited;

    public int Id => _process.Id;

    public bool HasExited => _process.HasExited;

    /// <summary>Ends the program and the programs it started.</summary>
    public void Kill()
    {
        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
        }
    }
}
