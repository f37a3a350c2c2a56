/*
 * Reads and replaces band properties per device serial number asynchronously, lists the high-gloss
 * bands, and signals changes through AlgorithmsUpdated. Owners must dispose the service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.Business.Services.DeviceServices.Tams;

public interface IAlgorithmService : IDisposable
{
    event EventHandler? AlgorithmsUpdated;

    Task<IList<BandProperties>> GetAlgorithmsAsync(string deviceSerialNumber);

    Task UpdateAlgorithms(
        string deviceSerialNumber,
        IList<BandProperties> calibrations);

    List<BandProperties> GetHighGlossBands();
}
