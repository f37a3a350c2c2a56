/*
 * Carries no data, so only its type tells it apart from other messages.
 */
namespace AppearanceElementsApp.Models
{
    public class RequestClose2DManagerMessage
    {
        public RequestClose2DManagerMessage()
        {
        }
    }
}
