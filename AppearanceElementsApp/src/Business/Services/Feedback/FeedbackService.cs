/*
 * Sends a user's feedback to the report service as an upload of files and turns the answer into a
 * FeedbackSubmissionResult. SubmitFeedback first stores the contact details. It then writes the
 * report as a temporary indented JSON file, adds the optional screenshot and a logs zip from
 * ILogCollectionService, and posts them under the form field "file". Last, it reads an issue key
 * from a JSON answer. The temporary report and the logs zip are removed in a finally block
 * whichever way the upload ends, and LoadFeedbackSettings reads back what SaveFeedbackSettings
 * wrote so a form can prefill the contact details.
 */
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppearanceElementsApp.Business.Services.Feedback;

/// <summary>
/// Sends feedback and bug reports to the report service: the message and contact details as a JSON file,
/// with the screenshot and the zipped logs of the last days when asked; keeps the contact details for next time.
/// </summary>
public class FeedbackService : IFeedbackService
{
    #region Fields

    private const string _feedbackSettingsFileName = "feedback-settings.json";
    /// <summary>
    /// Number of days of logs passed to CollectLogsAsZip when includeLogs is set.
    /// </summary>
    private const int _logDays = 7;

    private readonly ILogCollectionService _logCollectionService;

    #endregion

    public FeedbackService(ILogCollectionService logCollectionService)
    {
        _logCollectionService = logCollectionService;
    }

    /// <summary>
    /// Lives in AppService.SettingsPath; SaveFeedbackSettings creates that folder before writing.
    /// </summary>
    private static string FeedbackSettingsPath => Path.Combine(AppService.SettingsPath, _feedbackSettingsFileName);

    /// <inheritdoc />
    public async Task<FeedbackSubmissionResult> SubmitFeedback(
        string comment,
        string contactName,
        string contactEmail,
        string? sentiment = null,
        string? screenshotPath = null,
        bool includeLogs = true)
    {
        // Saved before anything is sent, so the contact details persist even when the upload
        // fails; an IOException while saving is only logged and does not stop the submission.
        SaveFeedbackSettings(new FeedbackSettings { ContactName = contactName, ContactEmail = contactEmail });

        // The name carries the local time to the second, so two submissions within the same second
        // share one path.
        string reportPath = Path.Combine(Path.GetTempPath(), $"ae-feedback-{DateTime.Now:yyyyMMdd-HHmmss}.json");
        // A null path skips both the upload entry and the cleanup in finally; an empty path is
        // left out of the upload but still passed to CleanupTempFile.
        string? logsPath = includeLogs ? _logCollectionService.CollectLogsAsZip(_logDays) : null;

        try
        {
            var report = new
            {
                comment,
                contactName,
                contactEmail,
                sentiment,
                version = AppService.Instance.GetCurrentVersion(),
                created = DateTimeOffset.UtcNow
            };
            await File.WriteAllTextAsync(reportPath, JsonConvert.SerializeObject(report, Formatting.Indented));

            List<string> files = [reportPath];
            if (!string.IsNullOrEmpty(screenshotPath))
            {
                files.Add(screenshotPath);
            }

            if (!string.IsNullOrEmpty(logsPath))
            {
                files.Add(logsPath);
            }

            // The report is always the first file; the type is appended with '&', so the report
            // URL is expected to already contain a query string.
            using var response = await WebHelper.SendFiles(files, "file", AppService.Instance.GetReportUrl() + "&type=feedback");
            // A null response means the service could not be reached, which is kept apart from a
            // refusal that carries a status code.
            if (response == null)
            {
                return new FeedbackSubmissionResult(false, ErrorMessage: "The report service could not be reached.");
            }

            // Read before the status check so that the body of a refusal can be logged with it.
            string body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                RLog.Warning("Feedback was refused: {Status} {Body}", response.StatusCode, body);
                return new FeedbackSubmissionResult(false, ErrorMessage: $"{(int)response.StatusCode} {response.ReasonPhrase}");
            }

            // A success whose body names no issue key still counts as success, with IssueKey left
            // null.
            return new FeedbackSubmissionResult(true, IssueKey: ReadIssueKey(body));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only file-system errors become a failed result here; any other exception propagates
            // to the caller after the cleanup in finally has run.
            RLog.Error(ex, "Unable to prepare the feedback report.");
            return new FeedbackSubmissionResult(false, ErrorMessage: ex.Message);
        }
        finally
        {
            // File.Delete does not throw for a file that does not exist, so this also runs cleanly
            // when the report was never written.
            File.Delete(reportPath);
            if (logsPath != null)
            {
                _logCollectionService.CleanupTempFile(logsPath);
            }
        }
    }

    /// <inheritdoc />
    public FeedbackSettings? LoadFeedbackSettings()
    {
        // With no saved file yet the caller gets null rather than empty contact details.
        if (!File.Exists(FeedbackSettingsPath))
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<FeedbackSettings>(File.ReadAllText(FeedbackSettingsPath));
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            // A corrupt or unreadable settings file is treated the same as having no saved
            // details.
            RLog.Warning(ex, "Unable to read the saved feedback contact details.");
            return null;
        }
    }

    private static void SaveFeedbackSettings(FeedbackSettings settings)
    {
        try
        {
            Directory.CreateDirectory(AppService.SettingsPath);
            File.WriteAllText(FeedbackSettingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
        catch (IOException ex)
        {
            RLog.Warning(ex, "Unable to save the feedback contact details.");
        }
    }

    /// <summary>The key of the issue the report service created, when its answer names one.</summary>
    private static string? ReadIssueKey(string body)
    {
        try
        {
            // Only a JSON object answer is read, preferring issueKey over key; an array, a scalar,
            // empty text or non-JSON text all give null.
            return JToken.Parse(body) is JObject answer ? (string?)(answer["issueKey"] ?? answer["key"]) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
