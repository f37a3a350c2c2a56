/*
 * Copies per-band surface results from a dictionary keyed by band name into the matching fields of
 * a TamsCompositeResult. Each band label is tied to one lambda that passes four setters (Sa, RaX,
 * RaY, RSM) for that band's fields to SetBandProperties. The result object is changed in place and
 * also returned.
 */
using AppearanceElementsApp.Models.Tams;
using Jalsavo.RilNetCalculations.Business.Tams.Models;

namespace AppearanceElementsApp.Business.Converters.Tams;

public static class TamsResultConverter
{
    /// <summary>
    /// Fields of bands missing from data keep their previous values, so calls for different bands
    /// can build up on one result.
    /// </summary>
    public static TamsCompositeResult AddBandsToResult(Dictionary<string, BandResult> data, TamsCompositeResult result)
    {
        // Keys must match exactly, with the default case-sensitive string comparison. For example,
        // "Band [1-5]" fills the _1to5 fields, and "band a" matches nothing.
        Dictionary<string, Action<BandResult>> bandActions = new()
        {
            ["Band A"] = br => SetBandProperties(result, br, (r, v) => r.Sa_A = v, (r, v) => r.RaX_A = v, (r, v) => r.RaY_A = v, (r, v) => r.RSM_A = v),
            ["Band B"] = br => SetBandProperties(result, br, (r, v) => r.Sa_B = v, (r, v) => r.RaX_B = v, (r, v) => r.RaY_B = v, (r, v) => r.RSM_B = v),
            ["Band C"] = br => SetBandProperties(result, br, (r, v) => r.Sa_C = v, (r, v) => r.RaX_C = v, (r, v) => r.RaY_C = v, (r, v) => r.RSM_C = v),
            ["Band D"] = br => SetBandProperties(result, br, (r, v) => r.Sa_D = v, (r, v) => r.RaX_D = v, (r, v) => r.RaY_D = v, (r, v) => r.RSM_D = v),
            ["Band E"] = br => SetBandProperties(result, br, (r, v) => r.Sa_E = v, (r, v) => r.RaX_E = v, (r, v) => r.RaY_E = v, (r, v) => r.RSM_E = v),
            ["Band [0-0.8]"] = br => SetBandProperties(result, br, (r, v) => r.Sa_0p8 = v, (r, v) => r.RaX_0p8 = v, (r, v) => r.RaY_0p8 = v, (r, v) => r.RSM_0p8 = v),
            ["Band [1-5]"] = br => SetBandProperties(result, br, (r, v) => r.Sa_1to5 = v, (r, v) => r.RaX_1to5 = v, (r, v) => r.RaY_1to5 = v, (r, v) => r.RSM_1to5 = v),
            ["Band [1-10]"] = br => SetBandProperties(result, br, (r, v) => r.Sa_1to10 = v, (r, v) => r.RaX_1to10 = v, (r, v) => r.RaY_1to10 = v, (r, v) => r.RSM_1to10 = v),
            ["Band 1"] = br => SetBandProperties(result, br, (r, v) => r.Sa_1 = v, (r, v) => r.RaX_1 = v, (r, v) => r.RaY_1 = v, (r, v) => r.RSM_1 = v),
            ["Band 2"] = br => SetBandProperties(result, br, (r, v) => r.Sa_2 = v, (r, v) => r.RaX_2 = v, (r, v) => r.RaY_2 = v, (r, v) => r.RSM_2 = v),
            ["Band Longwave"] = br => SetBandProperties(result, br, (r, v) => r.Sa_Lw = v, (r, v) => r.RaX_Lw = v, (r, v) => r.RaY_Lw = v, (r, v) => r.RSM_Lw = v),
            ["Band Shortwave"] = br => SetBandProperties(result, br, (r, v) => r.Sa_Sw = v, (r, v) => r.RaX_Sw = v, (r, v) => r.RaY_Sw = v, (r, v) => r.RSM_Sw = v)
        };

        foreach (var (bandName, bandResult) in data)
        {
            // Band names that are not in the table are skipped silently.
            if (bandActions.TryGetValue(bandName, out var action))
            {
                action(bandResult);
            }
        }

        return result;
    }

    /// <summary>
    /// Sets all four metrics of one band. The setters pick which fields are written, so this single
    /// method serves every band.
    /// </summary>
    private static void SetBandProperties(TamsCompositeResult result, BandResult bandResult, Action<TamsCompositeResult, float?> setSa, Action<TamsCompositeResult, float?> setRaX, Action<TamsCompositeResult, float?> setRaY, Action<TamsCompositeResult, float?> setRsm)
    {
        // Sa is converted with a non-nullable float cast and then stored in a float? field. The
        // other three metrics use nullable casts.
        setSa(result, (float) bandResult.Sa);
        setRaX(result, (float?) bandResult.RaX);
        setRaY(result, (float?) bandResult.RaY);
        setRsm(result, (float?) bandResult.Rsm);
    }
}
