/*
 * Plain data holder pairing a contract code with its bill group and description.
 */
using WSObjects.WSTypes;

namespace WSObjects {
public class LeaseUploaderContractData {

	#region public variables

	public eaCodeType Contract;

	public String_ex BillGroup;

	public String_ex Description;
	#endregion
	}
}
