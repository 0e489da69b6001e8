/*
 * Plain data holder for one contract meter: its ID, type, description and start and end readings.
 */
using WSObjects.WSTypes;

namespace WSObjects {
public class ContractMeterData {

	#region public variables

	public Int_ex MeterID;

	public String_ex MeterType;

	public String_ex MeterDescription;

	public ContractMeterReadingData StartMeterReading;

	public ContractMeterReadingData EndMeterReading;
	#endregion
	}
}
