/*
 * Carries the text of one message received from the chat hub.
 */
namespace SignalR.Core.Model
{
  public class ChatMessage
  {
    public string Message { get; set; }
  }
}
