/*
 * Records direction presses as letters. On Start, it sets the app-wide developer flag only when
 * the whole recorded list equals a fixed eight-letter pattern.
 */
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Business.Services.App;
using CommunityToolkit.Mvvm.ComponentModel;


namespace AppearanceElementsApp.UI.User_Controls.CodeEntryLogoControl;

using System.Collections.Generic;
using System.Linq;

public partial class CodeEntryLogoControlViewModel : ObservableObject
{
    private readonly List<char> _sequence = new();

    public void Left()
    {
        _sequence.Add('L');
    }

    public void Right()
    {
        _sequence.Add('R');
    }

    public void Up()
    {
        _sequence.Add('U');
    }

    public void Down()
    {
        _sequence.Add('D');
    }

    public void Start()
    {
        // SequenceEqual also compares length, so a stray press before the pattern makes it fail;
        // nine presses can never match.
        if (_sequence.SequenceEqual(new[] { 'U', 'U', 'D', 'D', 'L', 'R', 'L', 'R' }))
        {
            AppService.Instance.AppDeveloperPresent = true;
        }

        // The list is cleared whether or not it matched, so each attempt after Start begins empty.
        _sequence.Clear();
    }
}
