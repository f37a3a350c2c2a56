/*
 * A plain pair of an integer X and a double Y.
 */
namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public sealed class GraphPoint
    {
        public int X { get; set; }

        public double Y { get; set; }
    }
}
