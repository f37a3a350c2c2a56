/*
 * Builds a WPF bitmap palette of colorTotal entries, all transparent except those listed in
 * indices.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.Business.Factories;

public class ColorPaletteFactory
{
	public static BitmapPalette CreateBitmapPalette(Color[] colorsToAssign, int[] indices, int colorTotal)
	{
		Color[] colors = Enumerable.Repeat(Colors.Transparent, colorTotal).ToArray();
		int index = 0;
		foreach (int i in indices)
		{
			// indices and colorsToAssign pair by position, so indices [255] with one colour fills
			// only entry 255.
			colors[i] = colorsToAssign[index];
			index++;
		}

		return new BitmapPalette(colors);
	}
}
