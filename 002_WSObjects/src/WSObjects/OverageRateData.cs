/*
 * Plain data holder pairing an overage rate with an Ending count.
 */
using WSObjects.WSTypes;

namespace WSObjects {
public class OverageRateData {

	#region public variables

	public Double_ex Rate;

	public Int_ex Ending;
	#endregion
	}
}
