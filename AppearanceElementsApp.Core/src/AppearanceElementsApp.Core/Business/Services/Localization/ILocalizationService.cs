using System.CodeDom.Compiler;

namespace Jalsavo.SeltaVex.Services.Localization
{
	[GeneratedCode("AutomaticInterface", "")]
	public interface ILocalizationService
	{
		string GetStringFromKey(string key);

		string GetStringFromKey(string key, object argument);

		string GetStringFromKey(string key, params object[] arguments);
	}
}
