using System;

namespace ObdaVel.Services
{
    /// <summary>
    /// Token, terminal and API address of the calls (MERCADOPAGO_API_URL when it is set).
    /// </summary>
    public class MercadoPagoPointOptions
    {
        public string TerminalId { get; set; }

        public string AccessToken { get; set; }

        public string BaseUrl { get; set; } = Environment.GetEnvironmentVariable("MERCADOPAGO_API_URL") ?? "https://api.mercadopago.com";
    }
}
