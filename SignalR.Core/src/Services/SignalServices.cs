/*
 * Keeps one SignalR hub connection per app id and sign-in session, cached in a static dictionary
 * by CreateServiceForApp. Each instance turns hub "ReceiveMessage" calls into OnMessageReceived
 * events. It calls Connect again when the connection closes or the network becomes reachable,
 * drawing on a budget of three attempts. An AuthenticationComplete message retires the instance:
 * it blocks reconnects, unsubscribes, stops the connection and empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using Microsoft.AspNet.SignalR.Client;
using SignalR.Core.Model;
using Xamarin.Forms;

namespace SignalR.Core.Services
{
  public class SignalServices : IChatServices
  {
    private readonly HubConnection _connection;

    private readonly IHubProxy _proxy;

    private readonly string _appId;

    // The session the service was made for; a new sign-in gets a new service.
    private readonly string _ticket = Settings.Ticket;

    private static readonly Dictionary<string, SignalServices> ServicesCache = new Dictionary<string, SignalServices>();

    /// <summary>
    /// Counts the attempts left before Connect gives up, and only a successful start and subscribe
    /// resets it to 3. For example, three failures in a row take it from 3 to 2 to 1 to 0, and
    /// after that Connect returns at once.
    /// </summary>
    private int _triesLeft = 3;

    private SignalServices(string appId)
    {
      this._connection = new HubConnection(WebServiceHelper.GetSignalRUrl(), false);
      this._proxy = this._connection.CreateHubProxy("MessageHub");
      this._appId = appId;
      this._proxy.On<string>("ReceiveMessage", message => this.OnReceiveMessage(message));

      this._connection.Closed += () => this.OnConnectionClosed();

      MessagingCenter.Subscribe<ApplicationBase, bool>(this, "NetworkReachableChanged", (sender, isConnected) => this.OnNetworkReachableChanged(sender, isConnected));
      MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticationComplete", sender => this.OnAuthenticationComplete(sender));
    }

    /// <summary>
    /// Returns one shared service per app id and session, creating it on first request.
    /// </summary>
    public static SignalServices CreateServiceForApp(string appId)
    {
      SignalServices cachedService;
      // The entry is checked against the ticket captured when it was built, so an entry from an
      // older session is overwritten, not reused.
      if (!ServicesCache.TryGetValue(appId, out cachedService) || cachedService._ticket != Settings.Ticket)
      {
        cachedService = ServicesCache[appId] = new SignalServices(appId);
      }

      return cachedService;
    }

    public event EventHandler<ChatMessage> OnMessageReceived;

    private void OnReceiveMessage(string message)
    {
      this.OnMessageReceived?.Invoke(this, new ChatMessage { Message = message });
    }

    private async void OnConnectionClosed()
    {
      await this.Connect();
    }

    private async void OnNetworkReachableChanged(ApplicationBase sender, bool isConnected)
    {
      if (isConnected)
      {
        await this.Connect();
      }
    }

    private void OnAuthenticationComplete(ApplicationBase sender)
    {
      // Set first so that any Closed or network handler running afterwards finds no tries left and
      // does not reconnect.
      this._triesLeft = 0;
      // Clearing the cache makes the next CreateServiceForApp call build a new service; existing
      // instances drop their subscriptions and stop their connection.
      MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, "NetworkReachableChanged");
      MessagingCenter.Unsubscribe<ApplicationBase>(this, "AuthenticationComplete");
      this._connection.Stop();
      ServicesCache.Clear();
    }

    public bool IsConnected => this._connection.State == ConnectionState.Connected;

    public async Task Connect()
    {
      if (this.IsConnected || this._triesLeft == 0)
      {
        return;
      }

      try
      {
        // Decremented before the attempt, so an attempt that throws still counts.
        this._triesLeft--;
        await this._connection.Start();
        await this._proxy.Invoke("Subscribe", new object[] { this._appId, Settings.Ticket });
      }
      catch
      {
        // Start may succeed while Subscribe fails; if the connection stayed up, later Connect
        // calls would return early on IsConnected and never subscribe.
        if (this.IsConnected)
        {
          this._connection.Stop();
        }

        return;
      }

      this._triesLeft = 3;
    }
  }
}
