/*
 * Message types for the CommunityToolkit MVVM messenger that let view models signal intents and
 * data changes without referencing one another. Subclasses of ValueChangedMessage carry their
 * payload in Value. TakeMeasurementIntentMessage and TakeMeasurementWithPreviewIntentMessage have
 * no members and act only as signals whose type is the message.
 */
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace AppearanceElementsApp.UI.Stores;

public class TakeMeasurementIntentMessage;
public class QuickSelectIntentMessage : ValueChangedMessage<int>
{
	public QuickSelectIntentMessage(int value) : base(value)
	{
	}
}
public class TakeMeasurementWithPreviewIntentMessage;
public class DbUpdatedMessage : ValueChangedMessage<DbAction>
{
	public DbUpdatedMessage(DbAction value) : base(value)
	{
	}
}
public class DeviceDeletingMessage : ValueChangedMessage<DeviceBase>
{
	public DeviceDeletingMessage(DeviceBase value) : base(value)
	{
	}
}
public class AutoExposureStateMessage : ValueChangedMessage<bool>
{
	public AutoExposureStateMessage(bool value) : base(value)
	{
	}
}
/// <summary>
/// Primary-constructor forms pass their argument straight to the base constructor, behaving like
/// the explicit constructors above.
/// </summary>
public class TamsDbResultAddedMessage(DbMeasurementContainer value) : ValueChangedMessage<DbMeasurementContainer>(value);
public class TamsDbResultRemovedMessage(string value) : ValueChangedMessage<string>(value);
public class TamsExternalDbResultUpdatedMessage(TamsCompositeResult value) : ValueChangedMessage<TamsCompositeResult>(value);
