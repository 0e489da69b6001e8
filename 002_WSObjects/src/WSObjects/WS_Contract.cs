/*
 * Reads service-contract and lease records from the database into WSObjects data classes, and
 * registers a contract-upload add-in menu entry. Each method builds its own SQLString or
 * stored-procedure Command, runs it through Connection, walks the Results cursor with
 * HasMoreRecords and MoveNext, and releases it with CloseResults. The list methods take a caller's
 * time stamp, return rows whose LastUpdate falls between that time and now, and hand back a new
 * stamp for the next call. The detail methods fill a top-level object first, then pass it to
 * private _Load helpers that read its ID to run follow-up queries and attach child arrays.
 * getContractsByBillGroup goes deepest, adding meter groups, meters, overage rates, rate
 * schedules, equipment and customer data.
 */
using System;

using DG.DB;
using DG.UTL;

using LM;

using WSObjects;
using WSObjects.WSTypes;

namespace WSObjects
{
	/// <summary>
	/// Declares no fields, so nothing carries over between calls. Every query result reaches the
	/// caller only through the returned objects or the objects handed to the private loaders.
	/// </summary>
	public class WS_Contract
	{
		#region "Integration Methods"

        /// <summary>
        /// Sends one SQL batch that checks which of two add-in stored procedures exists in the
        /// database and calls that one. If neither exists, the batch runs nothing and no error is
        /// raised here.
        /// </summary>
        public void insertMenuLinks(String_ex AddInFileName)
        {
            try
            {
                SQLString query = new SQLString();
                // When Co_InsertAddIn exists, the DELETE runs first and removes any SC_CONTRACTS
                // rows named LeaseUploader or ContractUploader. Running the method again therefore
                // replaces the entry rather than adding a duplicate. The Co_InsertListDialogAddIn
                // branch has no such delete.
                query.Append("IF  EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[Co_InsertAddIn]') AND type in (N'P', N'PC')) " +
                    " " +
                    "BEGIN " +
                    "DELETE FROM CoAddIns WHERE DestKeyName = 'SC_CONTRACTS' AND (AddInName = 'LeaseUploader' OR AddInName = 'ContractUploader') " +
                    "EXEC Co_InsertAddIn 'ContractUploader', 'Upload Contract', 1, 'SC_CONTRACTS', 0, [@AddInFileName], 1, 'SCContracts', 'Edit', 'Notifies the leasor that a contract has changed' " +
                    "END " +
                    "ELSE IF  EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[Co_InsertListDialogAddIn]') AND type in (N'P', N'PC')) " +
                    "BEGIN " +
                    "EXEC Co_InsertListDialogAddIn 'SC_CONTRACTS', 'ContractUploader', 'Upload Contract', [@AddInFileName], '1', 'SCContracts', 'Edit', 'Notifies the leasor that a contract has changed' " +
                    "END");

                // The caller's file name is used only when it passes both the empty check and its
                // Valid flag. Otherwise the batch receives the literal "ContractUploader.lnk".
                query.addString("@AddInFileName", (!string.IsNullOrEmpty(AddInFileName) && AddInFileName.Valid ? AddInFileName.Value : "ContractUploader.lnk"));

                Connection.ExecuteSQLString(query);
            }
            catch (Exception x)
            {
                // Only the inner message survives, prefixed with the method name. The original
                // exception's type and stack trace are not carried into the new Exception. The
                // other wrappers in this class follow the same pattern.
                throw new Exception("WS_Contract.insertMenuLinks, " + x.Message);
            }
        }
		
        /// <summary>
		/// Provider contract list generator
		/// </summary>
		/// <param name="lastTimeStamp"></param>
		/// <returns>ContractListData</returns>
		/// <remarks>
		/// </remarks>
		public ContractListData getContractList(string lastTimeStamp)
		{
			// Loads every contract changed in the window from the caller's stamp to now, holding
			// only ID, number and Active for each.
			ContractListData WSreturn = new ContractListData();
			// Now is read once and used twice: as the upper bound of the window and as the stamp
			// returned at the end. That way the next call's lower bound equals this call's upper
			// bound. Because SQL BETWEEN is inclusive at both ends, a row whose LastUpdate equals
			// that boundary can appear in two consecutive calls.
			DateTime currentTime = DateTime.Now;
			// The caller's stamp string is converted back to a DateTime by WS_Utils.TimeFromStamp,
			// the counterpart of StampFromTime used below.
			DateTime lastTime = WS_Utils.TimeFromStamp(lastTimeStamp);

			SQLString SQLView = new SQLString();
			SQLView.Append("SELECT c.ContractID, c.ContractNumber, c.Active " +
				" FROM SCContracts c " +
				" WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] ");
            // Parameters are bound by name to the bracketed [@...] placeholders in the SQL text
            // above, not spliced in as strings.
            SQLView.addDateTime("@StartTime", lastTime);
			SQLView.addDateTime("@EndTime", currentTime);
			Results ResultsSet;

			// If execution reports failure, the loop is skipped. The caller still gets an empty
			// list with a fresh stamp, so a failed read advances the window all the same.
			if (Connection.ExecuteSQLStringWithRs(SQLView, out ResultsSet))
			{
				while (ResultsSet.HasMoreRecords())
				{
					ContractListDetail WScontract = new ContractListDetail();
					// Fills the contract's code from two columns, the numeric ContractID and the
					// display ContractNumber. The same helper fills every ID-plus-number pair in
					// this class.
					WS_Utils.FilleaCode(ref WScontract.ContractNumber, ResultsSet, "ContractID", "ContractNumber");
					WScontract.Active = ResultsSet.FieldValueBool("Active");
					WSreturn.addDetail(WScontract);
					ResultsSet.MoveNext();
				}
			}
			// Runs whether or not execution succeeded, so the cursor is closed on both paths.
			Connection.CloseResults(ResultsSet);
			// The stamp is built from the same currentTime used as @EndTime, not from the moment
			// the loop ends.
			WSreturn.TimeStamp = WS_Utils.StampFromTime(currentTime);
			return WSreturn;
		}

		/// <summary>
		/// Provider contract list generator
		/// </summary>
		/// <param name="lastTimeStamp"></param>
		/// <param name="CustomerNumber"></param>
		/// <returns>ContractListData</returns>
		/// <remarks>
		/// </remarks>
        public ContractListData getContractListForCustomer(string lastTimeStamp, eaCodeType CustomerNumber)
		{
            // The customer code is passed by reference before its ID is read for @CustomerID
            // below. Whatever this call changes on the code is what the query sees.
            WS_Utils.ensureCustomerID(ref CustomerNumber);

			ContractListData WSreturn = new ContractListData();
			DateTime currentTime = DateTime.Now;
			DateTime lastTime = WS_Utils.TimeFromStamp(lastTimeStamp);

			SQLString SQLView = new SQLString();
			SQLView.Append("SELECT c.ContractID, c.ContractNumber, c.Active " +
				" FROM SCContracts c " +
                " WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " +
                " AND c.CustomerID = [@CustomerID] ");
			SQLView.addDateTime("@StartTime", lastTime);
			SQLView.addDateTime("@EndTime", currentTime);
			// ID is cast to int for the parameter. An ID outside int range would not fit this
			// cast.
			SQLView.addInt("@CustomerID", (int)CustomerNumber.ID);
			Results ResultsSet;

			if (Connection.ExecuteSQLStringWithRs(SQLView, out ResultsSet))
			{
				while (ResultsSet.HasMoreRecords())
				{
					ContractListDetail WScontract = new ContractListDetail();
					WS_Utils.FilleaCode(ref WScontract.ContractNumber, ResultsSet, "ContractID", "ContractNumber");
					WScontract.Active = ResultsSet.FieldValueBool("Active");
					WSreturn.addDetail(WScontract);
					ResultsSet.MoveNext();
				}
			}
			Connection.CloseResults(ResultsSet);
			WSreturn.TimeStamp = WS_Utils.StampFromTime(currentTime);
			return WSreturn;
		}

		/// <summary>
		/// Provider Contract metadata
		/// </summary>
		/// <param name="ContractNumber"></param>
		/// <returns>ContractData</returns>
		/// <remarks>
		/// </remarks>
        public ContractData getContract(eaCodeType ContractNumber)
        {
            try
            {
            	// The contract code is passed by reference before its ID is used for @ContractID.
            	// It sits inside the try, so a failure here is wrapped with this method's name.
            	WS_Utils.ensureContractID(ref ContractNumber);
            
                SQLString SQLTemp = new SQLString();
                // Most lookups are LEFT JOINs, so a contract missing a code, term, status, cycle
                // or bill code still returns a row. The SCEquipments join repeats the row once per
                // equipment item of the customer but adds no columns. DISTINCT collapses those
                // repeats back to one.
                SQLTemp.Append("SELECT DISTINCT sc.ContractID, sc.ContractNumber, sc.CustomerID, " +
                    " sc.Active, c.CustomerNumber, sc.Contact, sc.StartDate, sc.ExpDate,sc.BaseNextBillingDate, sc.BaseLastBillingDate, sc.ExpCopies, " +
                    " sc.Phone, sc.Fax, sc.ContractCodeID, scc.ContractCode as [Type], scc.Description as TypeDescription, " +
                    " sc.Remarks, sc.BaseRate, sc.BaseRatePeriod, sc.UnearnedBalance, sc.LeaseSchedule, " +
                    " sc.BaseBillingCycleID, scb.BillingCycle, sc.TermID, sh.Term, sc.ContractStatusid, scs.ContractStatus, " +
                    " sc.BillCodeID, scbc.BillCode, sc.BaseArrears " +
                    " FROM SCContracts sc " +
                    " LEFT JOIN SCEquipments e ON e.CustomerID = sc.CustomerID " +
                    " LEFT JOIN ARCustomers c ON c.CustomerID = sc.CustomerID " +
                    " LEFT JOIN SCContractCodes scc ON scc.ContractCodeID = sc.ContractCodeID " +
                    " LEFT JOIN SHTerms sh ON sh.TermID = sc.TermID " +
                    " LEFT JOIN SCContractStatuses scs on scs.ContractStatusid = sc.ContractStatusid " +
                    " LEFT JOIN SCBillingCycles scb ON scb.BillingCycleID = sc.BaseBillingCycleID " +
                    " LEFT JOIN SCBillCodes scbc ON scbc.BillCodeID = sc.BillCodeID " +
                    " WHERE sc.ContractID = [@ContractID] ");
                SQLTemp.addInt("@ContractID", (int)ContractNumber.ID);
				ContractData theContract = new ContractData();
                Results results;
                // Fields are read from the current row with no HasMoreRecords loop, since the
                // WHERE targets a single ContractID. If execution fails, an empty ContractData is
                // returned.
                if (Connection.ExecuteSQLStringWithRs(SQLTemp, out results))
                {
					theContract.Active = results.NZFieldValueBool("Active");
					WS_Utils.FilleaCode(ref theContract.ContractNumber, results, "ContractID", "ContractNumber");
                    WS_Utils.FilleaCode(ref theContract.Customer, results, "CustomerID", "CustomerNumber");
					WS_Utils.FilleaCode(ref theContract.Term, results, "TermID", "Term");
                    WS_Utils.FilleaCode(ref theContract.BillingCycle, results, "BaseBillingCycleID", "BillingCycle");
                    WS_Utils.FilleaCode(ref theContract.BillCode, results, "BillCodeID", "BillCode");
                    // BillingPeriod is the last billing date. BillingPeriodThrough is computed
                    // below from the next billing date.
                    theContract.BillingPeriod = results.NZFieldValueDateTime("BaseLastBillingDate");
                    // A next billing date equal to DateTime.MinValue is treated as unset, so the
                    // through date collapses to the last billing date.
                    if (results.NZFieldValueDateTime("BaseNextBillingDate") == DateTime.MinValue)
                    {
                        theContract.BillingPeriodThrough = theContract.BillingPeriod;
                    }
                    else
                    {
                        // The through date is the day before the next billing. For example, a next
                        // billing on the 1st of a month gives a through date on the last day of
                        // the month before.
                        theContract.BillingPeriodThrough = results.NZFieldValueDateTime("BaseNextBillingDate").AddDays(-1);
                    }
					theContract.Contact = results.NZFieldValueString("Contact");
					theContract.ContactPhone = results.NZFieldValueString("Phone");
					theContract.ContactFax = results.NZFieldValueString("Fax");
					theContract.ExpDate = results.NZFieldValueDateTime("ExpDate");
					theContract.ExpCopies = results.NZFieldValueInt("ExpCopies");
					theContract.StartDate = results.NZFieldValueDateTime("StartDate");
					WS_Utils.FilleaCode(ref theContract.Type, results, "ContractCodeID", "Type");
					theContract.TypeDescription = results.NZFieldValueString("TypeDescription");
					theContract.Remarks = results.NZFieldValueString("Remarks");
                    theContract.BaseRate = results.NZFieldValueDouble("BaseRate");
					theContract.BaseRatePeriod = results.NZFieldValueInt("BaseRatePeriod");
					theContract.UnearnedBalance = results.NZFieldValueDouble("UnearnedBalance");
					theContract.LeaseSchedule = results.NZFieldValueString("LeaseSchedule");
					WS_Utils.FilleaCode(ref theContract.Status, results, "ContractStatusID", "ContractStatus");
					theContract.BaseArrears = results.NZFieldValueBool("BaseArrears");
					// The child loaders run only after ContractNumber is filled above, because
					// both use its ID to query details and custom properties.
					_LoadContractDetails(theContract);
                    _LoadContractCustomProperties(theContract);
                }
                Connection.CloseResults(results);
                return theContract;
            }
            catch (Exception x)
            {
                throw new Exception("WS_Contracts.getContract, " + x.Message);
            }
        }

        /// <summary>
        /// Returns the contract's number together with its bill group name and description. The
        /// INNER JOIN means a contract with no matching SCContractBillGroups row yields an empty
        /// result.
        /// </summary>
        public LeaseUploaderContractData getLeaseUploaderContract(eaCodeType Contract)
        {
            SQLString query = new SQLString("SELECT c.ContractID, c.ContractNumber, b.BillGroup, b.Description FROM SCContracts c INNER JOIN SCContractBillGroups b ON c.BillGroupID = b.GroupID WHERE c.ContractID = [@ContractID]");
            // Unlike the other contract lookups, the ID is used as given, with no ensureContractID
            // call first.
            query.addInt("@ContractID", (int)Contract.ID);

            Results results;
            // Fields are read from the first row only. Results are closed only on this successful
            // path before returning.
            if (Connection.ExecuteSQLStringWithRs(query, out results))
            {
                LeaseUploaderContractData Result = new LeaseUploaderContractData();
                WS_Utils.FilleaCode(ref Result.Contract, results, "ContractID", "ContractNumber");
                Result.BillGroup = results.NZFieldValueString("BillGroup");
                Result.Description = results.NZFieldValueString("Description");

                Connection.CloseResults(results);
                return Result;
            }

            // Reached only when execution itself reports failure.
            throw new Exception("Invalid Contract");
        }

        /// <summary>
        /// Returns full extended contract objects for one bill group via a stored procedure. Each
        /// contract is then enriched with details, meter groups, rate schedules, equipment and
        /// customer data.
        /// </summary>
        public ContractDataExt[] getContractsByBillGroup(String_ex BillGroup, DateTime_ex optGetSince, Bool_ex GetNew, Bool_ex GetModified, eaCodeType optContract)
        {
            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("WS_SCGetContractsByBillGroup");
                cmd.AddString("@vs_BillGroup", BillGroup);

                // A valid optContract takes precedence: only @vi_ContractID is sent and
                // optGetSince, GetNew and GetModified are ignored. If neither optional argument is
                // valid, only the bill group is sent.
                if (optContract.Valid)
                {
                    WS_Utils.ensureContractID(ref optContract);
                    cmd.AddInt("@vi_ContractID", (int)optContract.ID);
                }
                else if (optGetSince.Valid)
                {
                    // GetNew and GetModified are only passed alongside a valid optGetSince. Any
                    // meaning they carry applies inside WS_SCGetContractsByBillGroup.
                    cmd.AddDateTime("@vd_GetSince", optGetSince);
                    cmd.AddBool("@vb_GetNew", GetNew);
                    cmd.AddBool("@vb_GetModified", GetModified);
                }

                // Contracts are collected first, before any of the follow-up loaders run.
                System.Collections.Generic.List<ContractDataExt> contractData = new System.Collections.Generic.List<ContractDataExt>();
                Results results;
                if (Connection.ExecuteCommandWithRs(cmd, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        ContractDataExt theContract = new ContractDataExt();
                        theContract.Active = results.NZFieldValueBool("Active");
                        WS_Utils.FilleaCode(ref theContract.ContractNumber, results, "ContractID", "ContractNumber");
                        WS_Utils.FilleaCode(ref theContract.Customer, results, "CustomerID", "CustomerNumber");
                        WS_Utils.FilleaCode(ref theContract.Term, results, "TermID", "Term");
                        WS_Utils.FilleaCode(ref theContract.BillCode, results, "BillCodeID", "BillCode");
                        // Same rule as in getContract: a MinValue next billing date makes the
                        // through date equal the last billing date, otherwise the through date is
                        // one day before the next billing.
                        theContract.BillingPeriod = results.NZFieldValueDateTime("BaseLastBillingDate");
                        if (results.NZFieldValueDateTime("BaseNextBillingDate") == DateTime.MinValue)
                        {
                            theContract.BillingPeriodThrough = theContract.BillingPeriod;
                        }
                        else
                        {
                            theContract.BillingPeriodThrough = results.NZFieldValueDateTime("BaseNextBillingDate").AddDays(-1);
                        }
                        theContract.Contact = results.NZFieldValueString("Contact");
                        theContract.ContactPhone = results.NZFieldValueString("Phone");
                        theContract.ContactFax = results.NZFieldValueString("Fax");
                        theContract.ExpDate = results.NZFieldValueDateTime("ExpDate");
                        theContract.ExpCopies = results.NZFieldValueInt("ExpCopies");
                        theContract.StartDate = results.NZFieldValueDateTime("StartDate");
                        WS_Utils.FilleaCode(ref theContract.Type, results, "ContractCodeID", "Type");
                        theContract.TypeDescription = results.NZFieldValueString("TypeDescription");
                        theContract.Remarks = results.NZFieldValueString("Remarks");
                        theContract.BaseRate = results.NZFieldValueDouble("BaseRate");
                        theContract.BaseRatePeriod = results.NZFieldValueInt("BaseRatePeriod");
                        theContract.UnearnedBalance = results.NZFieldValueDouble("UnearnedBalance");
                        theContract.LeaseSchedule = results.NZFieldValueString("LeaseSchedule");
                        WS_Utils.FilleaCode(ref theContract.Status, results, "ContractStatusID", "ContractStatus");
                        theContract.BaseArrears = results.NZFieldValueBool("BaseArrears");
                        // The due day and overage billing dates are read as DateTime columns
                        // returned by the stored procedure.
                        theContract.ChargeDueDay = results.NZFieldValueDateTime("ChargeDueDay");
                        theContract.OverageLastBillingDate = results.NZFieldValueDateTime("OverageLastBillingDate");
                        theContract.OverageNextBillingDate = results.NZFieldValueDateTime("OverageNextBillingDate");

                        // Two BillingCycleData objects are built from the same row. One uses
                        // Billing-prefixed columns for the base cycle, the other Overage-prefixed
                        // columns for overage billing.
                        BillingCycleData BillingCycleInfo = new BillingCycleData();
                        // The ForceInt readers are used for the cycle's day, month and year
                        // counts.
                        BillingCycleInfo.Days = results.NZFieldValueForceInt("BillingDays");
                        BillingCycleInfo.Months = results.NZFieldValueForceInt("BillingMonths");
                        BillingCycleInfo.Years = results.NZFieldValueForceInt("BillingYears");
                        BillingCycleInfo.Description = results.NZFieldValueString("BillingDescription");
                        BillingCycleInfo.Name = results.NZFieldValueString("BillingCycle");
                        theContract.BillingCycleInfo = BillingCycleInfo;

                        BillingCycleData OverageBillingCycle = new BillingCycleData();
                        OverageBillingCycle.Days = results.NZFieldValueForceInt("OverageDays");
                        OverageBillingCycle.Months = results.NZFieldValueForceInt("OverageMonths");
                        OverageBillingCycle.Years = results.NZFieldValueForceInt("OverageYears");
                        OverageBillingCycle.Description = results.NZFieldValueString("OverageDescription");
                        OverageBillingCycle.Name = results.NZFieldValueString("OverageBillingCycle");
                        theContract.OverageBillingCycle = OverageBillingCycle;

                        theContract.CreateDate = results.NZFieldValueDateTime("CreateDate");
                        theContract.LastUpdate = results.NZFieldValueDateTime("LastUpdate");

                        // -1 tells _LoadRateSchedules to omit the parent-detail parameter, so
                        // these schedules are selected by contract and schedule type alone.
                        theContract.ContractMasterRateSchedules = this._LoadRateSchedules(RateScheduleType.ContractMaster, (int)theContract.ContractNumber.ID, -1);
                        theContract.MeterGroupMasterRateSchedules = this._LoadRateSchedules(RateScheduleType.MeterGroupMaster, (int)theContract.ContractNumber.ID, -1);

                        contractData.Add(theContract);
                        results.MoveNext();
                    }
                }
                // The outer cursor is closed before any per-contract loader runs. Each loader then
                // executes its own commands with no outer result set still open.
                Connection.CloseResults(results);

                // Get contract details (detail, breaks, equipment info)
                // Get all contract meter groups
                WS_Customer Provider = new WS_Customer();
                // One WS_Customer instance is created and reused for every contract in the loop.
                foreach (ContractDataExt theContract in contractData)
                {
                    // Extended details and meter groups are loaded one contract at a time. Every
                    // contract costs several further queries, growing with its number of details
                    // and meter groups.
                    this._LoadContractExtDetails(theContract);
                    this._LoadContractMeterGroups(theContract);

                    // The customer code filled from CustomerID and CustomerNumber above is passed
                    // to WS_Customer.getCustomer.
                    theContract.CustomerInfo = Provider.getCustomer(theContract.Customer);
                }

                return contractData.ToArray();
            }
            catch (Exception x)
            {
                throw new Exception("WS_Contracts.getContractsByBillGroup, " + x.Message);
            }
        }
        /// <summary>
        /// Loads a contract's meter groups, then issues three more queries per group: rate
        /// schedules, meters with their start and end readings, and overage rate tiers. Every array
        /// it assigns is set even when a query returns nothing.
        /// </summary>
        private void _LoadContractMeterGroups(ContractDataExt ContractData)
        {
            try
            {
                // ContractNumber is passed by reference, so any change made by ensureContractID is
                // written back onto the caller's contract object.
                WS_Utils.ensureContractID(ref ContractData.ContractNumber);

                Command cmd = new Command();
                cmd.SetProcedure("WS_SCGetContractMeterGroups");
                cmd.AddInt("@vi_ContractID", (int)ContractData.ContractNumber.ID);

                Results results;
                System.Collections.ArrayList theList = new System.Collections.ArrayList();
                if (Connection.ExecuteCommandWithRs(cmd, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        ContractMeterGroupData contractMeterGroup = new ContractMeterGroupData();
                        WS_Utils.FilleaCode(ref contractMeterGroup.ContractMeterGroup, results, "ContractMeterGroupID", "ContractMeterGroup");
                        contractMeterGroup.Description = results.NZFieldValueString("Description");
                        // The tolerances are read as strings and converted with Convert.ToInt32.
                        // Text that is not a whole number raises a FormatException, which the
                        // catch below wraps with this method's name.
                        contractMeterGroup.BillingMeterToleranceBefore = System.Convert.ToInt32(results.NZFieldValueString("BillingMeterToleranceBefore"));
                        contractMeterGroup.BillingMeterToleranceAfter = System.Convert.ToInt32(results.NZFieldValueString("BillingMeterToleranceAfter"));
                        contractMeterGroup.CoveredCopies = results.NZFieldValueDouble("CoveredCopies");

                        theList.Add(contractMeterGroup);

                        results.MoveNext();
                    }
                }
                // MeterGroups is assigned even when execution fails, as an empty array. The loop
                // below then runs zero times.
                ContractData.MeterGroups = (ContractMeterGroupData[])theList.ToArray(typeof(ContractMeterGroupData));
                Connection.CloseResults(results);

                // Each group's own ID drives its three follow-up queries. The rate schedule lookup
                // also passes the contract ID.
                foreach (ContractMeterGroupData contractMeterGroup in ContractData.MeterGroups)
                {
                    // Contract Meter Group Rate Schedules
                    contractMeterGroup.RateSchedules = this._LoadRateSchedules(RateScheduleType.MeterGroup, (int)ContractData.ContractNumber.ID, (int)contractMeterGroup.ContractMeterGroup.ID);

                    // Contract Meters
                    results = null;
                    // A fresh Command is built for each group. results is cleared before being
                    // reused as the out variable.
                    Command cmdContractMeters = new Command();
                    cmdContractMeters.SetProcedure("WS_SCGetContractMeters");
                    cmdContractMeters.AddInt("@vi_MeterGroupID", (int)contractMeterGroup.ContractMeterGroup.ID);

                    System.Collections.ArrayList theContractMetersList = new System.Collections.ArrayList();
                    if (Connection.ExecuteCommandWithRs(cmdContractMeters, out results))
                    {
                        while (results.HasMoreRecords())
                        {
                            ContractMeterData contractMeter = new ContractMeterData();
                            contractMeter.MeterID = results.NZFieldValueInt("MeterID");
                            contractMeter.MeterDescription = results.NZFieldValueString("Description");
                            contractMeter.MeterType = results.NZFieldValueString("MeterType");

                            // A start reading is attached only when both its actual value and its
                            // reading date are non-null. Otherwise StartMeterReading keeps
                            // whatever default the ContractMeterData type gives it.
                            if (!results.FieldValueIsNull("StartActual") && !results.FieldValueIsNull("StartMeterReadingDate"))
                            {
                                ContractMeterReadingData startReading = new ContractMeterReadingData();
                                startReading.Actual = results.NZFieldValueDouble("StartActual");
                                startReading.Display = results.NZFieldValueDouble("StartDisplay");
                                startReading.IsEstimate = results.NZFieldValueBool("StartIsEstimate");
                                startReading.ReadingDate = results.NZFieldValueDateTime("StartMeterReadingDate");
                                contractMeter.StartMeterReading = startReading;
                            }

                            // The same both-non-null rule applies to the end reading.
                            if (!results.FieldValueIsNull("EndActual") && !results.FieldValueIsNull("EndMeterReadingDate"))
                            {
                                ContractMeterReadingData endReading = new ContractMeterReadingData();
                                endReading.Actual = results.NZFieldValueDouble("EndActual");
                                endReading.Display = results.NZFieldValueDouble("EndDisplay");
                                endReading.IsEstimate = results.NZFieldValueBool("EndIsEstimate");
                                endReading.ReadingDate = results.NZFieldValueDateTime("EndMeterReadingDate");
                                contractMeter.EndMeterReading = endReading;
                            }

                            theContractMetersList.Add(contractMeter);

                            results.MoveNext();
                        }
                    }
                    // Meters is always assigned, as an empty array when no rows come back.
                    contractMeterGroup.Meters = (ContractMeterData[])theContractMetersList.ToArray(typeof(ContractMeterData));
                    Connection.CloseResults(results);

                    // Contract Meter Group Overage Rates
                    results = null;
                    // Overage tiers are loaded per meter group by
                    // WS_SCGetContractMeterGroupOverages.
                    Command cmdContractMeterOverageRates = new Command();
                    cmdContractMeterOverageRates.SetProcedure("WS_SCGetContractMeterGroupOverages");
                    cmdContractMeterOverageRates.AddInt("@vi_ContractMeterGroupID", (int)contractMeterGroup.ContractMeterGroup.ID);

                    System.Collections.ArrayList theContractMetersOverageRatesList = new System.Collections.ArrayList();
                    if (Connection.ExecuteCommandWithRs(cmdContractMeterOverageRates, out results))
                    {
                        while (results.HasMoreRecords())
                        {
                            OverageRateData overage = new OverageRateData();
                            overage.Rate = results.NZFieldValueDouble("Rate");
                            // Each tier holds a rate and the upper end of its range. Tiers keep
                            // the order the procedure returns them in.
                            overage.Ending = results.NZFieldValueInt("RangeEnding");

                            theContractMetersOverageRatesList.Add(overage);

                            results.MoveNext();
                        }
                    }
                    // OverageRates is always assigned, even if empty.
                    contractMeterGroup.OverageRates = (OverageRateData[])theContractMetersOverageRatesList.ToArray(typeof(OverageRateData));
                    Connection.CloseResults(results);
                }
            }
            catch (Exception x)
            {
                throw new Exception("WS_Contracts._LoadContractMeterGroups, " + x.Message);
            }
        }
        /// <summary>
        /// Loads extended contract details from WS_SCGetContractMeterDetailsExt. For each detail it
        /// then fetches full equipment data and the detail's own rate schedules.
        /// </summary>
        private void _LoadContractExtDetails(ContractDataExt ContractData)
        {
            try
            {
                WS_Utils.ensureContractID(ref ContractData.ContractNumber);

                Command cmd = new Command();
                cmd.SetProcedure("WS_SCGetContractMeterDetailsExt");
                cmd.AddInt("@vi_ContractID", (int)ContractData.ContractNumber.ID);

                Results results;
                System.Collections.ArrayList theList = new System.Collections.ArrayList();
                if (Connection.ExecuteCommandWithRs(cmd, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        ContractDetailExt detail = new ContractDetailExt();
                        detail.DetailID = results.NZFieldValueInt("ContractDetailID");
                        WS_Utils.FilleaCode(ref detail.EquipmentNumber, results, "EquipmentID", "EquipmentNumber");
                        detail.BaseRate = results.NZFieldValueDouble("BaseRate");
                        detail.CreateDate = results.NZFieldValueDateTime("CreateDate");
                        // EndDate and TerminationCode are set only when their columns are
                        // non-null. Otherwise they keep the ContractDetailExt defaults.
                        if (!results.FieldValueIsNull("EndDate"))
                        {
                            detail.EndDate = results.NZFieldValueDateTime("EndDate");
                        }
                        if (!results.FieldValueIsNull("TerminationCode"))
                        {
                            detail.TerminationCode = results.NZFieldValueString("TerminationCode");
                        }

                        theList.Add(detail);
                        results.MoveNext();
                    }
                }
                // ExtDetails is assigned before the cursor closes, as an empty array if execution
                // failed.
                ContractData.ExtDetails = (ContractDetailExt[])theList.ToArray(typeof(ContractDetailExt));
                Connection.CloseResults(results);

                // Break down meters
                WS_Equipment Provider = new WS_Equipment();
                // One WS_Equipment instance is reused for all details of this contract.
                foreach (ContractDetailExt contractDetail in ContractData.ExtDetails)
                {
                    contractDetail.EquipmentInfo = Provider.getEquipment(contractDetail.EquipmentNumber);
                    // The detail's own DetailID is passed as the parent ID. Unlike the -1 calls,
                    // this adds @vi_ParentContractDetailID to the rate schedule query.
                    contractDetail.RateSchedules = this._LoadRateSchedules(RateScheduleType.ContractDetail, (int)ContractData.ContractNumber.ID, (int)contractDetail.DetailID);
                }
            }
            catch (Exception x)
            {
                throw new Exception("WS_Contracts._LoadContractExtDetails, " + x.Message);
            }
        }
		/// <summary>
		/// A lighter counterpart of _LoadContractExtDetails used by getContract. It fills only each
		/// detail's ID and equipment code.
		/// </summary>
		private void _LoadContractDetails(ContractData ContractData)
		{
			try
			{
				WS_Utils.ensureContractID(ref ContractData.ContractNumber);

				SQLString SQLView = new SQLString();
				// The INNER JOIN to SCEquipments drops any detail row whose EquipmentID has no
				// equipment record.
				SQLView.Append("SELECT scd.*, sce.EquipmentNumber " +
					"FROM SCContractDetails scd " +
					"INNER JOIN SCEquipments sce ON sce.EquipmentID = scd.EquipmentID " +
					"WHERE scd.ContractID = [@CONTRACTID] ");
				SQLView.addInt("@CONTRACTID", (int)ContractData.ContractNumber.ID);
				Results results;
                if (Connection.ExecuteSQLStringWithRs(SQLView, out results))
				{
					System.Collections.ArrayList	theList = new System.Collections.ArrayList();
					while (results.HasMoreRecords())
					{
						ContractDetail	Detail = new ContractDetail();
						Detail.DetailID = results.NZFieldValueInt("ContractDetailID");
						WS_Utils.FilleaCode(ref Detail.EquipmentNumber, results, "EquipmentID", "EquipmentNumber");
						theList.Add(Detail);
						results.MoveNext();
					}
					// Details is assigned only when execution succeeds. On failure the property is
					// left as it was.
					ContractData.Details = (ContractDetail[])theList.ToArray(typeof(ContractDetail));
				}
				Connection.CloseResults(results);
			}
			catch (Exception x)
			{
				throw new Exception("WS_Contracts._LoadContractDetails, " + x.Message);
			}
		}

        /// <summary>
        /// Loads name and value pairs of the contract's custom attributes through two INNER JOINs.
        /// Only properties with a matching attribute row are returned.
        /// </summary>
        private void _LoadContractCustomProperties(ContractData data)
        {
            try
            {
                SQLString SQLView = new SQLString();
                SQLView.Append("SELECT AttributeName [Name], TextVal[Value] " +
                                " FROM SCContracts sc " +
                                " INNER JOIN SCContractCustomProperties scc ON scc.ContractID = sc.ContractID " +
                                " INNER JOIN ShAttributes sha ON sha.ShAttributeID = scc.ShAttributeID " +
                                " WHERE sc.ContractID = [@ContractID] ");
                // Uses ContractNumber.ID as filled by getContract's main query, with no separate
                // ensureContractID call.
                SQLView.addInt("@ContractID", (int)data.ContractNumber.ID);

                Results results;
                if (Connection.ExecuteSQLStringWithRs(SQLView, out results))
                {
                    System.Collections.ArrayList theList = new System.Collections.ArrayList();
                    while (results.HasMoreRecords())
                    {
                        CustomProperty customProperty = new CustomProperty();
                        // These use the FieldValueString readers rather than the NZ variants used
                        // elsewhere in this class.
                        customProperty.Name = results.FieldValueString("Name");
                        customProperty.Value = results.FieldValueString("Value");
                        theList.Add(customProperty);
                        results.MoveNext();
                    }
                    // CustomProperties is assigned only when execution succeeds.
                    data.CustomProperties = (CustomProperty[])theList.ToArray(typeof(CustomProperty));
                }
                Connection.CloseResults(results);
            }
            catch (Exception x)
            {
                throw new Exception("WS_Contract._LoadContractCustomProperties, " + x.Message);
            }
        }

		/// <summary>
		/// Provider Lease list generator
		/// </summary>
		/// <param name="lastTimeStamp"></param>
		/// <returns></returns>
		/// <remarks>
		/// </remarks>
		public ContractLeaseListData getContractLeaseList(string lastTimeStamp)
		{
			// Same windowed pattern as getContractList, applied to SCContractLeases and returning
			// lease numbers.
			ContractLeaseListData WSreturn = new ContractLeaseListData();
			// As in the contract lists, one captured Now is both the window's upper bound and the
			// returned stamp.
			DateTime currentTime = DateTime.Now;
			DateTime lastTime = WS_Utils.TimeFromStamp(lastTimeStamp);

			SQLString SQLView = new SQLString();
			SQLView.Append("SELECT c.ContractLeaseID, c.LeaseNumber, c.Active " +
				" FROM SCContractLeases c " +
				" WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] ");
            SQLView.addDateTime("@StartTime", lastTime);
			SQLView.addDateTime("@EndTime", currentTime);
			Results ResultsSet;

			if (Connection.ExecuteSQLStringWithRs(SQLView, out ResultsSet))
			{
				while (ResultsSet.HasMoreRecords())
				{
					ContractLeaseListDetail WSLease = new ContractLeaseListDetail();
					// The lease code is filled from the ContractLeaseID and LeaseNumber columns.
					WS_Utils.FilleaCode(ref WSLease.ContractLeaseNumber, ResultsSet, "ContractLeaseID", "LeaseNumber");
					WSLease.Active = ResultsSet.FieldValueBool("Active");
					WSreturn.addDetail(WSLease);
					ResultsSet.MoveNext();
				}
			}
			Connection.CloseResults(ResultsSet);
			WSreturn.TimeStamp = WS_Utils.StampFromTime(currentTime);
			return WSreturn;
		}

		public ContractLeaseListData getContractLeaseListForCustomer(string lastTimeStamp, eaCodeType CustomerNumber)
		{
            // The customer code is passed by reference before its ID is bound to @CustomerID.
            WS_Utils.ensureCustomerID(ref CustomerNumber);

			ContractLeaseListData WSreturn = new ContractLeaseListData();
			DateTime currentTime = DateTime.Now;
			DateTime lastTime = WS_Utils.TimeFromStamp(lastTimeStamp);

			SQLString SQLView = new SQLString();
			SQLView.Append("SELECT c.ContractLeaseID, c.LeaseNumber, c.Active " +
				" FROM SCContractLeases c " +
                " WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " +
                " AND CustomerID = [@CustomerID] ");
			SQLView.addDateTime("@StartTime", lastTime);
			SQLView.addDateTime("@EndTime", currentTime);
			SQLView.addInt("@CustomerID", (int)CustomerNumber.ID);
			Results ResultsSet;

			if (Connection.ExecuteSQLStringWithRs(SQLView, out ResultsSet))
			{
				while (ResultsSet.HasMoreRecords())
				{
					ContractLeaseListDetail WSLease = new ContractLeaseListDetail();
					WS_Utils.FilleaCode(ref WSLease.ContractLeaseNumber, ResultsSet, "ContractLeaseID", "LeaseNumber");
					WSLease.Active = ResultsSet.FieldValueBool("Active");
					WSreturn.addDetail(WSLease);
					ResultsSet.MoveNext();
				}
			}
			Connection.CloseResults(ResultsSet);
			WSreturn.TimeStamp = WS_Utils.StampFromTime(currentTime);
			return WSreturn;
		}

		/// <summary>
		/// Provider Lease metadata
		/// </summary>
		/// <param name="LeaseNumber"></param>
		/// <returns></returns>
		/// <remarks>
		/// </remarks>
		public ContractLeaseData getContractLease(eaCodeType LeaseNumber)
		{
            // Runs before the try block, so a failure in this call is not wrapped with the
            // method's name.
            WS_Utils.ensureContractLeaseID(ref LeaseNumber);
            
			ContractLeaseData theLease = new ContractLeaseData();
			SQLString SQLTemp = new SQLString();
			// The three INNER JOINs mean a lease missing its lease company, lease code or customer
			// row returns no data at all. The equipment LEFT JOIN can yield one row per leased
			// item, and only the first row is read below.
			SQLTemp.Append("SELECT scl.ContractLeaseID, sce.EquipmentID, sce.EquipmentNumber, scl.CustomerID, ar.CustomerNumber, scl.LeaseCompanyID, "
				+ " Left(arl.customername,50) AS LeaseCompany, scl.LeaseNumber, scl.StartDate, scl.term AS Term, "
				+ " scl.terminationdate AS TerminationDate, scl.paymentamount AS LeasePayment, scl.financedamount AS LeaseFunded, "
				+ " scl.DepositAmount, scl.InterestRate, "
				+ " scl.LeaseCodeID, sclc.LeaseCode, scl.Notes, "
				+ " scl.timestamp, scl.Active "
				+ " FROM SCContractLeases scl "
				+ " LEFT JOIN SCEquipments sce on scl.ContractLeaseid = sce.leaseid "
				+ " LEFT JOIN SCContractLeaseDetails scld on scld.equipmentid = sce.equipmentid AND scld.ContractLeaseID = sce.LeaseId "
				+ " INNER JOIN ARCustomers arl on arl.customerid = scl.leasecompanyid "
				+ " INNER JOIN SCLeaseCodes sclc on sclc.Leasecodeid = scl.leasecodeid "
				+ " INNER JOIN ARCustomers ar on ar.customerid = scl.customerid "
				+ " WHERE scl.ContractLeaseID = [@LeaseID] ");
			// The query is built outside the try. Only execution and field reading are wrapped.
			SQLTemp.addInt("@LeaseID", (int)LeaseNumber.ID);

			try 
			{
				Results results;
				if (Connection.ExecuteSQLStringWithRs(SQLTemp, out results))
				{
					theLease.Active = results.NZFieldValueBool("Active");
					WS_Utils.FilleaCode(ref theLease.ContractLeaseNumber, results, "ContractLeaseID", "LeaseNumber");
					WS_Utils.FilleaCode(ref theLease.Customer, results, "CustomerID", "CustomerNumber");
					WS_Utils.FilleaCode(ref theLease.Equipment, results, "EquipmentID", "EquipmentNumber");
					WS_Utils.FilleaCode(ref theLease.LeaseCode, results, "LeaseCodeID", "LeaseCode");
					// LeaseCompany's number side comes from arl.customername, cut to 50 characters
					// by Left in the SQL.
					WS_Utils.FilleaCode(ref theLease.LeaseCompany, results, "LeaseCompanyID", "LeaseCompany");
					theLease.FinancedAmount = results.NZFieldValueDouble("LeaseFunded");
					// FinancedAmount and LeaseFunded are both read from the LeaseFunded alias,
					// which maps to scl.financedamount.
					theLease.LeaseFunded = results.NZFieldValueDouble("LeaseFunded");
					theLease.LeasePayment = results.NZFieldValueDouble("LeasePayment");
					theLease.Notes = results.NZFieldValueString("Notes");
					theLease.StartDate = results.NZFieldValueDateTime("StartDate");
					theLease.TerminationDate = results.NZFieldValueDateTime("TerminationDate");
					theLease.Term = results.NZFieldValueInt("Term");
					theLease.DepositAmount = results.NZFieldValueDouble("DepositAmount");
					// The interest rate is read as a double and then cast to decimal.
					theLease.InterestRate = (decimal)results.NZFieldValueDouble("InterestRate");
					// Lease details load only after ContractLeaseNumber is filled, since the
					// helper uses its ID.
					_LoadContractLeaseDetails(theLease);
				}
				Connection.CloseResults(results);
			}
			catch (Exception x)
			{
				throw new Exception("WS_Contracts._LoadContractLeaseRead, " + x.Message);
			}
			// If execution failed, an empty ContractLeaseData is returned rather than an error.
			return theLease;
		}

		/// <summary>
		/// Loads per-equipment lease lines for a lease, with financed and payment amounts and the
		/// equipment number the lessor uses.
		/// </summary>
		private void _LoadContractLeaseDetails(ContractLeaseData LeaseData)
		{
			try
			{
				WS_Utils.ensureContractLeaseID(ref LeaseData.ContractLeaseNumber);

				SQLString SQLView = new SQLString();
				// The INNER JOIN drops lease detail rows whose equipment is missing from
				// SCEquipments.
				SQLView.Append("SELECT scld.*, sce.EquipmentNumber FROM SCContractLeaseDetails scld INNER JOIN SCEquipments sce ON sce.EquipmentID = scld.EquipmentID WHERE scld.ContractLeaseID = [@CONTRACTLEASEID] ");
				
				SQLView.addInt("@CONTRACTLEASEID", (int)LeaseData.ContractLeaseNumber.ID);
				
				Results results;
				if (Connection.ExecuteSQLStringWithRs(SQLView, out results))
				{
					System.Collections.ArrayList	theList = new System.Collections.ArrayList();
					while (results.HasMoreRecords())
					{
						ContractLeaseDetail	Detail = new ContractLeaseDetail();
						Detail.DetailID = results.NZFieldValueInt("ContractLeaseDetailID");
						WS_Utils.FilleaCode(ref Detail.EquipmentNumber, results, "EquipmentID", "EquipmentNumber");
						Detail.FinancedAmount = results.NZFieldValueDouble("FinancedAmount");
						Detail.PaymentAmount = results.NZFieldValueDouble("PaymentAmount");
						Detail.LeaseEquipmentNumber = results.NZFieldValueString("LeaseEquipmentNumber");
						theList.Add(Detail);
						results.MoveNext();
					}
					// Details is assigned only when execution succeeds.
					LeaseData.Details = (ContractLeaseDetail[])theList.ToArray(typeof(ContractLeaseDetail));
				}
				Connection.CloseResults(results);
			}
			catch (Exception x)
			{
				throw new Exception("WS_Contracts._LoadContractLeaseDetails, " + x.Message);
			}
		}

        /// <summary>
        /// Shared by all contract loaders. It fetches rate schedules of one type for a contract,
        /// optionally narrowed to a parent detail or meter group ID, and always returns an array,
        /// empty when nothing matches.
        /// </summary>
        private ContractRateScheduleData[] _LoadRateSchedules(RateScheduleType scheduleType, int ContractID, int ParentContractDetailID)
        {
            Results results = null;
            Command cmd = new Command();
            cmd.SetProcedure("WS_SCGetContractScheduleRates");
            cmd.AddInt("@vi_ContractID", ContractID);
            // The enum's integer value is sent as @vi_ScheduleType, so its member values must line
            // up with what the stored procedure expects.
            cmd.AddInt("@vi_ScheduleType", (int)scheduleType);
            // -1 means no parent filter, and the parameter is then not sent at all. For example,
            // the ContractMaster call passes -1, while the ContractDetail call passes the detail's
            // ID.
            if (ParentContractDetailID != -1)
            {
                cmd.AddInt("@vi_ParentContractDetailID", ParentContractDetailID);
            }

            System.Collections.ArrayList theList = new System.Collections.ArrayList();
            if (Connection.ExecuteCommandWithRs(cmd, out results))
            {
                while (results.HasMoreRecords())
                {
                    ContractRateScheduleData rateSchedule = new ContractRateScheduleData();
                    rateSchedule.BeginDate = results.NZFieldValueDateTime("BeginDate");
                    // Only a stored Method of 1 maps to Percent. Every other value, including 0,
                    // maps to Absolute.
                    rateSchedule.Method = (results.NZFieldValueInt("Method") == 1 ? RateScheduleMethod.Percent : RateScheduleMethod.Absolute);
                    rateSchedule.RoundNoDigits = results.NZFieldValueInt("RoundNoDigits");
                    rateSchedule.DetailID = results.NZFieldValueInt("DetailID");
                    rateSchedule.RateIncreaseValue = results.NZFieldValueDouble("RateIncreaseValue");
                    rateSchedule.BillingCycleNumber = results.NZFieldValueInt("BillingCycleNumber");

                    theList.Add(rateSchedule);

                    results.MoveNext();
                }
            }
            // CloseResults is called even when execution failed and results is still null.
            Connection.CloseResults(results);

            // The ArrayList is converted to a typed array. An empty result gives a zero-length
            // array, not null.
            return (ContractRateScheduleData[])theList.ToArray(typeof(ContractRateScheduleData));
        }
		#endregion
    }
}
