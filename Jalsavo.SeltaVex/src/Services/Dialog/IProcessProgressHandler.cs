namespace Jalsavo.SeltaVex.Services.Dialog;

/// <summary>
/// Drives a progress window opened by <see cref="IDialogService.ShowProgressWindow"/>: its title, its steps,
/// the progress of each step, and closing it. Closing the window by hand cancels
/// <see cref="CancellationTokenSource"/> when the caller has set one.
/// </summary>
public interface IProcessProgressHandler
{
    /// <summary>The source the window cancels when the user closes it before the process ends.</summary>
    CancellationTokenSource? CancellationTokenSource { get; set; }

    /// <summary>Sets the progress (0..1) of one step; the steps after it are reset to 0.</summary>
    void SetProgress(double progress, int step = 0);

    /// <summary>Replaces the steps; titles starting with "LOC" are localisation keys.</summary>
    void SetSteps(IEnumerable<string> stepTitles);

    /// <summary>Sets the window title; a title starting with "LOC" is a localisation key.</summary>
    void SetTitle(string title);

    /// <summary>Closes the window.</summary>
    void Close();
}
