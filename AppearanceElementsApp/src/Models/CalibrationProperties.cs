/*
 * Observable calibration record with generated change-notifying properties for status, name and
 * last calibration date. The licence flag starts true and is skipped by JSON serialisation, so a
 * deserialised instance keeps true.
 */
using AppearanceElementsApp.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;

namespace AppearanceElementsApp.Models;

public partial class CalibrationProperties : ObservableObject
{
    [ObservableProperty]
    private CalibrationStatus _status;
    [ObservableProperty]
    private string _name;
    [ObservableProperty]
    private DateTime? _lastCalibratedDate;
    [ObservableProperty]
    [property: JsonIgnore]
    private bool _isLicensed = true;

    public CalibrationProperties(string name)
    {
        _name = name;
    }
}
