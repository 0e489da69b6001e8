namespace seller.importexport.core
{
    /// <summary>The numbers each party gives an order, a party or an item.</summary>
    public class Reference
    {
        public string BuyerReference { get; set; }
        public string BuyerConsumerTransactionReference { get; set; }
        public string ConsumerReference { get; set; }
        public string SellerReference { get; set; }
    }

    public class Address
    {
        public string Attention { get; set; }
        public string Street { get; set; }
        public string AlternateLocation { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
    }

    /// <summary>A bill-to or ship-to contact.</summary>
    public class Contact
    {
        public string Name { get; set; }
        public Address Address { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>The party that places the order (the dealer).</summary>
    public class Buyer
    {
        public Reference Reference { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string TaxNumber { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>The party the buyer orders for (the dealer's customer).</summary>
    public class Consumer
    {
        public Reference Reference { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string TaxNumber { get; set; }
        public string Remarks { get; set; }
    }
}
