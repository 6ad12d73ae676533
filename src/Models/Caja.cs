namespace ObdaVel.Models
{
    /// <summary>
    /// A caja (POS) of the account and the terminal tied to it.
    /// </summary>
    public class Caja
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Store { get; set; }

        public string TerminalId { get; set; }
    }
}
