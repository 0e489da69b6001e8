/*
 * Memo record as public fields: MemoID, CustomerID, GLID, GLBranch, GLDivision, a date,
 * description, amount, reversal flag and external reference, plus a list of MemoDetailData
 * apply-to lines.
 */
using System.Collections.Generic;

namespace WSObjects
{
  public class MemoData
  {
    public WSTypes.eaCodeType MemoID;
    public WSTypes.eaCodeType CustomerID;
    public WSTypes.DateTime_ex Date;
    public WSTypes.eaCodeType GLID;
    public WSTypes.eaCodeType GLBranch;
    public WSTypes.eaCodeType GLDivision;
    public WSTypes.String_ex Description;
    public WSTypes.Double_ex Amount;
    public WSTypes.Bool_ex Reversal;
    public WSTypes.String_ex ExtReferenceNumber;

    public List<MemoDetailData> ApplyToDetails;
  }
}
