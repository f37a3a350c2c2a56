using System.CodeDom.Compiler;

namespace AppearanceElementsApp.Core.Business.Services.Localization
{
	[GeneratedCode("AutomaticInterface", "")]
	public interface ILocalizationService
	{
		string GetStringFromKey(string key);

		string GetStringFromKey(string key, object argument);

		string GetStringFromKey(string key, object[] arguments);
	}
}
