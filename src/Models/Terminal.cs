namespace ObdaVel.Models
{
    /// <summary>
    /// A Point terminal of the account; PosId is the caja it is tied to.
    /// </summary>
    public class Terminal
    {
        public string Id { get; set; }

        public string OperatingMode { get; set; }

        public string Store { get; set; }

        public string Status { get; set; }

        public string PosId { get; set; }
    }
}
