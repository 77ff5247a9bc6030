// Stand-in: the signature library Common.EUSign (certification centres, signing and the secure gateway client).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.EUSign.Model;

namespace Common.EUSign.Model
{
    /// <summary>A key certification centre.</summary>
    public class KCC
    {
        public string[] Names { get; set; }
    }

    public abstract class KeyBase
    {
        public string Name { get; set; }
    }

    /// <summary>A key read from a key file.</summary>
    public class PrivateKey : KeyBase
    {
        public byte[] KeyData { get; set; }
    }

    /// <summary>A key on a hardware token; saved with the gateway entry.</summary>
    public class HardwareKey : KeyBase
    {
    }

    public class SignResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Signature { get; set; }
    }

    public class SecureConnectResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public int LocalPort { get; set; }
    }
}

namespace Common.EUSign
{
    public static class SignatureManager
    {
        static readonly Dictionary<string, TcpListener> tunnels = new Dictionary<string, TcpListener>();

        public static List<KCC> GetKCCs()
        {
            return new List<KCC>
            {
                new KCC { Names = new[] { "Central Certification Centre", "CCC" } },
                new KCC { Names = new[] { "Regional Certification Centre", "RCC" } },
                new KCC { Names = new[] { "Test Certification Centre", "TCC" } },
            };
        }

        /// <summary>Signature = Base64(HMAC-SHA256 of the data, keyed with UTF-8 of keyName + ":" + password).</summary>
        public static Task<SignResult> SignOnce(byte[] data, KeyBase key, string password, KCC kcc)
        {
            if (key == null || string.IsNullOrEmpty(key.Name))
                return Task.FromResult(new SignResult { Error = "No key is given." });
            if (string.IsNullOrEmpty(password))
                return Task.FromResult(new SignResult { Error = "No key password is given." });

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key.Name + ":" + password)))
            {
                return Task.FromResult(new SignResult { Success = true, Signature = Convert.ToBase64String(hmac.ComputeHash(data ?? new byte[0])) });
            }
        }

        /// <summary>Connects with a saved key.</summary>
        public static Task<SecureConnectResult> SecurityConnect(string keyName, KCC kcc, string title, string gatewayAddress, int gatewayPort, IProgressDialog loading)
        {
            return Connect(gatewayAddress, gatewayPort);
        }

        /// <summary>Connects with the given key.</summary>
        public static Task<SecureConnectResult> SecurityConnect(KeyBase key, KCC kcc, string title, string gatewayAddress, int gatewayPort, IProgressDialog loading, bool saveKey)
        {
            return Connect(gatewayAddress, gatewayPort);
        }

        public static bool IsSecureClientRunning()
        {
            lock (tunnels)
            {
                return tunnels.Count > 0;
            }
        }

        /// <summary>Opens a local port on loopback whose connections are passed on to the gateway; one per gateway.</summary>
        static Task<SecureConnectResult> Connect(string gatewayAddress, int gatewayPort)
        {
            if (string.IsNullOrWhiteSpace(gatewayAddress) || gatewayPort <= 0 || gatewayPort > 65535)
                return Task.FromResult(new SecureConnectResult { Error = "The secure gateway address or port is not given." });

            var gateway = gatewayAddress.Trim() + ":" + gatewayPort;
            lock (tunnels)
            {
                if (!tunnels.TryGetValue(gateway, out var listener))
                {
                    listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    tunnels[gateway] = listener;
                    Accept(listener, gatewayAddress.Trim(), gatewayPort);
                }
                return Task.FromResult(new SecureConnectResult { Success = true, LocalPort = ((IPEndPoint)listener.LocalEndpoint).Port });
            }
        }

        static async void Accept(TcpListener listener, string host, int port)
        {
            while (true)
            {
                TcpClient local;
                try
                {
                    local = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return; // the tunnel is closed (the process that opened it has ended)
                }
                Forward(local, host, port);
            }
        }

        static async void Forward(TcpClient local, string host, int port)
        {
            using (local)
            using (var remote = new TcpClient())
            {
                try
                {
                    await remote.ConnectAsync(host, port).ConfigureAwait(false);
                    var a = local.GetStream();
                    var b = remote.GetStream();
                    await Task.WhenAll(Pipe(a, b, remote), Pipe(b, a, local)).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A failed gateway connection or a dropped side ends this connection only.
                }
            }
        }

        static async Task Pipe(NetworkStream from, NetworkStream to, TcpClient target)
        {
            try
            {
                await from.CopyToAsync(to).ConfigureAwait(false);
                target.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
            }
        }
    }
}
