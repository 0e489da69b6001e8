/*
 * Holds plain data shapes for AR receipts, receipt payments and payments to apply. ARReceiptData
 * and ReceiptPayment each carry an array of ARReceiptDetail lines. ARPaymentsToApply keeps its
 * lines in a private ArrayList that addDetail and the Details setter fill and clearDetails drops.
 * Its Details getter copies that list into a new typed array on every read.
 */
using System.Collections;
using WSObjects.WSTypes;


    namespace WSObjects
    {
        public class ARReceiptDetail
        {
            public int DetailID;
            public eaCodeType Receipt;
            public eaCodeType Invoice;
            public Decimal_ex Amount;
            public Decimal_ex TermDiscount;
        }

        public class ARReceiptData
        {
            public eaCodeType Receipt;
            public eaCodeType Customer;
            public eaCodeType SONumber;
            public DateTime_ex Date;
            public String_ex Description;
            public String_ex PaymentMethod;
            public String_ex PaymentReferenceNumber;
            public DateTime_ex PaymentDate;
            public Decimal_ex Amount;
            public Decimal_ex Unapplied;
            public Decimal_ex Fee;
            public String_ex UserID;

            public ARReceiptDetail[] Details;
        }

        public class ReceiptPayment
        {
            public eaCodeType ApplyReceipt;
            public eaCodeType Receipt;
            public DateTime_ex Date;
            public String_ex Description;
            public Decimal_ex Amount;
            public String_ex UserID;

            public ARReceiptDetail[] Details;
        }

		public class PaymentToApply
		{
			public eaCodeType Receipt;
			public eaCodeType SONumber;
			public eaCodeType Invoice;
			public Decimal_ex InvoiceDueAmount;
			public Decimal_ex ReceiptOpenAmount;
			public Decimal_ex ApplyAmount;
		}
		
		public class ARPaymentsToApply
		{
		    public string TimeStamp;
	
		    private ArrayList _details;
	
		    /// <summary>
		    /// Nulls the list as well as emptying it, so the Details getter afterwards returns null
		    /// rather than an empty array.
		    /// </summary>
		    public void clearDetails()
		    {
			if (_details != null)
			    _details.Clear();
	
			_details = null;
		    }
	
		    /// <summary>
		    /// Creates the list on first use and returns the ArrayList index of the added item, so
		    /// the first call returns 0.
		    /// </summary>
		    public int addDetail(PaymentToApply data)
		    {
			if (_details == null)
			    _details = new ArrayList();
	
			return _details.Add(data);
		    }
	
		    public PaymentToApply[] Details
		    {
			// Assigning null leaves the list null, while an empty array gives an empty list whose
			// getter returns an empty array.
			set
			{
			    clearDetails();
	
			    if (value != null)
			    {
				_details = new ArrayList();
	
				foreach (PaymentToApply pt in value)
				    _details.Add(pt);
			    }
			}
			get
			{
			    if (_details != null)
				return (PaymentToApply[])  _details.ToArray(typeof(PaymentToApply));
			    return null;
			}
		    }
		}
    }
