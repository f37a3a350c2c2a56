/*
 * Holds the feedback contact name and email, both null until set.
 */
namespace AppearanceElementsApp.Models;

public class FeedbackSettings
{
    public string ContactName { get; set; }
    public string ContactEmail { get; set; }
}
