/*
 * Plain data holder: a name with integer width and height, no logic.
 */
namespace AppearanceElementsApp.Models;

public class BedTypes2D
{


    public string Name { get; set; }


    public int Width { get; set; }


    public int Height { get; set; }

}
