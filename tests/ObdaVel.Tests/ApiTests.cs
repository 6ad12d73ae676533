/*
 * Runs the console commands that reach the API against the server in stubs/MercadoPagoApi, which
 * the Consola fixture starts once for the class and all its tests share, and checks exit codes and
 * printed text. The terminals, cajas and card the assertions expect come from that server's
 * cuenta.json. Orders stay in the server's memory between tests, so each test creates its own.
 */
using System.Linq;
using ObdaVel.Services;
using Xunit;

namespace ObdaVel.Tests
{
    /// <summary>
    /// The commands that call the API, against the stand-in and the account of its cuenta.json.
    /// </summary>
    public class ApiTests : IClassFixture<Consola>
    {
        /// <summary>
        /// This must match the access_token in cuenta.json, because the server answers 401 to any
        /// other bearer token.
        /// </summary>
        private const string Token = "APP_USR-prueba-0001";
        private readonly string url;

        public ApiTests(Consola stub)
        {
            url = stub.Url;
        }

        [Fact]
        public void Config_TerminalEnModoPdv()
        {
            var resultado = Consola.Ejecutar(url, "config", Token, "point-pdv-01");

            Assert.Equal(0, resultado.Codigo);
            // The lower-case id passes even though the account lists the terminal as POINT-PDV-01.
            Assert.Contains("OK=True\nTerminal=point-pdv-01\nModo=PDV", resultado.Salida);
        }

        [Fact]
        public void TerminalesYCajas()
        {
            Assert.Contains("POINT-STANDALONE-02 | STANDALONE | 2001 | active", Consola.Ejecutar(url, "terminales", Token).Salida);
            // Caja 1003 has no terminal, so its line ends with an empty terminal column.
            Assert.Contains("1001 | Caja 1 | 2001 | POINT-PDV-01\n1002 | Caja 2 | 2001 | POINT-STANDALONE-02\n1003 | Caja 3 | 2002 | \n", Consola.Ejecutar(url, "cajas", Token).Salida);
        }

        [Fact]
        public void CobrarYOrder_OrderProcesada()
        {
            var cobro = Consola.Ejecutar(url, "cobrar", Token, "POINT-PDV-01", "12.5", "REF-COBRO");
            var order = Consola.Ejecutar(url, "order", Token, OrderId(cobro.Salida));

            Assert.Equal(0, cobro.Codigo);
            Assert.Contains("Resultado...........: 1\nEstado..............: processed", cobro.Salida);
            // Importe 12.50 is the 12.5 sent as "12.50" and returned as paid_amount, and card
            // type, brand and installments come from the tarjeta entry of cuenta.json.
            Assert.Contains("TipoTarjeta.........: Credito\nMarcaTarjeta........: visa\nCuotas..............: 3\nImporte.............: 12.50", cobro.Salida);
            Assert.Contains("ExternalReference...: REF-COBRO", order.Salida);
            // A comma decimal is refused with exit code 1 and this exact two-line output.
            Assert.Equal((1, "ERROR\nImporte invalido.\n"), Consola.Ejecutar(url, "cobrar", Token, "POINT-PDV-01", "12,50", "REF-COMA"));
        }

        [Fact]
        public void Cancelar_OrderEnEspera()
        {
            var options = new MercadoPagoPointOptions { AccessToken = Token, TerminalId = "POINT-PDV-01", BaseUrl = url };
            // The order is created directly and never read, so it stays created and can still be
            // canceled; a read would make the server process it first.
            var orderId = OrdersService.CrearOrder(options, 20m, "REF-CANCEL").Id;

            Assert.Contains("OK=True\nEstado final=canceled", Consola.Ejecutar(url, "cancelar", Token, orderId).Salida);
        }

        [Fact]
        public void ErroresDeLaApi_SalenConUno()
        {
            var token = Consola.Ejecutar(url, "terminales", "OTRO-TOKEN");
            var noPdv = Consola.Ejecutar(url, "config", Token, "POINT-STANDALONE-02");
            var desconocida = Consola.Ejecutar(url, "cobrar", Token, "POINT-X", "10", "REF-X");
            // Cobrar has already read this order, so it is processed and the server answers 409 to
            // the cancel.
            var cancelar = Consola.Ejecutar(url, "cancelar", Token, OrderId(Consola.Ejecutar(url, "cobrar", Token, "POINT-PDV-01", "10", "REF-Y").Salida));

            // The four failures are a wrong token (401), a terminal not in PDV mode, an unknown
            // terminal (404 on create) and a cancel after processing.
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { token.Codigo, noPdv.Codigo, desconocida.Codigo, cancelar.Codigo });
            Assert.StartsWith("ERROR\ninvalid access token", token.Salida);
            Assert.Contains("OK=False", noPdv.Salida);
            Assert.Contains("Resultado...........: -1", desconocida.Salida);
            Assert.StartsWith("ERROR\norder cannot be canceled in status processed", cancelar.Salida);
        }

        /// <summary>
        /// Takes the last space-separated word of the first line that starts with OrderId, and
        /// throws when the output has no such line.
        /// </summary>
        private static string OrderId(string salida) => salida.Split('\n').First(line => line.StartsWith("OrderId")).Split(' ').Last();
    }
}
