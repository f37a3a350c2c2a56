/*
 * Contract for one measurement result as the UI sees it. It names its source and module, carries
 * batch, index, creation time, sample image and persistence status, and notifies listeners when
 * properties change.
 */
using System.ComponentModel;
using System.Windows.Media;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.Business.Models;

public interface ICompositeResult : INotifyPropertyChanged
{
    string SourceId { get; }
    string ModuleId { get; }
    string Batch { get; set; }
    int MeasurementIndex { get; set; }
    bool IsDetailsOpen { get; set; }
    bool FilesLoaded { get; set; }
    ImageSource? SampleImage { get; set; }
    DateTime DateCreated { get; set; }

    DataPersistenceStatus PersistenceStatus { get; set; }
}
