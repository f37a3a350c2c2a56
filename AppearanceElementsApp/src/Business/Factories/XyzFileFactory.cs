/*
 * Writes a 3D plot's height grid to a comma-separated file with an X,Y,Z header and one line per
 * cell.
 */
using System.Globalization;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Base.Aspects;

namespace AppearanceElementsApp.Business.Factories
{
    public static class XyzFileFactory
    {
        [Log]
        public static void ExportXyzFile(string filePath, _3DPlotData plotData)
        {
            var stringBuilder = new System.Text.StringBuilder();

            stringBuilder.AppendLine($"X{','}Y{','}Z");

            // HeightData is read row-major, so cell x=2, y=1 in a 4-column grid is element 6.
            for (int y = 0; y < plotData.Rows; y++)
            {
                for (int x = 0; x < plotData.Columns; x++)
                {
                    // Invariant culture keeps the decimal point a dot so it cannot clash with the
                    // comma separator.
                    stringBuilder.AppendLine(CultureInfo.InvariantCulture, $"{x}{','}{y}{','}{plotData.HeightData.ElementAt(y * plotData.Columns + x)}");
                }
            }
            File.WriteAllText(filePath, stringBuilder.ToString());
        }
    }
}
