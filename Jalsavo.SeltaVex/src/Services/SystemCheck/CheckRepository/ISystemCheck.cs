using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

/// <summary>
/// One check of the system that a <see cref="SystemCheckService"/> initialises and runs.
/// </summary>
public interface ISystemCheck
{
    int Identifier { get; }
    string Name { get; }
    string LocalizedName { get; set; }
    SystemCheckOptions? Options { get; set; }

    Task<bool> Initialize();
    Task<(SystemCheckStatus, string?)> Run();
}
