using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Tams;

namespace AppearanceElementsApp.Business.Services.App;

public interface ILicenceService
{
    /// <summary>
    /// Loads licence information from a file using the file picker
    /// </summary>
    Task ImportLicences();

    /// <summary>
    /// Removes a list of licences from the store
    /// </summary>
    /// <param name="licenceDetails">Collection of licences</param>
    void RemoveLicences(ObservableCollection<LicenceDetails> licenceDetails);

    /// <summary>
    /// Check licences for a device.
    /// </summary>
    /// <param name="device">Device object to check licences for</param>
    void CheckLicences(DeviceBase device);

    bool HasLicense(string guid);
    /// <summary>
    /// Null when the last CheckLicences found no stored licence for this module that is locked to
    /// another device.
    /// </summary>
    ForeignModuleLicence? GetLicenceForOtherDevice(string moduleId);
    (List<LicenceDetails> effective, List<LicenceDetails> rawValid) GetStoredLicences(bool showInvalid);
    /// <summary>
    /// Rewrites the token store so it keeps one token per module or feature, device and host.
    /// </summary>
    void CurateStoredLicences();
    IEnumerable<AesthetixModule> GetLicensedModulesForAesthetixDevice(AesthetixDevice device);
    IEnumerable<TamsModule> GetLicensedModulesForTamsDevice(TamsDeviceAdaptor device);
    bool HasInsidersLicense();
    /// <summary>
    /// Returns the Insiders feature names granted to this device or to the current host.
    /// </summary>
    HashSet<string> GetLicensedInsidersFeatures(DeviceBase device);
}
