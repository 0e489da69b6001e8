/*
 * Extends ContractData with related records: customer and billing cycle info, overage billing
 * dates and cycle, create and update dates, meter groups, extended details and two sets of rate
 * schedules.
 */
using WSObjects.WSTypes;

namespace WSObjects {
public class ContractDataExt : ContractData {

	#region public variables

	public CustomerData CustomerInfo;

public BillingCycleData BillingCycleInfo;

	public DateTime_ex ChargeDueDay;

	public DateTime_ex OverageLastBillingDate;

	public DateTime_ex OverageNextBillingDate;

public BillingCycleData OverageBillingCycle;

	public DateTime_ex CreateDate;

	public DateTime_ex LastUpdate;

	public ContractMeterGroupData[] MeterGroups;

	public ContractDetailExt[] ExtDetails;

	public ContractRateScheduleData[] ContractMasterRateSchedules;

	public ContractRateScheduleData[] MeterGroupMasterRateSchedules;
	#endregion
	}
}
