using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.ColourTools;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.View_Models;
using CommunityToolkit.Mvvm.Messaging.Messages;
using static AppearanceElementsApp.Business.Sources.MeasurementProcessors.Aesthetix_Processors.GlossProcessor;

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
public class TamsDbResultAddedMessage(DbMeasurementContainer value) : ValueChangedMessage<DbMeasurementContainer>(value);
public class TamsDbResultRemovedMessage(string value) : ValueChangedMessage<string>(value);
public class TamsExternalDbResultUpdatedMessage(TamsCompositeResult value) : ValueChangedMessage<TamsCompositeResult>(value);
