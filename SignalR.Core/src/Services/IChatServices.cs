/*
 * Contract for a chat service whose connection is opened asynchronously.
 */
using System.Threading.Tasks;

namespace SignalR.Core.Services
{
  public interface IChatServices
  {
    Task Connect();
  }
}
