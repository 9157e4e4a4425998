/*
 * Lets devices on a local network find a host for the same inventory and pass scan batches to it.
 * P2PDiscoveryService broadcasts a UDP announcement carrying an inventory id and start ticks every
 * two seconds. On another device it listens on the same port and raises OnDeviceFound for matching
 * announcements that come from other machines. P2PSyncServer accepts POSTed JSON scan batches over
 * HTTP on a second port and raises OnScansReceived, and its static SendScansToPeer is the sending
 * side. Both sides sign the body with an HMAC keyed by the shared token, so a batch is accepted
 * only when the tokens agree.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using galnotix.ApiClient.ApiModels;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

namespace galnotix.Services
{
    // Сервис для обнаружения хоста в сети (UDP Broadcast)
    public class P2PDiscoveryService
    {
        private const int Port = 49001;
        private UdpClient _udpListener;
        private UdpClient _udpSender;
        private System.Threading.CancellationTokenSource _cts;

        /// <summary>
        /// Raised on the background receive task, not on the caller's thread.
        /// </summary>
        public event Action<string, string, long> OnDeviceFound; // (IP, InventoryId, StartTime)

        public void StartBroadcasting(string inventoryId, long startTimeTicks)
        {
            _cts = new System.Threading.CancellationTokenSource();
            _udpSender = new UdpClient();
            _udpSender.EnableBroadcast = true;

            Task.Run(async () =>
            {
                try
                {
                    while (!_cts.Token.IsCancellationRequested)
                    {
                        // Формат сообщения: WELDAVO_HOST|InventoryId|StartTimeTicks
                        string message = $"WELDAVO_HOST|{inventoryId}|{startTimeTicks}";
                        byte[] data = Encoding.UTF8.GetBytes(message);
                        
                        await _udpSender.SendAsync(data, data.Length, new IPEndPoint(Environment.GetEnvironmentVariable("GALNOTIX_P2P_BROADCAST_ADDRESS") is string address ? IPAddress.Parse(address) : IPAddress.Broadcast, Port));
                        // The delay honours the token, so Stop ends the loop here with a
                        // TaskCanceledException, which is swallowed.
                        await Task.Delay(2000, _cts.Token); // Раз в 2 сек
                    }
                }
                catch (TaskCanceledException) { }
                catch (Exception ex) { Console.WriteLine($"Broadcast error: {ex.Message}"); }
            }, _cts.Token);
        }

        public void StartListening(string expectedInventoryId)
        {
            _cts = new System.Threading.CancellationTokenSource();
            try 
            {
                _udpListener = new UdpClient();
                // ReuseAddress allows more than one socket on this machine to bind the same port.
                _udpListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                
                // Важно: привязываем к любому адресу, чтобы слушать broadcast - для всех сетевых адаптеров
                _udpListener.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
            }
            catch(Exception ex) 
            { 
                Console.WriteLine($"Bind error: {ex.Message}"); 
                return; 
            }

            Task.Run(async () =>
            {
                try
                {
                    // ReceiveAsync isn't given the token, so cancelling alone won't wake it. Stop
                    // also closes the socket, which makes the pending receive throw and ends the
                    // loop through the catch.
                    while (!_cts.Token.IsCancellationRequested)
                    {
                        var result = await _udpListener.ReceiveAsync();
                        string message = Encoding.UTF8.GetString(result.Buffer);
                        string[] parts = message.Split('|');

                        // Expects exactly three fields, "prefix|inventoryId|ticks"; any other
                        // datagram on the port is ignored.
                        if (parts.Length == 3 && parts[0] == "WELDAVO_HOST")
                        {
                            string invId = parts[1];
                            long ticks = long.Parse(parts[2]);

                            // Проверяем ID инвентаризации
                            if (invId == expectedInventoryId)
                            {
                                string remoteIp = result.RemoteEndPoint.Address.ToString();
                                // Игнорируем сообщения от самого себя, если вдруг loopback
                                if (!IsLocalIp(remoteIp))
                                {
                                    OnDeviceFound?.Invoke(remoteIp, invId, ticks);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) 
                { 
                    Console.WriteLine($"Listen error: {ex.Message}"); 
                }
            }, _cts.Token);
        }

        public void Stop()
        {
            _cts?.Cancel();
            try { _udpSender?.Close(); } catch { }
            try { _udpListener?.Close(); } catch { }
        }

        private bool IsLocalIp(string ip)
        {
            if (ip == "127.0.0.1") return true;
            try
            {
                foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                    {
                         if (addrInfo.Address.ToString() == ip) return true;
                    }
                }
            } catch {}
            return false;
        }
    }

    // Простой сервер для приема батчей сканов (HTTP)
    public class P2PSyncServer
    {
        private const int Port = 49002;
        private HttpListener _listener;
        private bool _isRunning;
        private readonly string _token;

        public event Action<List<LocalScannedItem>> OnScansReceived;

        // Принимаются только сканы, подписанные токеном этой инвентаризации (из её QR)
        public P2PSyncServer(string token)
        {
            _token = token;
        }

        public void Start()
        {
            if (_isRunning) return;
            _isRunning = true;

            _listener = new HttpListener();
            // The wildcard prefix accepts requests for any host name on this port.
            _listener.Prefixes.Add($"http://*:{Port}/");
            
            Task.Run(async () =>
            {
                try
                {
                    _listener.Start();
                    while (_isRunning)
                    {
                        var context = await _listener.GetContextAsync();
                        // Handled synchronously inside the accept loop, so requests are served one
                        // at a time.
                        ProcessRequest(context);
                    }
                }
                catch (Exception ex) 
                { 
                    Console.WriteLine($"SyncServer error: {ex.Message}"); 
                }
            });
        }

        private void ProcessRequest(HttpListenerContext context)
        {
            try
            {
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/sync")
                {
                    using var reader = new System.IO.StreamReader(context.Request.InputStream, context.Request.ContentEncoding);
                    string json = reader.ReadToEnd();
                    // The signature is recomputed over the exact body text received and compared
                    // as a string. Convert.ToHexString gives uppercase hex on both sides, so a
                    // batch signed by SendScansToPeer with the same token matches. On a mismatch
                    // the client gets 403 and the items are never deserialized.
                    if (context.Request.Headers["X-Signature"] != Sign(json, _token))
                    {
                        context.Response.StatusCode = 403;
                        // Returning from inside the try still runs the finally block, so the 403
                        // response gets closed.
                        return;
                    }
                    var items = JsonConvert.DeserializeObject<List<LocalScannedItem>>(json);
                    
                    // An empty or null batch is still answered with 200, but no event is raised.
                    if (items != null && items.Count > 0)
                    {
                        OnScansReceived?.Invoke(items);
                    }
                    context.Response.StatusCode = 200;
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch(Exception) { context.Response.StatusCode = 500; }
            finally { context.Response.Close(); }
        }

        public void Stop()
        {
            // Stopping the listener ends the pending GetContextAsync with an exception, which the
            // accept loop's catch logs.
            _isRunning = false;
            try { _listener?.Stop(); } catch { }
        }

        // Метод для отправки данных (клиентом)
        public static async Task<bool> SendScansToPeer(string ip, List<LocalScannedItem> items, string token)
        {
            try 
            {
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(5);
                string json = JsonConvert.SerializeObject(items);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                content.Headers.Add("X-Signature", Sign(json, token));
                
                var response = await client.PostAsync($"http://{ip}:{Port}/sync", content);
                return response.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        // Подпись батча токеном сессии: сам токен по сети не передаётся
        static string Sign(string json, string token) =>
            Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(Encoding.UTF8.GetBytes(token ?? ""), Encoding.UTF8.GetBytes(json)));
    }
}
