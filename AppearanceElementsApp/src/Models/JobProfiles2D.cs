/*
 * Named list of 3D points whose collection reports adds and removals to bindings.
 */
using System.Collections.ObjectModel;

namespace AppearanceElementsApp.Models;

public class JobProfiles2D
{
    public string Name { get; set; } = "";
    public ObservableCollection<Point3D> Points { get; set; } = new ObservableCollection<Point3D>();
}
