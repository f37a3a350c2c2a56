namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// A measurement component in a transport or storage form (generic DTO, database DTO).
/// </summary>
/// <typeparam name="T">The DTO type itself.</typeparam>
public interface IMeasurementComponentDto<T> : IMeasurementComponent<T> where T : IMeasurementComponentDto<T>
{
}
