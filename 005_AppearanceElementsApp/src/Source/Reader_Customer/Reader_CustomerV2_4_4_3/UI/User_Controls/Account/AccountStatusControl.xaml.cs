using AppearanceElementsApp.Business.Sources;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.Utils;
using AppearanceElementsApp.UI.View_Models;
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
