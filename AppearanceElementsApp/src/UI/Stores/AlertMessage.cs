/*
 * Message types sent through the CommunityToolkit messenger. Every one except
 * DeviceButtonPressedMessage wraps a single value that receivers read from Value. Recipients
 * register by message type, so each class acts as its own channel. The results table view model
 * receives the database added, removed and external update messages.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Alerts;
using AppearanceElementsApp.UI.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.Stores
{
    /// <summary>
    /// Carries a SimpleAlert to whatever listener displays alerts.
    /// </summary>
    public class AlertMessage : ValueChangedMessage<SimpleAlert>
    {
        public AlertMessage(SimpleAlert value) : base(value)
        {
        }
    }

    /// <summary>
    /// Carries a flag that receivers take as the developer-present state.
    /// </summary>
    public class DeveloperPresentMessage : ValueChangedMessage<bool>
    {
        public DeveloperPresentMessage(bool value) : base(value)
        {
        }
    }
    public class AppResourcesLoadedMessage : ValueChangedMessage<bool>
    {
        public AppResourcesLoadedMessage(bool value) : base(value)
        {
        }
    }

    public class ResultAddedMessage : ValueChangedMessage<CompositeResult>
    {
        public ResultAddedMessage(CompositeResult value) : base(value)
        {
        }
    }

    /// <summary>
    /// Holds no data; sending it only signals that the event happened.
    /// </summary>
    public class DeviceButtonPressedMessage
    {

    }

    public class ResultUpdatedMessage : ValueChangedMessage<CompositeResult>
    {
        public ResultUpdatedMessage(CompositeResult value) : base(value)
        {
        }
    }
    public class ExternalDbResultUpdatedMessage : ValueChangedMessage<CompositeResult>
    {
        public ExternalDbResultUpdatedMessage(CompositeResult value) : base(value)
        {
        }
    }



    /// <summary>
    /// Carries a DbMeasurementContainer for a result that was added to the database.
    /// </summary>
    public class AesthetixDbResultAddedMessage : ValueChangedMessage<DbMeasurementContainer>
    {
        public AesthetixDbResultAddedMessage(DbMeasurementContainer value) : base(value)
        {
        }
    }

    /// <summary>
    /// Carries only a string, unlike the add message, so receivers must find the removed result by
    /// that value.
    /// </summary>
    public class AesthetixDbResultRemovedMessage : ValueChangedMessage<string>
    {
        public AesthetixDbResultRemovedMessage(string value) : base(value)
        {
        }
    }
    /// <summary>
    /// Carries an ObservableRecipient that receivers use as the current main view model.
    /// </summary>
    public class CurrentMainViewModelMessage : ValueChangedMessage<ObservableRecipient>
    {
        public CurrentMainViewModelMessage(ObservableRecipient value) : base(value)
        {
        }
    }
}
