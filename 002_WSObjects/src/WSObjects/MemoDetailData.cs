/*
 * One apply-to line of a memo: number, type and amount.
 */
namespace WSObjects
{
  public class MemoDetailData
  {
    public WSTypes.eaCodeType ApplyToNumber;
    public WSTypes.String_ex ApplyToType;
    public WSTypes.Double_ex ApplyToAmount;
  }
}
