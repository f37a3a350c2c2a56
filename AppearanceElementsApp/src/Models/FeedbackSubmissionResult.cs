namespace AppearanceElementsApp.Models;

/// <summary>
/// The outcome of sending feedback or a bug report: the key of the issue it created, or why it failed.
/// </summary>
public record FeedbackSubmissionResult(bool Success, string? IssueKey = null, string? ErrorMessage = null);
