/*
 * Talks to a payment server through the shared ApiClient.HttpClient, with one call to start a
 * payment and one to poll its status. Both public methods build a request, pass it through
 * SendAsync, read the whole body, and turn a non-success status into a PaymentApiException via
 * CreateApiException. They then parse the JSON into a result object. SendAsync adds a 15-second
 * timeout linked to the caller's token and wraps timeouts and transport failures in
 * PaymentApiException. A caller gets the invId from InitPaymentAsync and passes it, with the same
 * mac, to CheckStatusAsync.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrateLin.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrateLin.Services
{
    internal sealed class PaymentService
    {
        /// <summary>
        /// Applies to each request separately, not to the two calls together.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(15);

        public async Task<PaymentInitResult> InitPaymentAsync(
            string mac,
            int? amount = null,
            string description = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(mac))
            {
                throw new ArgumentException("MAC address is required.", nameof(mac));
            }

            JObject payload = new JObject();
            payload["mac"] = mac;

            // Amount is sent only when positive: null, 0 and -10 all leave the field out, so the
            // server receives just mac and perhaps description.
            if (amount.HasValue && amount.Value > 0)
            {
                payload["amount"] = amount.Value;
            }

            if (!string.IsNullOrWhiteSpace(description))
            {
                payload["description"] = description;
            }

            using (StringContent payloadContent = new StringContent(payload.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await SendAsync(ct =>
                ApiClient.HttpClient.PostAsync("Payment/excel/init", payloadContent, ct), cancellationToken))
            {
                // The body is read before the status check so that an error response's "error"
                // text can become the exception message.
                string responseBody = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw CreateApiException(response.StatusCode, responseBody);
                }

                try
                {
                    JObject json = JObject.Parse(responseBody);
                    string paymentUrl = json["paymentUrl"]?.ToString();
                    // A missing or JSON-null invId gives null here, which the next check rejects.
                    long? invId = json["invId"]?.Value<long?>();

                    // Both fields are required. A response carrying a paymentUrl but no invId is
                    // treated as invalid rather than partly returned.
                    if (string.IsNullOrWhiteSpace(paymentUrl) || invId == null)
                    {
                        throw new PaymentApiException("Сервер вернул некорректные данные для оплаты.", null, null);
                    }

                    return new PaymentInitResult
                    {
                        InvId = invId.Value,
                        PaymentUrl = paymentUrl
                    };
                }
                catch (JsonException ex)
                {
                    // Malformed JSON in a success response becomes a PaymentApiException that
                    // keeps the status code and the parser error.
                    throw new PaymentApiException("Не удалось прочитать ответ сервера при создании оплаты.", response.StatusCode, ex);
                }
            }
        }

        public async Task<PaymentStatusResult> CheckStatusAsync(
            long invId,
            string mac,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Zero and negative ids are rejected before any request is sent.
            if (invId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(invId));
            }

            if (string.IsNullOrWhiteSpace(mac))
            {
                throw new ArgumentException("MAC address is required.", nameof(mac));
            }

            // The mac is URL-escaped for the query string, while invId is formatted as a plain
            // number.
            string requestUri = string.Format("Payment/excel/status?invId={0}&mac={1}", invId, Uri.EscapeDataString(mac));

            using (HttpResponseMessage response = await SendAsync(ct =>
                ApiClient.HttpClient.GetAsync(requestUri, ct), cancellationToken))
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw CreateApiException(response.StatusCode, responseBody);
                }

                try
                {
                    JObject json = JObject.Parse(responseBody);
                    // A missing or null "paid" counts as not paid.
                    bool paid = json["paid"]?.Value<bool?>() ?? false;

                    return new PaymentStatusResult
                    {
                        Paid = paid,
                        Key = paid ? json["key"]?.ToString() ?? string.Empty : string.Empty
                    };
                }
                catch (JsonException ex)
                {
                    throw new PaymentApiException("Не удалось прочитать ответ сервера при проверке оплаты.", response.StatusCode, ex);
                }
            }
        }

        /// <summary>
        /// Runs one HTTP call under a token that fires on either the caller's cancellation or the
        /// RequestTimeout, and maps failures to PaymentApiException.
        /// </summary>
        private static async Task<HttpResponseMessage> SendAsync(
            Func<CancellationToken, Task<HttpResponseMessage>> sendAsync,
            CancellationToken cancellationToken)
        {
            using (CancellationTokenSource timeoutCts = new CancellationTokenSource(RequestTimeout))
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token))
            {
                try
                {
                    // The delegate must use the linked token it receives; otherwise the timeout
                    // cannot cancel the request.
                    return await sendAsync(linkedCts.Token);
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
                {
                    throw new PaymentApiException("Сервер оплаты не ответил вовремя.", null, null);
                }
                catch (HttpRequestException ex)
                {
                    // Network-level failures are wrapped with no status code, since no response
                    // arrived.
                    throw new PaymentApiException("Не удалось выполнить запрос к серверу оплаты.", null, ex);
                }
            }
        }

        /// <summary>
        /// Builds the exception for a non-success response. The server's own "error" text wins, and
        /// a fixed message per status is used only when that text is empty.
        /// </summary>
        private static PaymentApiException CreateApiException(HttpStatusCode statusCode, string responseBody)
        {
            string errorMessage = TryReadErrorMessage(responseBody);
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                switch (statusCode)
                {
                    case HttpStatusCode.BadRequest:
                        errorMessage = "Некорректный запрос на оплату.";
                        break;
                    case HttpStatusCode.Unauthorized:
                        errorMessage = "Оплата отклонена из-за несовпадения MAC-адреса.";
                        break;
                    case HttpStatusCode.NotFound:
                        errorMessage = "Платеж не найден.";
                        break;
                    case HttpStatusCode.InternalServerError:
                        errorMessage = "Сервер оплаты временно недоступен.";
                        break;
                    default:
                        // Statuses without their own case get a generic message with the numeric
                        // code, for example 403 gives a message ending in "403.".
                        errorMessage = string.Format("Ошибка оплаты: {0}.", (int)statusCode);
                        break;
                }
            }

            return new PaymentApiException(errorMessage, statusCode, null);
        }

        /// <summary>
        /// Returns the "error" property of a JSON object body, or an empty string for a blank body,
        /// a missing property, or a body that does not parse as a JSON object, such as plain text
        /// or an array.
        /// </summary>
        private static string TryReadErrorMessage(string responseBody)
        {
            if (string.IsNullOrWhiteSpace(responseBody))
            {
                return string.Empty;
            }

            try
            {
                JObject json = JObject.Parse(responseBody);
                return json["error"]?.ToString() ?? string.Empty;
            }
            catch (JsonException)
            {
                return string.Empty;
            }
        }
    }
}
