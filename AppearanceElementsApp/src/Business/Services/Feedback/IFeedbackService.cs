using System.Threading.Tasks;
using System.CodeDom.Compiler;
using AppearanceElementsApp.Models;

namespace AppearanceElementsApp.Business.Services.Feedback;

[GeneratedCode("AutomaticInterface", "")]
public interface IFeedbackService
{
    Task<FeedbackSubmissionResult> SubmitFeedback(
        string comment,
        string contactName,
        string contactEmail,
        string? sentiment = null,
        string? screenshotPath = null,
        bool includeLogs = true);
        
    FeedbackSettings? LoadFeedbackSettings();
}
