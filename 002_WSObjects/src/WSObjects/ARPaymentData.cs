/*
 * Payment record as public fields: invoice number, payment and check dates, check number, amount.
 */
namespace WSObjects
{
  public class ARPaymentData
  {
    public WSTypes.eaCodeType InvoiceNumber;
    public WSTypes.DateTime_ex PaymentDate;
    public WSTypes.DateTime_ex CheckDate;
    public WSTypes.String_ex CheckNumber;
    public WSTypes.Double_ex Amount;
  }
}
