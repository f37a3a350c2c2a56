/*
 * Error record read from the JSON keys id, error_code and error_message; the generated properties
 * raise change notifications, and CsvHelper ignores all three.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models;

public partial class ErrorData : ObservableObject
{
    [property: Ignore] [property: JsonProperty("id")]
    [ObservableProperty] private string _errorMetricId;

    [property: Ignore] [property: JsonProperty("error_code")]
    [ObservableProperty] private int _errorCode;

    [property: Ignore] [property: JsonProperty("error_message")]
    [ObservableProperty] private string _errorMessage;
}
