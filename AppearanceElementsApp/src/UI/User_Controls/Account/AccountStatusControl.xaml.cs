/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Account;

public partial class AccountStatusControl : UserControl
{
	public AccountStatusControl()
	{
		InitializeComponent();
	}
}
