namespace ObdaVel.Models
{
    /// <summary>
    /// A Point order as the console shows it: its state and its first payment.
    /// </summary>
    public class Order
    {
        public string Id { get; set; }

        public string Status { get; set; }

        public string StatusDetail { get; set; }

        public string ExternalReference { get; set; }

        public string PaymentId { get; set; }

        public string PaymentMethodType { get; set; }

        public string CardType { get; set; }

        public string PaymentMethodId { get; set; }

        public int Installments { get; set; }

        public double ApprovedAmount { get; set; }
    }
}
