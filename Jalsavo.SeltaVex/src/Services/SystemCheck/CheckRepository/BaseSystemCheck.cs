/*
 * Shared base for system checks. LocalizedName falls back to Name until a value is assigned, and
 * the pass and fail symbols prefix each message line.
 */
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

public abstract class BaseSystemCheck : ISystemCheck
{
    private static int _identifierCount = 0;
    private string? _localizedName;

    /// <summary>
    /// The static counter is shared by all subclasses, so the first check created in the process
    /// gets 1, the next 2, and so on.
    /// </summary>
    public int Identifier { get; } = ++_identifierCount;
    public abstract string Name { get; }

    public string LocalizedName
    {
        get => _localizedName ?? Name;
        set => _localizedName = value;
    }
    
    public SystemCheckOptions? Options { get; set; }

    public abstract Task<bool> Initialize();
    public abstract Task<(SystemCheckStatus, string?)> Run();

    protected const string PassedSymbol = "☑\uFE0F";
    protected const string FailedSymbol = "❌";
}
