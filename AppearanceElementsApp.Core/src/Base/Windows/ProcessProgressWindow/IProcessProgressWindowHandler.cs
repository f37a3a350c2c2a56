/*
 * Declares control of a progress window: progress and step, title, step list, closing, plus a
 * settable CancellationTokenSource.
 */
using System.Collections.Generic;
using System.Threading;

namespace AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow
{
    public interface IProcessProgressWindowHandler
    {
        void SetProgress(double progress, int step = 0);
        void SetTitle(string title);
        void Close();
        CancellationTokenSource CancellationTokenSource { get; set; }

        void SetSteps(IEnumerable<string> stepTitles);
    }
}
