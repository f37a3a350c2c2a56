using System;
using System.Globalization;
using System.Windows;
using AppearanceElementsApp.Core.Base.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.Core.Business.Services.Localization;

/// <summary>
/// Looks up the app's texts: each LOC_* key is a string resource of the application (the string dictionary
/// merged in App.xaml), formatted with the given arguments in the current culture.
/// A LOC_* key that no resource holds gives null, so callers can fall back (<c>?? fallback</c>);
/// a text that is no LOC_* key is returned as it is, formatted with the arguments.
/// </summary>
public class LocalizationService : ILocalizationService
{
    #region Constants

    private const string KeyPrefix = "LOC_";

    #endregion

    #region ILocalizationService

    public string GetStringFromKey(string key) => GetStringFromKey(key, Array.Empty<object>());

    /// <summary>
    /// A single argument is wrapped in its own array, so an object[] passed here becomes one format
    /// argument instead of being spread over {0}, {1} and so on.
    /// </summary>
    public string GetStringFromKey(string key, object argument) => GetStringFromKey(key, new[] { argument });

    public string GetStringFromKey(string key, params object[] arguments)
    {
        var template = Lookup(key);
        // With no arguments the template is returned unformatted, so braces in it stay literal. A
        // missing key passes null through for the caller's fallback.
        if (template == null || arguments == null || arguments.Length == 0)
            return template;

        try
        {
            // If the template and argument count do not match, string.Format throws
            // FormatException.
            return string.Format(CultureInfo.CurrentCulture, template, arguments);
        }
        catch (FormatException e)
        {
            // A bad template or argument count is logged, and the raw template is shown; the
            // exception does not reach the caller.
            RLog.Warning(e, "Text {key} does not fit its {count} argument(s); shown unformatted.", key, arguments.Length);
            return template;
        }
    }

    #endregion

    #region Private methods

    /// <summary>The text of a LOC_* key from the application's resources (looked up on the UI thread), or the text itself.</summary>
    private static string Lookup(string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;
        // The prefix check is ordinal and case-sensitive, so "loc_X" is treated as plain text and
        // returned as it is.
        if (!key.StartsWith(KeyPrefix, StringComparison.Ordinal))
            return key;

        // Before the application object exists, or after it is gone, no resource can be found, so
        // the result is null.
        var application = Application.Current;
        if (application == null)
            return null;

        string text = null;
        // TryFindResource belongs to the Application, which is a dispatcher object, so the lookup
        // runs through its dispatcher. A resource that is not a string gives null as well.
        DispatcherHelper.ExecuteWithDispatcher(application.Dispatcher, () => text = application.TryFindResource(key) as string);
        if (text == null)
            RLog.Warning("No text for localisation key {key}.", key);
        return text;
    }

    #endregion
}
