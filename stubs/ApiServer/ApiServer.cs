// Stand-in for the vendor's web API that BrateLin calls (ApiClient, PaymentService): a small HTTP server on 127.0.0.1.
// Licence endpoints always refuse. Payments stay unpaid unless the caller of MarkPaid (a test) marks them paid.
// Error reports are stored and get a new key. Updates compare the client's version with the one the server was given.
// Start: mono ApiServer.exe PORT [VERSION] [UPDATER_FILE]; the add-in then needs BRATELIN_API_URL=http://127.0.0.1:PORT/api/
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrateLin.ApiServer
{
    public sealed class ErrorReport
    {
        public string Body { get; set; }
        public List<string> Comments { get; } = new List<string>();
        public int Pictures { get; set; }
    }

    public sealed class ApiServer : IDisposable
    {
        private sealed class Invoice
        {
            public string Mac;
            public bool Paid;
            public string Key;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _updaterPath;
        private readonly ConcurrentDictionary<long, Invoice> _invoices = new ConcurrentDictionary<long, Invoice>();
        private long _lastInvoice;

        public ApiServer(int port, string version = "1.0.0", string updaterPath = null)
        {
            BaseUrl = $"http://127.0.0.1:{port}/api/";
            Version = Version.Parse(version);
            _updaterPath = updaterPath;
            _listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; }
        /// <summary>The newest version; a test may set it.</summary>
        public Version Version { get; set; }
        public ConcurrentDictionary<string, ErrorReport> Errors { get; } = new ConcurrentDictionary<string, ErrorReport>();

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>Marks an invoice paid: only a test's own call does this.</summary>
        public void MarkPaid(long invId)
        {
            var invoice = _invoices[invId];
            invoice.Key = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            invoice.Paid = true;
        }

        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Reply(context, 500, new { error = ex.Message }); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.IndexOf("/api/", StringComparison.Ordinal) + 5);
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

            switch (path.ToLowerInvariant())
            {
                case "license/activate-key":
                    Reply(context, 400, new { error = "Ключ не найден или уже использован." });
                    return;
                case "license/activate-free-trial":
                case "license/getlicenselimits":
                case "license/getremainingdays":
                    Reply(context, 400, new { error = "Лицензия не найдена." });
                    return;
                case "payment/excel/init":
                {
                    var json = JObject.Parse(body);
                    string mac = (string)json["mac"];
                    if (string.IsNullOrWhiteSpace(mac)) { Reply(context, 400, new { error = "Не указан MAC-адрес." }); return; }
                    long invId = Interlocked.Increment(ref _lastInvoice);
                    _invoices[invId] = new Invoice { Mac = mac };
                    Reply(context, 200, new { paymentUrl = $"http://127.0.0.1:{request.Url.Port}/pay/{invId}", invId });
                    return;
                }
                case "payment/excel/status":
                {
                    long.TryParse(request.QueryString["invId"], out long invId);
                    if (!_invoices.TryGetValue(invId, out var invoice)) { Reply(context, 404, new { error = "Платеж не найден." }); return; }
                    if (invoice.Mac != request.QueryString["mac"]) { Reply(context, 401, new { }); return; }
                    Reply(context, 200, invoice.Paid ? (object)new { paid = true, key = invoice.Key } : new { paid = false });
                    return;
                }
                case "error/create_error":
                {
                    string key = Guid.NewGuid().ToString("N");
                    Errors[key] = new ErrorReport { Body = body };
                    Reply(context, 200, new { errorKey = key });
                    return;
                }
                case "error/create_user_msg":
                {
                    var json = JObject.Parse(body);
                    if (!Errors.TryGetValue((string)json["errorKey"] ?? "", out var report)) { Reply(context, 404, new { error = "Нет такого отчёта." }); return; }
                    lock (report) report.Comments.Add((string)json["comment"]);
                    Reply(context, 200, new { });
                    return;
                }
                case "error/create_pic":
                {
                    int start = body.IndexOf("{\"errorKey\"", StringComparison.Ordinal);
                    string key = start < 0 ? "" : (string)JObject.Parse(body.Substring(start, body.IndexOf('}', start) - start + 1))["errorKey"];
                    if (!Errors.TryGetValue(key ?? "", out var report)) { Reply(context, 404, new { error = "Нет такого отчёта." }); return; }
                    lock (report) report.Pictures++;
                    Reply(context, 200, new { });
                    return;
                }
                case "update/check_update":
                {
                    bool older = Version.TryParse(JsonConvert.DeserializeObject<string>(body), out var client) && client < Version;
                    Reply(context, 200, older);
                    return;
                }
                case "update/getversiondescription":
                    Reply(context, 200, new { Id = 1, Version = Version.ToString(), Description = $"Версия {Version}." });
                    return;
                case "update/download_updater":
                    if (_updaterPath == null || !File.Exists(_updaterPath)) { Reply(context, 404, new { }); return; }
                    ReplyBytes(context, 200, File.ReadAllBytes(_updaterPath), "application/octet-stream");
                    return;
                default:
                    Reply(context, path.Length == 0 ? 200 : 404, new { });
                    return;
            }
        }

        private static void Reply(HttpListenerContext context, int status, object body) =>
            ReplyBytes(context, status, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)), "application/json");

        private static void ReplyBytes(HttpListenerContext context, int status, byte[] bytes, string type)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (var server = new ApiServer(port, args.Length > 1 ? args[1] : "1.0.0", args.Length > 2 ? args[2] : null))
            {
                server.Start();
                Console.WriteLine("API stand-in listening on " + server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
