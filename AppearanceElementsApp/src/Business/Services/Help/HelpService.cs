/*
 * Opens embedded HTML help documents in one reusable window. ShowHelp turns an article key or a
 * document id into a manifest resource name through FindDocumentId, which falls back to the
 * default article when the id is not embedded. It then reads the HTML and hands it to a fresh
 * WebBrowser that becomes the window's content.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Business.Settings;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.Help;

/// <summary>
/// Shows the help documents embedded in the application (one HTML file per <see cref="HelpArticles"/> id)
/// in a help window.
/// </summary>
public class HelpService : IHelpService
{
    #region Fields

    private const string _resourcePrefix = "AppearanceElementsApp.Resources.Help.";
    private const string _resourceSuffix = ".html";

    private static readonly Assembly _assembly = typeof(HelpService).Assembly;

    /// <summary>
    /// Kept between calls so that later help requests reuse the open window; once it has been
    /// closed and is no longer loaded, the next request creates a new one.
    /// </summary>
    private Window _helpWindow;

    #endregion

    /// <inheritdoc />
    public void ShowHelp(HelpArticleKey key) => ShowHelp(HelpArticles.GetDocId(key));

    /// <inheritdoc />
    public void ShowHelp(string documentId)
    {
        string resourceName = FindDocumentId(documentId);
        using Stream stream = _assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            // Only reached when even the fallback default document is not embedded, since
            // FindDocumentId never returns an unknown id's own name.
            RLog.Warning("Help document {Resource} is not embedded.", resourceName);
            return;
        }

        string html = new StreamReader(stream).ReadToEnd();
        RLog.Info("Showing help document {Document}", documentId);

        var browser = new WebBrowser();
        if (_helpWindow is not { IsLoaded: true })
        {
            // The main window becomes the owner only while it is loaded.
            _helpWindow = new Window
            {
                Width = 800,
                Height = 600,
                Owner = Application.Current?.MainWindow?.IsLoaded == true ? Application.Current.MainWindow : null,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
        }

        // The title shows the requested id, even when the fallback default document is what is
        // displayed.
        _helpWindow.Title = documentId;
        _helpWindow.Content = browser;
        browser.NavigateToString(html);
        _helpWindow.Show();
        _helpWindow.Activate();
    }

    /// <inheritdoc />
    public string FindDocumentId(string documentId)
    {
        // Names follow prefix + id + .html, e.g. id Intro gives
        // AppearanceElementsApp.Resources.Help.Intro.html; an id with no such resource resolves to
        // the default article's name instead.
        string resourceName = _resourcePrefix + documentId + _resourceSuffix;
        return _assembly.GetManifestResourceNames().Contains(resourceName)
            ? resourceName
            : _resourcePrefix + HelpArticles.GetDocId(HelpArticleKey.Default) + _resourceSuffix;
    }
}
