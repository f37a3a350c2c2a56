using System.Threading.Tasks;
using System.CodeDom.Compiler;

namespace AppearanceElementsApp.Business.Services.Scheduling;

[GeneratedCode("AutomaticInterface", "")]
public interface IOrchestrationService
{
    Task Initialize();

    Task Shutdown();
}
