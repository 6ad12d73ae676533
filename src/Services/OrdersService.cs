/*
 * Builds the JSON body for a Point order, sends create, read and cancel requests, and maps each
 * JSON answer to an Order. Every request goes through Enviar, which joins BaseUrl and path, sets
 * the bearer token, adds a new idempotency key to each POST and turns an answer outside 2xx into
 * an HttpRequestException. MercadoPagoPoint also calls Enviar directly for the terminal and caja
 * lists. Mapear reads only the first payment of an order.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using ObdaVel.Models;

namespace ObdaVel.Services
{
    /// <summary>
    /// Point orders: the POST /v1/orders body, create, read and cancel, and the HTTP helper of every call.
    /// </summary>
    public static class OrdersService
    {
        /// <summary>
        /// One client is shared by all requests of the process, and Enviar uses its blocking Send.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The amount goes as a string with two decimals; the payment method only when one is given.
        /// </summary>
        public static string BuildCreatePayloadJson(MercadoPagoPointOptions options, decimal amount, string externalReference, string description, string paymentMethodId)
        {
            // CrearOrder passes options unchanged, so a null TerminalId is written into the body
            // as JSON null.
            var config = new JsonObject { ["point"] = new JsonObject { ["terminal_id"] = options.TerminalId } };
            // A null or empty paymentMethodId leaves payment_method out entirely, as the payload
            // test without a method expects.
            if (!string.IsNullOrEmpty(paymentMethodId))
            {
                config["payment_method"] = new JsonObject { ["default_type"] = paymentMethodId };
            }

            // For example, 12.5m gives "12.50" and 3m gives "3.00", and the invariant culture
            // keeps the point as the separator on any machine.
            var payment = new JsonObject { ["amount"] = amount.ToString("0.00", CultureInfo.InvariantCulture) };
            var payload = new JsonObject
            {
                ["type"] = "point",
                ["external_reference"] = externalReference,
                ["description"] = description,
                ["transactions"] = new JsonObject { ["payments"] = new JsonArray(payment) },
                ["config"] = config
            };
            // Keys serialize in insertion order, so the body starts with type and ends with
            // config, and payment_method comes after point.
            return payload.ToJsonString();
        }

        public static Order CrearOrder(MercadoPagoPointOptions options, decimal amount, string externalReference)
        {
            // The external reference is used as the description too, and no payment method is
            // sent.
            var body = BuildCreatePayloadJson(options, amount, externalReference, externalReference, null);
            return Mapear(Enviar(options, HttpMethod.Post, "/v1/orders", body));
        }

        public static Order ObtenerOrder(MercadoPagoPointOptions options, string orderId) => Mapear(Enviar(options, HttpMethod.Get, "/v1/orders/" + orderId, null));

        /// <summary>
        /// Cancel is a POST without a body, so Enviar gives it a new idempotency key on each call.
        /// </summary>
        public static Order CancelarOrder(MercadoPagoPointOptions options, string orderId) => Mapear(Enviar(options, HttpMethod.Post, "/v1/orders/" + orderId + "/cancel", null));

        private static Order Mapear(JsonNode json)
        {
            // A missing transactions or payments node gives a null payment and leaves the payment
            // fields null or zero, but an empty payments array makes the [0] index throw.
            var payment = json["transactions"]?["payments"]?[0];
            var method = payment?["payment_method"];
            var type = (string)method?["type"];
            // When absent, installments becomes 0 and paid_amount is parsed as "0". A string such
            // as "12.50" parses to 12.5. CardType maps credit_card, debit_card and prepaid_card to
            // Credito, Debito and Prepaga, and any other or missing type to an empty string.
            return new Order
            {
                Id = (string)json["id"],
                Status = (string)json["status"],
                StatusDetail = (string)json["status_detail"],
                ExternalReference = (string)json["external_reference"],
                PaymentId = (string)payment?["id"],
                PaymentMethodType = type,
                PaymentMethodId = (string)method?["id"],
                Installments = (int?)method?["installments"] ?? 0,
                ApprovedAmount = double.Parse((string)payment?["paid_amount"] ?? "0", CultureInfo.InvariantCulture),
                CardType = type == "credit_card" ? "Credito" : type == "debit_card" ? "Debito" : type == "prepaid_card" ? "Prepaga" : string.Empty
            };
        }

        /// <summary>
        /// Sends a request with the bearer token; a status that is not 2xx throws with the API's message.
        /// </summary>
        internal static JsonNode Enviar(MercadoPagoPointOptions options, HttpMethod method, string path, string body)
        {
            // Every path starts with a slash, so trimming the base's trailing slash avoids a
            // double slash between them.
            using (var request = new HttpRequestMessage(method, options.BaseUrl.TrimEnd('/') + path))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", options.AccessToken);
                if (method == HttpMethod.Post)
                {
                    request.Headers.Add("X-Idempotency-Key", Guid.NewGuid().ToString());
                }

                request.Content = body == null ? null : new StringContent(body, Encoding.UTF8, "application/json");
                using (var response = Client.Send(request))
                {
                    // The body is read before the status check so that an error answer can supply
                    // its message. The read blocks until the asynchronous call completes.
                    var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonNode.Parse(text);
                    }

                    // Only a body that starts with { is searched for message. Otherwise, or when
                    // message is missing, the text is "HTTP " plus the numeric code, as in "HTTP
                    // 502". A body that starts with { but is not valid JSON makes Parse throw its
                    // own exception instead.
                    var message = text.StartsWith("{", StringComparison.Ordinal) ? (string)JsonNode.Parse(text)["message"] : null;
                    throw new HttpRequestException(message ?? "HTTP " + ((int)response.StatusCode).ToString(CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
