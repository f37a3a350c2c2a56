/*
 * Models a bindable notification toast whose header and description are literal text or, for keys
 * starting with "LOC", text from the application resources. Clicking runs the generated command
 * for OnClicked, which by default dismisses the toast: it is marked read and removed from the
 * ToasterService singleton by its Id. Subclasses override OnClicked and reuse Dismiss.
 */
using System;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AppearanceElementsApp.Models.Toasts;

public partial class ToastBase : ObservableObject
{
    [ObservableProperty]
    private Guid _id = Guid.NewGuid();
        
    [ObservableProperty]
    private string _header;

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private bool _isRead;

    public ToastBase(string headerKey, string descriptionKey)
    {
        // A missing resource gives a null header rather than an exception, because ToString is
        // reached through the null-conditional operator.
        Header = headerKey.StartsWith("LOC") ? App.Current.Resources[headerKey]?.ToString() : headerKey;
        Description = descriptionKey.StartsWith("LOC") ? App.Current.Resources[descriptionKey]?.ToString() : descriptionKey;
    }
    public ToastBase(string headerKey, string descriptionKey, object arg)
    {
        Header = headerKey.StartsWith("LOC") ? App.Current.Resources[headerKey]?.ToString() : headerKey;
        // The resource is used as a format string, so "Saved {0}" with arg "a.txt" gives "Saved
        // a.txt". A literal description ignores arg.
        Description = descriptionKey.StartsWith("LOC") ? string.Format((string)App.Current.Resources[descriptionKey], arg) : descriptionKey;
    }
    public ToastBase(string headerKey, string descriptionKey, object[] args)
    {
        Header = headerKey.StartsWith("LOC") ? App.Current.Resources[headerKey]?.ToString() : headerKey;
        Description = descriptionKey.StartsWith("LOC") ? string.Format((string)App.Current.Resources[descriptionKey], args) : descriptionKey;
    }

    [RelayCommand]
    [LogCommand]
    protected virtual void OnClicked()
    {
        Dismiss();
    }

    protected void Dismiss()
    {
        IsRead = true;
        ToasterService.Instance.RemoveToast(Id);
    }
}
