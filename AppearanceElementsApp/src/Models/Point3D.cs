/*
 * Mutable point with double X, Y and Z coordinates, all set by the constructor.
 */
namespace AppearanceElementsApp.Models;

public class Point3D
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    
    public Point3D(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}
