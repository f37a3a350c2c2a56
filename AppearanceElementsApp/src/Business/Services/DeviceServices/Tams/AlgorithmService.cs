/*
 * Stores each device's band selection list as an indented JSON file, named after its serial
 * number, in an AlgorithmData folder under the settings path. When the device has no file, reads
 * return every available band with none selected. A save raises AlgorithmsUpdated once the file
 * has been written. A separate method builds the wavescan band set with every band selected and
 * neither reads nor writes a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using Newtonsoft.Json;
using Jalsavo.RilNetCalculations.Business.Tams.Factories;

namespace AppearanceElementsApp.Business.Services.DeviceServices.Tams;

public class AlgorithmService : IAlgorithmService, IDisposable
{
    private readonly string _storagePath;

    public AlgorithmService()
    {
        _storagePath = Path.Combine(AppService.SettingsPath, "AlgorithmData");
    }

    public async Task<IList<BandProperties>> GetAlgorithmsAsync(string deviceSerialNumber)
    {
        return await LoadAlgorithmsAsync(deviceSerialNumber);
    }

    public async Task UpdateAlgorithms(string deviceSerialNumber, IList<BandProperties> algorithms)
    {
        // The event fires only after the write completes. A failed write throws before any
        // listener is notified.
        await SaveAlgorithmsAsync(deviceSerialNumber, algorithms);
        OnAlgorithmsUpdated();
    }

    public event EventHandler? AlgorithmsUpdated;
    private void OnAlgorithmsUpdated() => AlgorithmsUpdated?.Invoke(this, EventArgs.Empty);

    private async Task<IList<BandProperties>> LoadAlgorithmsAsync(string deviceSerialNumber)
    {
        // The serial number is used unchanged as the file name, so serial X1 maps to
        // AlgorithmData/X1.json.
        var filePath = Path.Combine(_storagePath, $"{deviceSerialNumber}.json");
        
        if (!File.Exists(filePath))
        {
            return GetDefaultBands();
        }
        
        var json = await File.ReadAllTextAsync(filePath);
        // A file containing JSON null gives an empty list rather than the defaults. Read and parse
        // errors are not caught here and reach the caller.
        var algorithms = JsonConvert.DeserializeObject<IList<BandProperties>>(json) 
               ?? new List<BandProperties>();
        return algorithms;
    }

    private async Task SaveAlgorithmsAsync(string deviceSerialNumber, IList<BandProperties> algorithms)
    {
        Directory.CreateDirectory(_storagePath);
        var filePath = Path.Combine(_storagePath, $"{deviceSerialNumber}.json");
        var json = JsonConvert.SerializeObject(algorithms, Formatting.Indented);
        await File.WriteAllTextAsync(filePath, json);
    }

    private static List<BandProperties> GetDefaultBands()
    {
        var availableBands = BandConfigurations.AvailableBands();
        var bandProperties = new List<BandProperties>();
        foreach (var bandStructure in availableBands)
        {
            var isSelected = false;
            bandProperties.Add(new BandProperties
            {
                Band = bandStructure,
                IsSelected = isSelected
            });
        }
        return bandProperties;
    }

    public List<BandProperties> GetHighGlossBands()
    {
        var availableBands = BandConfigurations.WavescanBands();
        var bandProperties = new List<BandProperties>();
        foreach (var bandStructure in availableBands)
        {
            var isSelected = true;
            bandProperties.Add(new BandProperties
            {
                Band = bandStructure,
                IsSelected = isSelected
            });
        }
        return bandProperties;
    }

    /// <summary>
    /// No resources are held, so disposing does nothing.
    /// </summary>
    public void Dispose()
    {
    }
}
