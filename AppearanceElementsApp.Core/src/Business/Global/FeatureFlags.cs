/*
 * Defines the named feature flags, their fixed GUID strings and lookup tables between the two.
 * Names map to GUIDs through FeatureToGuid, and GuidToFeature is built from that map once so
 * Exists can recognise a GUID. Cie is in both maps but not in the insiders set. The Insiders GUID
 * appears in neither map.
 */
using System.Collections.Generic;
using System.Linq;

namespace AppearanceElementsApp.Core.Business.Global;

public class FeatureFlags
{
    #region Beta Features

    public const string Cie = "Cie";

    #endregion

    #region Insiders

    public const string AiChat = "AiChat";
    public const string Ometrix = "Ometrix";
    public const string OmetrixStandalone = "OmetrixStandalone";
    public const string Bloom = "Bloom";
    public const string MicroPeaks = "MicroPeaks";
    public const string Oozenest = "Oozenest";
    #endregion

    /// <summary>
    /// Checks the GUID against the inverted map, so a GUID counts only when its feature has an
    /// entry in FeatureToGuid. Guids.Insiders returns false. Matching is case-sensitive, and a null
    /// argument throws from ContainsKey.
    /// </summary>
    public static bool Exists(string guid)
    {
        return InsidersMetadata.GuidToFeature.ContainsKey(guid);
    }

    public static class Guids
    {
        public const string Cie = "b2c3d4e5-f6a7-4b5c-9d0e-1f2a3b4c5d6e";
        public const string AiChat = "e5f6a7b8-c9d0-4e5f-2a3b-4c5d6e7f8a9b";
        public const string Ometrix = "e7246157-e0fe-4e8a-9427-e3cb0e297a08";
        public const string OmetrixStandalone = "1da62ec0-124c-11f1-a735-2fc50bc385cd";
        public const string Bloom = "e9915810-10c4-11f1-be8a-83ea2c014931";
        public const string MicroPeaks = "43acfe26-aff8-4150-9717-049f45e9c694";
        public const string Oozenest = "548be77c-bdb6-4e29-9ad5-562593180a1b";

        public const string Insiders = "cb9f9af5-a94b-4093-8c3a-36c1298d1495";
    }
    
    public static class InsidersMetadata
    {
        /// <summary>
        /// Membership test on InsidersFeatures only, so Cie returns false.
        /// </summary>
        public static bool IsInsidersFeature(string featureName)
        {
            return InsidersFeatures.Contains(featureName);
        }

        public static readonly HashSet<string> InsidersFeatures =
        [
            AiChat,
            Ometrix,
            OmetrixStandalone,
            Bloom,
            MicroPeaks,
            Oozenest
        ];

        public static readonly Dictionary<string, string> FeatureToGuid = new()
        {
            [Cie] = Guids.Cie,

            [AiChat] = Guids.AiChat,
            [Ometrix] = Guids.Ometrix,
            [OmetrixStandalone] = Guids.OmetrixStandalone,
            [Bloom] = Guids.Bloom,
            [MicroPeaks] = Guids.MicroPeaks,
            [Oozenest] = Guids.Oozenest
        };

        /// <summary>
        /// Must stay declared after FeatureToGuid: static initializers run in text order, and an
        /// earlier position would read null. Two features sharing one GUID would make ToDictionary
        /// throw during type initialization.
        /// </summary>
        public static readonly Dictionary<string, string> GuidToFeature = FeatureToGuid
            .ToDictionary(x => x.Value, x => x.Key);
    }
}
