using System.Collections.Generic;
using System.CodeDom.Compiler;

namespace AppearanceElementsApp.Business.Services.App;

[GeneratedCode("AutomaticInterface", "")]
public interface ILogCollectionService
{
    string CollectLogsAsZip(int days);

    List<string> GetLogFiles(int days);

    void CleanupTempFile(string filePath);
}
