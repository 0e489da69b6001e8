namespace WSObjects
{
    /// <summary>
    /// PHPTypeSafeEnum "RateScheduleType"
    /// Specifies how the web service should treat a contract Id and meter group Id
    /// </summary>
    public enum RateScheduleType
    {
        /// <summary>Get the rate schedule of this contract. This contract is a 'master'</summary>
        ContractMaster = 1,
        /// <summary>Get the rate schedule of this meter group. The meter group is a 'master'.</summary>
        MeterGroupMaster = 2,
        /// <summary>Get the rate schedule of this contract-level meter group.</summary>
        ContractDetail = 3,
        /// <summary>Get the rate schedule of this meter group.</summary>
        MeterGroup = 4
    }
}
