// Stand-in for the Mercado Pago API and its Point card terminal, which can't be reached here: it
// serves on loopback the routes that src/Services calls, for the account in cuenta.json, and keeps
// orders in memory. The terminal pays an order the first time the order is read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ObdaVel.Stubs.MercadoPagoApi
{
    /// <summary>
    /// Starts the stand-in: <c>dotnet run --project stubs/MercadoPagoApi --urls http://127.0.0.1:5080</c>.
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<string, JsonNode> Orders = new Dictionary<string, JsonNode>();
        private static readonly JsonNode Cuenta = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cuenta.json")));

        public static void Main(string[] args)
        {
            var app = WebApplication.Create(args);
            app.Use((context, next) => context.Request.Headers["Authorization"] == "Bearer " + Cuenta["access_token"]
                ? next()
                : Error(401, "invalid access token").ExecuteAsync(context));
            app.MapGet("/terminals/v1/list", () => Results.Json(new JsonObject { ["data"] = new JsonObject { ["terminals"] = Cuenta["terminals"].DeepClone() } }));
            app.MapGet("/pos", () => Results.Json(new JsonObject { ["results"] = Cuenta["cajas"].DeepClone() }));
            app.MapPost("/v1/orders", (JsonObject body) => Crear(body));
            app.MapGet("/v1/orders/{id}", (string id) => Cambiar(id, "processed", "accredited"));
            app.MapPost("/v1/orders/{id}/cancel", (string id) => Cambiar(id, "canceled", "canceled"));
            app.Run();
        }

        private static IResult Crear(JsonObject body)
        {
            var order = body.DeepClone();
            var payment = order["transactions"]?["payments"]?[0];
            decimal amount;
            if ((string)order["type"] != "point" || !decimal.TryParse((string)payment?["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return Error(400, "type must be point and the amount above 0");
            }

            var terminal = Cuenta["terminals"].AsArray().FirstOrDefault(item => (string)item["id"] == (string)order["config"]?["point"]?["terminal_id"]);
            if (terminal == null)
            {
                return Error(404, "terminal not found");
            }

            if ((string)terminal["operating_mode"] != "PDV")
            {
                return Error(400, "terminal is not in PDV mode");
            }

            lock (Orders)
            {
                var number = (Orders.Count + 1).ToString(CultureInfo.InvariantCulture);
                order["id"] = "ORD" + number;
                order["status"] = "created";
                payment["id"] = "PAY" + number;
                Orders[(string)order["id"]] = order;
                return Results.Json(order, statusCode: 201);
            }
        }

        // Reading (processed) pays an order still created, cancelling cancels it or answers 409.
        private static IResult Cambiar(string id, string status, string statusDetail)
        {
            lock (Orders)
            {
                JsonNode order;
                if (!Orders.TryGetValue(id, out order))
                {
                    return Error(404, "order not found");
                }

                if ((string)order["status"] == "created")
                {
                    order["status"] = status;
                    order["status_detail"] = statusDetail;
                    if (status == "processed")
                    {
                        var payment = order["transactions"]["payments"][0];
                        payment["status"] = status;
                        payment["paid_amount"] = payment["amount"].DeepClone();
                        payment["payment_method"] = Cuenta["tarjeta"].DeepClone();
                    }
                }
                else if (status == "canceled")
                {
                    return Error(409, "order cannot be canceled in status " + order["status"]);
                }

                return Results.Json(order);
            }
        }

        private static IResult Error(int status, string message) => Results.Json(new JsonObject { ["message"] = message }, statusCode: status);
    }
}
