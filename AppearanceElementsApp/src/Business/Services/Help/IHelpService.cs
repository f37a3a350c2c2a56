using System.CodeDom.Compiler;
using AppearanceElementsApp.Business.Settings;

namespace AppearanceElementsApp.Business.Services.Help;

[GeneratedCode("AutomaticInterface", "")]
public interface IHelpService
{
    /// <summary>
    /// Shows the help document for the specified document ID (HTML filename without .html extension).
    /// </summary>
    /// <param name="documentId">The HTML filename without extension (e.g., "HTextureParameters").</param>
    void ShowHelp(string documentId);

    /// <summary>
    /// Shows the help document using the canonical key exposed through the help-button extension.
    /// </summary>
    /// <param name="key">Canonical help article key.</param>
    void ShowHelp(HelpArticleKey key);
        
    /// <summary>
    /// Gets the embedded HTML file path for the specified document ID.
    /// </summary>
    /// <param name="documentId">The HTML filename without extension.</param>
    /// <returns>The embedded resource path if found; otherwise, the default document path.</returns>
    string FindDocumentId(string documentId);
}
