using System;
using System.Windows.Threading;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>Classifies the origin of an unhandled exception.</summary>
public enum FailureOrigin
{
    /// <summary>An unhandled exception thrown on a background thread (no async context whatsoever).</summary>
    AppDomain,

    /// <summary>An exception thrown on the WPF dispatcher's message-processing loop.</summary>
    Dispatcher,

    /// <summary>An exception observed on an abandoned Task whose result nobody awaited.</summary>
    UnobservedTask,

    /// <summary>Other name of <see cref="AppDomain"/>: a failure outside the UI thread's own handling.</summary>
    Secondary = AppDomain,
}

/// <summary>The application's required outcome once a failure has been characterised.</summary>
public enum FailureResponse
{
    /// <summary>Swallow the event and carry on. Only valid for a small, explicit set of known-safe patterns.</summary>
    Ignore,

    /// <summary>Trip the instability latch and leave the application running, so the next user-initiated operation can shut down cleanly before anything fails un-attended.</summary>
    MarkUnstable,

    /// <summary>Shut the application down now — within the grace window — rather than letting it continue as a black hole.</summary>
    Terminate,
}
