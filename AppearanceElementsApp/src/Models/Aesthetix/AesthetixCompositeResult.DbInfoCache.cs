/*
 * Declares two static lookup tables on the partial AesthetixCompositeResult class, shared by all
 * of its instances rather than held per object; both are keyed by string, one mapping to DbInfo
 * and one to DbParentLinkAttribute.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jalsavo.Sdk.Devices.Business.Attributes;
using DbInfo = Jalsavo.Sdk.Devices.Business.Attributes.DbInfo;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Models;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper.Configuration.Attributes;


namespace AppearanceElementsApp.Models.Aesthetix
{
    public partial class AesthetixCompositeResult : ObservableObject, ICompositeResult
    {
        /// <summary>
        /// Keys match regardless of case, so "Depth" and "depth" resolve to the same DbInfo entry.
        /// </summary>
        private static readonly Dictionary<string, DbInfo> _dbInfoCache =
            new Dictionary<string, DbInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Uses the default comparer, so unlike the DbInfo table its keys are case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, AppearanceElementsApp.Business.Attributes.DbParentLinkAttribute> _dbParentInfoCache =
            new Dictionary<string, AppearanceElementsApp.Business.Attributes.DbParentLinkAttribute>();
    }
}
