namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// Decides how a given exception should be handled.
///
/// A <c>Terminate</c> decision should be rare — reserved for a fault that would
/// leave the process in a genuinely unrecoverable state. The cost of a false
/// terminate is high.
///
/// <c>Terminate</c> is returned only when the runtime itself reports that it is
/// shutting down; every other non-ignored exception yields <c>MarkUnstable</c>.
/// Fill <see cref="_ignoredExceptionMarkers"/> with markers (e.g. ".WebView2.") for
/// exceptions that are clearly non-fatal, so <see cref="Decide"/> returns <c>Ignore</c>
/// and no warning dialog is shown. Try/catch/finally keeps the semantics safe; only
/// the UI/instability reaction is suppressed.
/// </summary>
public static class FailurePolicy
{
    /// <summary>
    /// Markers are matched as plain substrings of the signature built in IsIgnored. The surrounding
    /// dots limit a match to a whole dotted segment of a type, namespace or frame name.
    /// </summary>
    private static readonly string[] _ignoredExceptionMarkers = [ ".WebView2." ];

    /// <param name="runtimeIsTerminating">
    /// True when the CLR itself reports it is shutting down after an unhandled
    /// exception. Only in that case is <see cref="FailureResponse.Terminate"/>
    /// the correct answer — a genuinely unrecoverable state.
    /// </param>
    public static FailureResponse Decide(FailureOrigin origin, Exception exception, bool runtimeIsTerminating = false)
    {
        // Ignore takes precedence over everything, including a runtime that is already
        // terminating.
        if (IsIgnored(exception)) return FailureResponse.Ignore;

        // Terminate only when the CLR is genuinely tearing the process
        // down — never for an ordinary exception, however it originated.
        return origin == FailureOrigin.Secondary && runtimeIsTerminating
            ? FailureResponse.Terminate
            : FailureResponse.MarkUnstable;
    }

    /// <summary>
    /// Only the exception and its immediate inner exception are inspected, by type name and stack
    /// trace. Deeper inner exceptions are not searched, and a null exception is never ignored.
    /// </summary>
    public static bool IsIgnored(Exception? exception)
    {
        if (exception == null) return false;
        var sig = $"{exception.GetType()}{exception.StackTrace}{exception.InnerException?.GetType()}{exception.InnerException?.StackTrace}";
        return _ignoredExceptionMarkers.Any(sig.Contains);
    }
}
