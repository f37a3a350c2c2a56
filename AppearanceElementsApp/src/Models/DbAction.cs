/*
 * Pairs a database action type with an untyped argument object; both notify on change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models;

public partial class DbAction : ObservableObject
{
    [ObservableProperty] private DbActionType _actionType;
    [ObservableProperty] private object _args;

    public DbAction(DbActionType dBActionType, object args)
    {
        ActionType = dBActionType;
        Args = args;
    }

    public enum DbActionType
    {
        /// <summary>
        /// First member, so it is the default value of any DbActionType field.
        /// </summary>
        Unknown,

        Create,

        Read,

        Update,

        Delete
    }
}
