/*
 * Data shapes for payment calls: an init result pairing an invoice id with a payment URL, a status
 * result with a paid flag and a key, and an exception that can carry an HTTP status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using BrateLin.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrateLin.Services
{
    internal sealed class PaymentInitResult
    {
        public long InvId { get; set; }
        public string PaymentUrl { get; set; } = string.Empty;
    }

    internal sealed class PaymentStatusResult
    {
        public bool Paid { get; set; }
        public string Key { get; set; } = string.Empty;
    }

    internal sealed class PaymentApiException : Exception
    {
        public PaymentApiException(string message, HttpStatusCode? statusCode = null, Exception innerException = null) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Null unless a status was passed to the constructor.
        /// </summary>
        public HttpStatusCode? StatusCode { get; }
    }
}
