/*
 * One meter reading: its date, actual and display values, and an estimate flag.
 */
using WSObjects.WSTypes;

namespace WSObjects {
public class ContractMeterReadingData {

	#region public variables

	public DateTime_ex ReadingDate;

	public Double_ex Actual;

	public Double_ex Display;

	public Bool_ex IsEstimate;
	#endregion
	}
}
