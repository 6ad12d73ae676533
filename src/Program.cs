/*
 * A command-line test harness that reads a command word from the first argument, dispatches to one
 * handler per command, and prints results as plain text lines. Most handlers create a fresh
 * MercadoPagoPoint, call a single operation on it and print either the returned objects or its
 * Ultimo* properties, which are read only after the call. The payload command creates no
 * MercadoPagoPoint and only prints the JSON built by OrdersService. Each handler checks the exact
 * argument count first, and any exception thrown anywhere is caught once in Main and reported as
 * an error.
 */
using System;
using System.Globalization;
using System.Linq;
using ObdaVel.Models;
using ObdaVel.Services;

namespace ObdaVel.TestConsole
{
    internal static class Program
    {
        /// <summary>
        /// Process exit codes: 0 when the command completed as the handler judges it, 1 for bad
        /// usage, invalid input, a failed operation or any exception.
        /// </summary>
        private const int SuccessExitCode = 0;
        private const int ErrorExitCode = 1;

        [STAThread]
        private static int Main(string[] args)
        {
            // With no arguments the help is shown, but the exit code is still an error, unlike an
            // explicit help request.
            if (args == null || args.Length == 0)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            try
            {
                // The command word is trimmed and lower-cased with the invariant culture, so
                // "COBRAR" and " cobrar " both reach the cobrar case; the remaining arguments are
                // passed through unchanged.
                var command = args[0].Trim().ToLowerInvariant();
                switch (command)
                {
                    case "help":
                    case "/?":
                    case "-h":
                    case "--help":
                        ShowHelp();
                        return SuccessExitCode;

                    case "config":
                        return RunConfig(args);

                    case "terminales":
                        return RunTerminales(args);

                    case "cajas":
                        return RunCajas(args);

                    case "cobrar":
                        return RunCobrar(args);

                    case "payload":
                        return RunPayload(args);

                    case "order":
                        return RunOrder(args);

                    case "cancelar":
                        return RunCancelar(args);

                    // An unknown command prints the help and exits with an error code.
                    default:
                        ShowHelp();
                        return ErrorExitCode;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed; the stack trace and inner exceptions are
                // not shown.
                ShowError(ex.Message);
                return ErrorExitCode;
            }
        }

        private static int RunConfig(string[] args)
        {
            // Argument counts include the command word itself, so "config TOKEN TERMINAL" is
            // exactly three entries.
            if (args.Length != 3)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            var token = args[1];
            var terminalId = args[2];

            var api = new MercadoPagoPoint();
            api.Configurar(token, terminalId);
            var configOk = api.ProbarConfiguracion();
            // The terminal list is fetched again with the same token and matched by id ignoring
            // case, only to show its operating mode; with no match Modo prints as empty.
            var terminal = api.ListarTerminales(token).FirstOrDefault(item => string.Equals(item.Id, terminalId, StringComparison.OrdinalIgnoreCase));

            Console.WriteLine("OK=" + configOk.ToString(CultureInfo.InvariantCulture));
            Console.WriteLine("Terminal=" + terminalId);
            Console.WriteLine("Modo=" + (terminal?.OperatingMode ?? string.Empty));
            Console.WriteLine("Mensaje=" + (api.UltimoMensaje ?? string.Empty));
            // The exit code follows ProbarConfiguracion alone, even if the terminal was not found
            // in the list.
            return configOk ? SuccessExitCode : ErrorExitCode;
        }

        private static int RunTerminales(string[] args)
        {
            // Needs only the token: "terminales TOKEN".
            if (args.Length != 2)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            var api = new MercadoPagoPoint();
            var terminales = api.ListarTerminales(args[1]);

            Console.WriteLine("ID | OperatingMode | Store | Status");
            foreach (var terminal in terminales)
            {
                // Every column falls back to an empty string, so a missing value still leaves the
                // " | " separators aligned for each row.
                Console.WriteLine(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} | {1} | {2} | {3}",
                    terminal.Id ?? string.Empty,
                    terminal.OperatingMode ?? string.Empty,
                    terminal.Store ?? string.Empty,
                    terminal.Status ?? string.Empty));
            }

            return SuccessExitCode;
        }

        private static int RunCajas(string[] args)
        {
            if (args.Length != 2)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            var api = new MercadoPagoPoint();
            // Same layout as the terminal listing, but for the points of sale returned by
            // ListarPos, including the terminal each one is linked to.
            var cajas = api.ListarPos(args[1]);

            Console.WriteLine("POS ID | Nombre | Store | Terminal asociada");
            foreach (var caja in cajas)
            {
                Console.WriteLine(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} | {1} | {2} | {3}",
                    caja.Id ?? string.Empty,
                    caja.Name ?? string.Empty,
                    caja.Store ?? string.Empty,
                    caja.TerminalId ?? string.Empty));
            }

            return SuccessExitCode;
        }

        private static int RunCobrar(string[] args)
        {
            // Expects "cobrar TOKEN TERMINAL IMPORTE EXTERNAL_REFERENCE", five entries in total.
            if (args.Length != 5)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            // Parsing uses the invariant culture without thousands separators, so the decimal
            // separator is always a dot: "12.50" parses to 12.5, while "12,50" is rejected.
            if (!double.TryParse(args[3], NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double amount))
            {
                ShowError("Importe invalido.");
                return ErrorExitCode;
            }

            var api = new MercadoPagoPoint();
            // Token and terminal are set on the instance before charging, since Cobrar receives
            // only the amount and the external reference.
            api.Configurar(args[1], args[2]);

            var result = api.Cobrar(amount, args[4]);
            Console.WriteLine("================================");
            Console.WriteLine("RESULTADO");
            Console.WriteLine("================================");
            // The Ultimo* properties read below reflect the Cobrar call just made on this same
            // instance.
            Console.WriteLine("Resultado...........: " + result.ToString(CultureInfo.InvariantCulture));
            Console.WriteLine("Estado..............: " + (api.UltimoEstado ?? string.Empty));
            Console.WriteLine("StatusDetail........: " + (api.UltimoStatusDetail ?? string.Empty));
            Console.WriteLine("OrderId.............: " + (api.UltimoOrderId ?? string.Empty));
            Console.WriteLine("PaymentId...........: " + (api.UltimoPaymentId ?? string.Empty));
            Console.WriteLine("MedioPago...........: " + (api.UltimoMedioPago ?? string.Empty));
            Console.WriteLine("TipoTarjeta.........: " + (api.UltimoTipoTarjeta ?? string.Empty));
            Console.WriteLine("MarcaTarjeta........: " + (api.UltimaMarcaTarjeta ?? string.Empty));
            Console.WriteLine("Cuotas..............: " + api.UltimasCuotas.ToString(CultureInfo.InvariantCulture));
            // The paid amount is formatted with two decimals and a dot, e.g. 12.5 prints as 12.50.
            Console.WriteLine("Importe.............: " + api.UltimoImportePagado.ToString("0.00", CultureInfo.InvariantCulture));
            Console.WriteLine("Mensaje.............: " + (api.UltimoMensaje ?? string.Empty));
            Console.WriteLine("================================");

            // Only a result of exactly 1 counts as success; any other value gives exit code 1.
            return result == 1 ? SuccessExitCode : ErrorExitCode;
        }

        private static int RunPayload(string[] args)
        {
            // The payment method argument is optional, so four or five entries are accepted.
            if (args.Length < 4 || args.Length > 5)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            // Same parsing rule as in RunCobrar: a dot as decimal separator, no thousands
            // separators.
            if (!double.TryParse(args[1], NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double amount))
            {
                ShowError("Importe invalido.");
                return ErrorExitCode;
            }

            var externalReference = args[2];
            var terminalId = args[3];
            // Left null when omitted, and passed on as null.
            var paymentMethodId = args.Length == 5 ? args[4] : null;

            // The double is converted to decimal for the payload, e.g. 12.5 becomes 12.5m; the
            // external reference is passed in both of the two string positions that follow the
            // amount.
            var json = OrdersService.BuildCreatePayloadJson(
                new MercadoPagoPointOptions { TerminalId = terminalId },
                Convert.ToDecimal(amount, CultureInfo.InvariantCulture),
                externalReference,
                externalReference,
                paymentMethodId);

            // No token is needed here, because nothing in this command calls MercadoPagoPoint.
            Console.WriteLine("Payload que se enviaria a POST /v1/orders (SIN realizar el cobro):");
            Console.WriteLine(json);
            return SuccessExitCode;
        }

        private static int RunOrder(string[] args)
        {
            if (args.Length != 3)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            var api = new MercadoPagoPoint();
            // Order lookups take the token directly instead of using Configurar.
            var order = api.ObtenerOrder(args[1], args[2]);
            PrintOrder(order, "ORDER");
            return SuccessExitCode;
        }

        private static int RunCancelar(string[] args)
        {
            if (args.Length != 3)
            {
                ShowHelp();
                return ErrorExitCode;
            }

            var api = new MercadoPagoPoint();
            // The order returned by the cancel call may be null, which the printing below
            // tolerates.
            var order = api.CancelarOrder(args[1], args[2]);
            Console.WriteLine("OK=True");
            Console.WriteLine("Estado final=" + (order?.Status ?? string.Empty));
            Console.WriteLine("Mensaje=Order cancelada.");
            PrintOrder(order, "ORDER");
            return SuccessExitCode;
        }

        /// <summary>
        /// Tolerates a null order: each text field prints as empty, installments as 0 and the
        /// amount as 0.00.
        /// </summary>
        private static void PrintOrder(Order order, string title)
        {
            Console.WriteLine("--------------------------------------");
            Console.WriteLine(title);
            Console.WriteLine("--------------------------------------");
            Console.WriteLine("OrderId.............: " + (order?.Id ?? string.Empty));
            Console.WriteLine("Estado..............: " + (order?.Status ?? string.Empty));
            Console.WriteLine("StatusDetail........: " + (order?.StatusDetail ?? string.Empty));
            Console.WriteLine("ExternalReference...: " + (order?.ExternalReference ?? string.Empty));
            Console.WriteLine("PaymentId...........: " + (order?.PaymentId ?? string.Empty));
            Console.WriteLine("Medio...............: " + (order?.PaymentMethodType ?? string.Empty));
            Console.WriteLine("Tipo Tarjeta........: " + (order?.CardType ?? string.Empty));
            Console.WriteLine("Marca...............: " + (order?.PaymentMethodId ?? string.Empty));
            Console.WriteLine("Cuotas..............: " + (order?.Installments ?? 0).ToString(CultureInfo.InvariantCulture));
            // The approved amount uses the same two-decimal invariant format as the cobrar
            // summary.
            Console.WriteLine("Importe.............: " + (order?.ApprovedAmount ?? 0d).ToString("0.00", CultureInfo.InvariantCulture));
            Console.WriteLine("--------------------------------------");
        }

        /// <summary>
        /// Lists the argument order each handler's count check expects; bracketed arguments are
        /// optional.
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine("ObdaVel.TestConsole");
            Console.WriteLine();
            Console.WriteLine("Comandos:");
            Console.WriteLine("  help");
            Console.WriteLine("  config TOKEN TERMINAL");
            Console.WriteLine("  terminales TOKEN");
            Console.WriteLine("  cajas TOKEN");
            Console.WriteLine("  cobrar TOKEN TERMINAL IMPORTE EXTERNAL_REFERENCE");
            Console.WriteLine("  payload IMPORTE EXTERNAL_REFERENCE TERMINAL [MEDIO_PAGO]");
            Console.WriteLine("  order TOKEN ORDERID");
            Console.WriteLine("  cancelar TOKEN ORDERID");
        }

        /// <summary>
        /// Writes to standard output, not standard error, with an "ERROR" header line before the
        /// message.
        /// </summary>
        private static void ShowError(string message)
        {
            Console.WriteLine("ERROR");
            Console.WriteLine(message ?? string.Empty);
        }
    }
}
