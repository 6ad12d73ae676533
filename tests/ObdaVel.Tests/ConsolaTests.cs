/*
 * Checks the console commands that make no HTTP request. They run with a null API URL, so no
 * server address is set. The tests cover which commands exit with 0 or 1 and print the usage, and
 * the exact JSON body the payload command prints.
 */
using Xunit;

namespace ObdaVel.Tests
{
    /// <summary>
    /// The commands that need no server: help and payload.
    /// </summary>
    public class ConsolaTests
    {
        [Fact]
        public void Help_SaleConCeroSoloCuandoSePide()
        {
            // Only an explicit HELP, given here in upper case, exits 0. No arguments, an unknown
            // command, or order without its id all print the usage and exit 1.
            Assert.Equal(0, Consola.Ejecutar(null, "HELP").Codigo);
            foreach (var args in new[] { new string[0], new[] { "otro" }, new[] { "order", "TOKEN" } })
            {
                var resultado = Consola.Ejecutar(null, args);
                Assert.Equal(1, resultado.Codigo);
                Assert.Contains("cobrar TOKEN TERMINAL IMPORTE EXTERNAL_REFERENCE", resultado.Salida);
            }
        }

        [Fact]
        public void Payload_ArmaElCuerpoOFallaConImporteInvalido()
        {
            var conMedio = Consola.Ejecutar(null, "payload", "12.5", "REF-1", "TERM-1", "debit_card");
            var sinMedio = Consola.Ejecutar(null, "payload", "12.5", "REF-1", "TERM-1");
            var importeInvalido = Consola.Ejecutar(null, "payload", "doce", "REF-1", "TERM-1");

            // The expected text keeps BuildCreatePayloadJson's key order, writes 12.5 as "12.50"
            // and repeats REF-1 as the description.
            Assert.Contains("\n{\"type\":\"point\",\"external_reference\":\"REF-1\",\"description\":\"REF-1\",\"transactions\":{\"payments\":[{\"amount\":\"12.50\"}]},\"config\":{\"point\":{\"terminal_id\":\"TERM-1\"},\"payment_method\":{\"default_type\":\"debit_card\"}}}\n", conMedio.Salida);
            Assert.Contains("\"config\":{\"point\":{\"terminal_id\":\"TERM-1\"}}}\n", sinMedio.Salida);
            Assert.Equal((1, "ERROR\nImporte invalido.\n"), importeInvalido);
            // A comma decimal separator is refused with the same output as the word doce.
            Assert.Equal((1, "ERROR\nImporte invalido.\n"), Consola.Ejecutar(null, "payload", "12,5", "REF-1", "TERM-1"));
        }
    }
}
