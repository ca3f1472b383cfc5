/*
 * Wraps the program's calls to the remote service: error reports with screenshots, license
 * activation and limits, and update checks. All calls share one lazily built HttpClient whose base
 * address comes from an environment variable or a built-in default, so endpoints are given as
 * relative paths. Every POST goes through SendRequest, which applies a five-second timeout and
 * reduces the outcome to 200, 400 or 500 plus the body. GET calls handle their own failures. Most
 * public methods swallow transport and parse errors and return empty strings, false or placeholder
 * values instead.
 */
using BrateLin.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrateLin.Support
{
    public static class ApiClient
    {
        /// <summary>
        /// Built on the first read of HttpClient and reused for every later request. The shown code
        /// never resets it.
        /// </summary>
        private static System.Net.Http.HttpClient _httpClient = null;
        /// <summary>
        /// Seconds allowed for each SendRequest call and for the version-description request. The
        /// updater download doesn't use it.
        /// </summary>
        private static int _timeout = 5;

        // ПРАВИЛЬНЫЙ СОЗДАНИЕ HttpClient
        public static System.Net.Http.HttpClient HttpClient
        {
            get
            {
                // Later reads return the cached client, so the base address and headers are fixed
                // by the first read.
                if (_httpClient != null)
                    return _httpClient;

                // Relative paths such as "error/create_error" resolve against this URI. A value
                // set in the variable therefore needs a trailing '/', or its last path segment is
                // replaced.
                string serverUrl = Environment.GetEnvironmentVariable("BRATELIN_API_URL") ?? "https://pub.vendor.example/api/"; // переменная среды указывает на другой сервер

                var handler = new System.Net.Http.HttpClientHandler
                {
                    AllowAutoRedirect = true,
                    CheckCertificateRevocationList = false,
                    ClientCertificateOptions = System.Net.Http.ClientCertificateOption.Automatic,
                    SslProtocols = SslProtocols.Tls12
                };

                _httpClient = new System.Net.Http.HttpClient(handler);

                // ПРАВИЛЬНОЕ ПРИСВАИВАНИЕ URI
                _httpClient.BaseAddress = new Uri(serverUrl);
                
                _httpClient.DefaultRequestHeaders.Add("Access", "*/*");
                // Each request carries the running version in its user-agent.
                _httpClient.DefaultRequestHeaders.Add("User-Agent", "BrateLin/" + SettingsManager.Version);
                return _httpClient;
            }
        }
        // ===============================================
        // ERRORS
        // ===============================================

        #region Errors
        private static async Task<(int StatusCode, string Response)> SendRequest(string path, System.Net.Http.HttpContent content, CancellationToken token = default)
        {
            using CancellationTokenSource timeoutToken = new CancellationTokenSource(TimeSpan.FromSeconds(_timeout));
            using CancellationTokenSource generalCts = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutToken.Token);

            // The caller's token and a five-second timer are linked, so the request ends at
            // whichever fires first. Either way the resulting TaskCanceledException becomes (500,
            // empty).
            try
            {
                try
                {
                    // The body is read once and the text is discarded. A failure in that read is
                    // ignored, and the post still goes ahead.
                    await content.ReadAsStringAsync();
                }
                catch
                {
                    // Игнорируем ошибки при чтении контента
                }

                // ПРАВИЛЬНОЕ ИСПОЛЬЗОВАНИЕ - только путь, BaseAddress уже задан
                using System.Net.Http.HttpResponseMessage response = await HttpClient.PostAsync(path, content, generalCts.Token);

                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    // Any 2xx status is reported as 200, which is the value callers test for
                    // success.
                    return (200, responseContent);
                }

                string errorContent = await response.Content.ReadAsStringAsync();
                // Only 400 keeps its code. Every other failing status, e.g. 404 or 401, is
                // reported as 500 with the server's body.
                return ((response.StatusCode == System.Net.HttpStatusCode.BadRequest ? 400 : 500), errorContent);
            }
            catch (TaskCanceledException)
            {
                // Timeouts, caller cancellation and connection failures all return 500 with an
                // empty body. Other exception types propagate to the caller.
                return (500, string.Empty);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return (500, string.Empty);
            }
        }

        public static async Task<string> Error_CreateError(Exception exception)
        {
            // Reports the exception and returns the key the server assigns. It returns an empty
            // string when the post fails, the reply isn't JSON, or the reply lacks errorKey.
            string exceptionMessage = exception.Message;

            string exceptionStackTrace = exception.StackTrace;
            Exception exceptionInner = exception.InnerException;
            try
            {
                // Appends each inner exception's stack trace after the outer one, separated by
                // newlines, down the whole InnerException chain.
                while (exceptionInner != null)
                {
                    exceptionStackTrace += "\n" + exceptionInner.StackTrace;
                    exceptionInner = exceptionInner.InnerException;
                }
            }
            catch (Exception)
            {
            }

            // Only the most recently used key is sent, with its " - " separators removed. With no
            // used keys an empty string is sent.
            List<string> keys = LicenseManager.GetUsedKeys();
            // An exception created with new and never thrown has a null StackTrace. So a report
            // from Error_CreateUserMsg1, which has no inner exception, sends "Custom call".
            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(new {
                    version = SettingsManager.Version,
                    errorMessage = exceptionMessage,
                    stackTrace = exceptionStackTrace ?? "Custom call",
                    key = keys.Count > 0 ? keys.Last().Replace(" - ", "") : string.Empty,
                    mac = LicenseManager.GetMacAddress()
                }), Encoding.UTF8, "application/json");
            (int statusCode, string response) = await SendRequest("error/create_error", content);

            if (statusCode == 200 && !string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    JObject errorData = JObject.Parse(response);
                    if (errorData.ContainsKey("errorKey"))
                    {
                        // A present but null errorKey yields an empty string, which callers treat
                        // as failure.
                        return errorData["errorKey"]?.ToString() ?? string.Empty;
                    }
                }
                catch (Exception)
                {
                }
            }
            return string.Empty;
        }

        public static async Task<bool> Error_CreateUserMsg1(string contact, string message)
        {
            // Two steps: a synthetic error report first obtains an errorKey, then the contact and
            // message are attached to it. Without a key the second request isn't sent.
            string errorKey = await Error_CreateError(new Exception($"User contact: {contact}\nUser request: {message}"));
            if (string.IsNullOrEmpty(errorKey))
            {
                return false;
            }
            return await Error_CreateUserMsg2(contact, message, errorKey);
        }

        public static async Task<bool> Error_CreateUserMsg2(string contact, string message, string errorKey)
        {
            // The comment repeats the contact and request text that Error_CreateUserMsg1 already
            // put in the error message.
            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(new {
                    errorKey,
                    comment = $"User contact: {contact}\nUser request: {message}"
                }), Encoding.UTF8, "application/json");
            (int statusCode, string response) = await SendRequest("error/create_user_msg", content);
            return statusCode == 200;
        }

        public static async Task<bool> Error_CreatePic(string errorKey)
        {
            // Captures every screen and uploads each image under the given key. Returns false if
            // capture fails or if any upload isn't answered with success.
            List<System.Drawing.Bitmap> screenshots = new List<System.Drawing.Bitmap>();
            try
            {
                foreach (Screen screen in Screen.AllScreens)
                {
                    // This bitmap is disposed when the block ends, which is why a copy of it is
                    // stored in the list.
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(screen.Bounds.Width, screen.Bounds.Height))
                    {
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                        {
                            // Copies the screen's region at its desktop position into the bitmap's
                            // top-left corner.
                            graphics.CopyFromScreen(screen.Bounds.X, screen.Bounds.Y, 0, 0, screen.Bounds.Size);
                        }

                        // Создаем новый Bitmap для каждого экрана и сохраняем в список
                        screenshots.Add(new System.Drawing.Bitmap(bitmap));
                    }
                }
            }
            catch (Exception)
            {
                // On a capture failure, the copies made so far are disposed and nothing is
                // uploaded.
                screenshots.ForEach(s => s.Dispose());
                return false;
            }

            // Sends one multipart request per screen, in order. An empty screen list sends nothing
            // and returns true.
            foreach (System.Drawing.Bitmap printScreen in screenshots)
            {
                using System.Net.Http.MultipartFormDataContent content = new System.Net.Http.MultipartFormDataContent();

                // Добавляем JSON-часть
                System.Net.Http.StringContent jsonContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(new { errorKey }), Encoding.UTF8, "application/json");

                // Добавляем файловую часть
                using (MemoryStream picStream = new MemoryStream())
                {
                    printScreen.Save(picStream, ImageFormat.Png);
                    // Save leaves the position at the end, and StreamContent reads from the
                    // current position, so without rewinding an empty file would be sent.
                    picStream.Position = 0; // Сбрасываем позицию потока
                    System.Net.Http.StreamContent fileContent = new System.Net.Http.StreamContent(picStream);
                    fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                    // PicParam holds the JSON with errorKey and PicFile holds the PNG bytes.
                    // Disposing content at the end of the iteration also disposes both parts.
                    content.Add(jsonContent, "PicParam");
                    content.Add(fileContent, "PicFile", "printscreen.png");

                    // Отправляем запрос
                    (int picStatusCode, string response) = await SendRequest("error/create_pic", content);
                    // The first failed upload stops the loop, so later screens are not sent. Each
                    // upload gets its own five-second limit.
                    if (picStatusCode != 200)
                    {
                        screenshots.ForEach(s => s.Dispose());
                        return false;
                    }
                }
            }

            screenshots.ForEach(s => s.Dispose());
            return true;
        }
        #endregion

        // ===============================================
        // LICENSE
        // ===============================================

        #region License
        public static async Task<string[]> License_GetLicenseLimits(string mac, CancellationToken token = default)
        {
            // The MAC is posted as a bare JSON string, not inside an object. The caller's token
            // can cancel the request before the five-second timeout.
            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(mac), Encoding.UTF8, "application/json");
            (int statusCode, string response) = await SendRequest("license/getLicenseLimits", content, token);

            if (statusCode == 200 && !string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    // Expects a JSON string array. A null result, a non-array body or a non-200
                    // status all give an empty array, so callers can't tell "no limits" from a
                    // failed call.
                    return JsonConvert.DeserializeObject<string[]>(response) ?? Array.Empty<string>();
                }
                catch (Exception)
                {
                }
            }

            return Array.Empty<string>();
        }

        public static async Task<(bool, string)> License_ActivateKey(string key)
        {
            // The server receives the entered key without " - " separators, plus every key already
            // used, the MAC, and the installed company (empty when unknown).
            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(new {
                key = key.Replace(" - ", ""),
                keys = LicenseManager.GetUsedKeys(),
                mac = LicenseManager.GetMacAddress(),
                company = LicenseManager.GetInstalledCompany() ?? string.Empty
            }), Encoding.UTF8, "application/json");
            (int statusCode, string response) = await SendRequest("license/activate-key", content);

            if (statusCode == 200)
            {
                return (true, string.Empty);
            }

            // Fallback message used when the reply has no readable error field.
            string errorMessage = "Ошибка активации.";

            try
            {
                // After a timeout the body is empty, so parsing throws and the fallback message is
                // kept.
                JObject resultData = JObject.Parse(response);
                if (resultData.ContainsKey("error"))
                {
                    // A null error value replaces the fallback with an empty string.
                    errorMessage = resultData["error"]?.ToString() ?? string.Empty;
                }
            }
            catch (Exception)
            {
            }

            return (false, errorMessage);
        }

        public static async Task<bool> License_ActivateFreeTrial()
        {
            string mac = LicenseManager.GetMacAddress();
            // Without a MAC no request is made, and the trial is reported as not activated.
            if (string.IsNullOrWhiteSpace(mac))
            {
                return false;
            }

            System.Net.Http.StringContent content = new System.Net.Http.StringContent(
                JsonConvert.SerializeObject(new {
                    mac,
                    company = LicenseManager.GetInstalledCompany() ?? string.Empty,
                    isFirstLaunch = SettingsManager.FirstLaunch
                }),
                Encoding.UTF8,
                "application/json"
            );

            (int statusCode, string response) = await SendRequest("license/activate-free-trial", content);
            // Only the status is checked. The reply body is ignored.
            return statusCode == 200;
        }

        public static async Task<bool> License_GetRemainingDays(string mac)
        {
            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(mac), Encoding.UTF8, "application/json");
            (int statusCode, string _) = await SendRequest("license/getRemainingDays", content);
            // True means the server answered this MAC with success. No day count is read from the
            // body.
            return statusCode == 200;
        }
        #endregion

        #region Update
        public static async Task<bool> Update_CheckUpdate()
        {
            string version = SettingsManager.Version;
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }
            // Drops build metadata after '+', e.g. "1.2.3+abc" is sent as "1.2.3". A version
            // without '+' is sent whole.
            version = version.Split('+')[0];
            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(version), Encoding.UTF8, "application/json");
            (int statusCode, string result) = await SendRequest("update/check_update", content);
            // True only when the call succeeds and the body is the JSON literal true, so the
            // server decides whether an update exists.
            return statusCode == 200 && JsonConvert.DeserializeObject<bool>(result);
        }

        /// <summary>
        /// Fetches the latest version name and change list by GET, with its own five-second timer
        /// and no caller token. Any failure gives ("error", "error").
        /// </summary>
        public static async Task<(string, string)> Update_GetVersionDescription()
        {
            using CancellationTokenSource timeoutToken = new CancellationTokenSource(TimeSpan.FromSeconds(_timeout));
            try
            {
                // ПРАВИЛЬНОЕ ИСПОЛЬЗОВАНИЕ - только путь, BaseAddress уже задан
                using System.Net.Http.HttpResponseMessage response = await HttpClient.GetAsync("update/getVersionDescription", timeoutToken.Token);

                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    Versions result = JsonConvert.DeserializeObject<Versions>(responseContent) ?? new Versions();
                    // Each missing field is replaced by "error" separately, so a reply with only
                    // Version still returns that version.
                    return (result.Version ?? "error", result.Description ?? "error");
                }
                else
                {
                    return ("error", "error");
                }
            }
            catch
            {
                return ("error", "error");
            }
        }

        /// <summary>
        /// Saves the updater as updater.exe in the application's base directory, overwriting any
        /// existing file. Returns the full path, or an empty string on any failure, including a
        /// failed write.
        /// </summary>
        public static async Task<string> Update_DownloadUpdater()
        {
            // ПРАВИЛЬНОЕ ИСПОЛЬЗОВАНИЕ - только путь, BaseAddress уже задан
            string localPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.exe");

            try
            {
                // This request isn't bounded by _timeout; only the client's own Timeout applies.
                var fileBytes = await HttpClient.GetByteArrayAsync("update/download_updater");
                File.WriteAllBytes(localPath, fileBytes);
                return localPath;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Shape of the version-description reply. Version and Description become the returned
        /// pair.
        /// </summary>
        private class Versions
        {
            // версия
            public int Id { get; set; }
            // название версии
            public string Version { get; set; }
            // список изменений
            public string Description { get; set; }
        }

        #endregion
    }
}
