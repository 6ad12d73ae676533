using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using ObdaVel.Models;

namespace ObdaVel.Services
{
    /// <summary>
    /// The Point API for one account and terminal: terminals, cajas, the configuration test,
    /// charges and orders. The Ultimo* values hold the outcome of the last charge.
    /// </summary>
    public class MercadoPagoPoint
    {
        // An order in one of these states is still waiting at the terminal.
        private static readonly string[] EstadosPendientes = { "created", "at_terminal", "processing", "action_required" };

        private readonly MercadoPagoPointOptions options = new MercadoPagoPointOptions();

        private Order ultima = new Order();

        public string UltimoMensaje { get; private set; }

        public string UltimoEstado => ultima.Status;

        public string UltimoStatusDetail => ultima.StatusDetail;

        public string UltimoOrderId => ultima.Id;

        public string UltimoPaymentId => ultima.PaymentId;

        public string UltimoMedioPago => ultima.PaymentMethodType;

        public string UltimoTipoTarjeta => ultima.CardType;

        public string UltimaMarcaTarjeta => ultima.PaymentMethodId;

        public int UltimasCuotas => ultima.Installments;

        public double UltimoImportePagado => ultima.ApprovedAmount;

        public void Configurar(string token, string terminalId)
        {
            options.AccessToken = token;
            options.TerminalId = terminalId;
        }

        /// <summary>
        /// True only when the configured terminal is in the account and in PDV mode; it does not throw.
        /// </summary>
        public bool ProbarConfiguracion()
        {
            try
            {
                var terminal = ListarTerminales(options.AccessToken).FirstOrDefault(item => string.Equals(item.Id, options.TerminalId, StringComparison.OrdinalIgnoreCase));
                UltimoMensaje = terminal == null ? "Terminal no encontrada en la cuenta." : terminal.OperatingMode != "PDV" ? "La terminal no esta en modo PDV." : "Configuracion OK.";
                return terminal?.OperatingMode == "PDV";
            }
            catch (Exception ex)
            {
                UltimoMensaje = ex.Message;
                return false;
            }
        }

        public List<Terminal> ListarTerminales(string token)
        {
            var json = OrdersService.Enviar(ConToken(token), HttpMethod.Get, "/terminals/v1/list", null);
            return json["data"]["terminals"].AsArray().Select(item => new Terminal
            {
                Id = item["id"]?.ToString(),
                OperatingMode = item["operating_mode"]?.ToString(),
                Store = item["store_id"]?.ToString(),
                Status = item["status"]?.ToString(),
                PosId = item["pos_id"]?.ToString()
            }).ToList();
        }

        /// <summary>
        /// The cajas of the account, each with the terminal whose pos_id is its id.
        /// </summary>
        public List<Caja> ListarPos(string token)
        {
            var terminales = ListarTerminales(token);
            var json = OrdersService.Enviar(ConToken(token), HttpMethod.Get, "/pos", null);
            return json["results"].AsArray().Select(item =>
            {
                var id = item["id"]?.ToString();
                return new Caja
                {
                    Id = id,
                    Name = item["name"]?.ToString(),
                    Store = item["store_id"]?.ToString(),
                    TerminalId = terminales.FirstOrDefault(terminal => terminal.PosId == id)?.Id ?? string.Empty
                };
            }).ToList();
        }

        /// <summary>
        /// Creates an order on the configured terminal and waits for its end: 1 when it is
        /// processed, 0 when it ends otherwise, -1 when it could not be created or read.
        /// </summary>
        public int Cobrar(double amount, string externalReference)
        {
            ultima = new Order();
            UltimoMensaje = null;
            try
            {
                var order = OrdersService.CrearOrder(options, Convert.ToDecimal(amount, CultureInfo.InvariantCulture), externalReference);
                while (EstadosPendientes.Contains(order.Status))
                {
                    Thread.Sleep(1000);
                    order = OrdersService.ObtenerOrder(options, order.Id);
                }

                ultima = order;
                UltimoMensaje = "Order terminada con estado " + order.Status + ".";
                return order.Status == "processed" ? 1 : 0;
            }
            catch (Exception ex)
            {
                UltimoMensaje = ex.Message;
                return -1;
            }
        }

        public Order ObtenerOrder(string token, string orderId) => OrdersService.ObtenerOrder(ConToken(token), orderId);

        public Order CancelarOrder(string token, string orderId) => OrdersService.CancelarOrder(ConToken(token), orderId);

        private static MercadoPagoPointOptions ConToken(string token) => new MercadoPagoPointOptions { AccessToken = token };
    }
}
