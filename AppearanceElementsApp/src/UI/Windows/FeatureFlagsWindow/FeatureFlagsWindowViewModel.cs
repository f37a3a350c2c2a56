/*
 * Builds one FeatureFlagItem for each feature the service reports, seeded with its current enabled
 * state. The list can then be narrowed to licensed names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Services.FeatureFlags;

namespace AppearanceElementsApp.UI.Windows.FeatureFlagsWindow;

public class FeatureFlagsWindowViewModel : ObservableObject
{
	public ObservableCollection<FeatureFlagItem> Features { get; }

	/// <summary>
	/// Each item also receives the service itself.
	/// </summary>
	public FeatureFlagsWindowViewModel(IFeatureFlagService service) => Features
		= new ObservableCollection<FeatureFlagItem>(service.GetFeatures()
			.Select(f => new FeatureFlagItem(f, service.IsEnabled(f), service)));

	/// <summary>
	/// Removes every row whose feature is not in the licensed set.
	/// </summary>
	public void FilterToInsiders(HashSet<string> licensedFeatures)
	{
		// ToList copies the matches before any removal, because removing from Features while
		// enumerating it would throw. Name matching follows the set's own comparer.
		foreach (var f in Features.Where(f => !licensedFeatures.Contains(f.Name)).ToList())
			Features.Remove(f);
	}
}
