/*
 * Models a four-level tree of project, batches, measurements and results, where each child keeps a
 * reference to its parent and each parent holds its children in an observable collection.
 * Constructing a child does not add it to its parent's Children, so callers must link both
 * directions themselves. Name and Path are plain properties and raise no change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.Models.Optimap
{
    public partial class OptimapProject(string name, string path, string dataBasePath) : ObservableObject
    {
        public string Name { get; set; } = name;
        public string Path { get; set; } = path;
        public string DataBasePath { get; set; } = dataBasePath;

        /// <summary>
        /// The toolkit generates a Children property from this field: replacing the collection
        /// raises a property change, while adding or removing items notifies through the collection
        /// itself.
        /// </summary>
        [ObservableProperty] private ObservableCollection<OptimapBatch> _children = new();
    }

    public partial class OptimapBatch(OptimapProject project, string name, string path) : ObservableObject
    {
        public string Name { get; set; } = name;
        public OptimapProject Project { get; set; } = project;
        public string Path { get; set; } = path;

        [ObservableProperty] private ObservableCollection<OptimapMeasurement> _children = new();
    }

    public partial class OptimapMeasurement(OptimapBatch batch, string name, string path) : ObservableObject
    {
        public string Name { get; set; } = name;
        public OptimapBatch Batch { get; set; } = batch;
        public string Path { get; set; } = path;

        [ObservableProperty] private ObservableCollection<OptimapResult> _children = new();
    }

    public partial class OptimapResult(OptimapMeasurement measurement, string name, string path) : ObservableObject
    {
        public string Name { get; set; } = name;
        public string Path { get; set; } = path;

        /// <summary>
        /// Unlike the other parent links, this one is generated as an observable property, so
        /// reassigning it raises a change notification.
        /// </summary>
        [ObservableProperty] private OptimapMeasurement _measurement = measurement;
    }

    public partial class Optimap_User_Settings : ObservableObject
    {
        [ObservableProperty] private ObservableCollection<AppearanceElementsApp.Backend.Data_Management.Graphing.Roi> _available_ROIs = new();
    }
}
