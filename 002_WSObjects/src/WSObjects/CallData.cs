/*
 * Holds the service calls of one work order as plain data. CallDataList keeps a list of CallData
 * records, and each CallData carries call, customer, equipment and contract fields plus six child
 * lists: materials used, materials needed, problem codes, repair codes, labor entries and meter
 * readings. Every list follows one pattern. A private ArrayList stays null until the first Add or
 * a non-null assignment, the Add method creates it on demand, and the Clear method drops it back
 * to null. The array property's getter copies the list out, and its setter replaces the list
 * wholesale.
 */
using System.Collections;
using WSObjects.WSTypes;

namespace WSObjects
{
    public class CallDataList
    {
        /// <summary>
        /// WorkOrder is stored beside the calls, but nothing here ties it to each CallData's
        /// WorkOrderNumber; the two are set independently.
        /// </summary>
        public eaCodeType   WorkOrder;
        /// <summary>
        /// Null means no calls. The Calls getter reports that state as null rather than as an empty
        /// array, so readers must check for null.
        /// </summary>
        ArrayList _calls;
        
        /// <summary>
        /// Empties and then discards the list, so afterwards Calls returns null and the next
        /// AddCall starts a new list at index 0.
        /// </summary>
        public void  ClearCalls()
        {
            if (_calls != null) _calls.Clear();
            _calls = null;
        }
        /// <summary>
        /// Returns the zero-based position the call took, from ArrayList.Add: on a new or cleared
        /// list the first call returns 0 and the second returns 1. A null argument is stored as an
        /// element.
        /// </summary>
        public int  AddCall(CallData call)
        {
            if (_calls == null) _calls = new ArrayList();
            return _calls.Add(call);
        }
        public CallData[]   Calls
        {
            get
            {
                // A list that exists but is empty, for example after assigning a zero-length
                // array, yields a zero-length array here, while a null list yields null, so the
                // two states stay distinguishable.
                if (_calls != null)
                {
                    // ToArray builds a new array on every read, so writing into the returned array
                    // does not change the stored calls; changes must go through AddCall or the
                    // setter. Only CallData values can enter the list through AddCall and the
                    // setter, so the typed copy does not fail on a wrong element type.
                    return (CallData[])_calls.ToArray(typeof(CallData));
                }
                return null;
            }
            set
            {
                // Clearing first means that assigning null leaves the list null, the same state
                // ClearCalls produces.
                ClearCalls();
                if (value != null)
                {
                    _calls = new ArrayList();
                    // Elements are copied one by one into a new list, so later writes to the
                    // caller's array slots do not reach this object. Null entries in the array are
                    // kept.
                    foreach (CallData c in value)
                    {
                        _calls.Add(c);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Record for one service call. Every field uses a wrapper type from WSObjects.WSTypes except
    /// User, NoteCount and NoteID, which are plain .NET types.
    /// </summary>
    public class CallData
    {
        public DateTime_ex  CallDate;
        public DateTime_ex  ReqDate;
        public DateTime_ex  EstStartDate;
        public String_ex    EstDuration;
        public eaCodeType   CallNumber;
        public eaCodeType   WorkOrderNumber;
        public String_ex    WorkOrderRemarks;
        public eaCodeType   StatusCode;
        public eaCodeType   HoldCode;
        public eaCodeType   BillCode;
        public eaCodeType   CallType;
        public String_ex    Caller;
        public String_ex    Description;
        public eaCodeType   TermCode;
        public eaCodeType   TerritoryCode;
        public eaCodeType   TechnicianNumber;
        public String_ex    Notes;
        public eaCodeType   PriorityCode;
        public String_ex    PONumber;
        public Bool_ex      PORequired;
        public DateTime_ex  CloseDate;
        public String_ex    IncompleteDescription;
        public eaCodeType   IncompleteCode;
        public DateTime_ex  IncompleteRequiredDate;
        public eaCodeType   IncompleteDeliveryMethod;
        public Int_ex       Rank;
        public DateTime_ex  WarrantyDate;
        public Bool_ex      PreventativeMaintenance;
        public eaCodeType   CancelCode;
        public String_ex    CancelDescription;
        public Double_ex    MiscCharge;
        public String_ex    MiscDescription;
        public Int_ex       StandardOffsetFromGMT;

        public eaCodeType   JobID;
        public eaCodeType   CustomerNumber;
        public eaCodeType   BillToNumber;
        public String_ex    CustomerName;
        public String_ex    Address;
        public String_ex    City;
        public String_ex    State;
        public String_ex    Zip;
        public String_ex    Phone1;
        public String_ex    Phone2;
        public String_ex    Fax;
        public String_ex    Country;
        public eaCodeType   CallerContact;
        public Bool_ex      UseUnknownEquipment;
        public eaCodeType   EquipmentNumber;
        public eaCodeType   Model;
        public String_ex    SerialNumber;
        public Double_ex    AvgMonthlyVolume3Mo;
        public String_ex    EquipmentContact;
        public String_ex    EquipmentLocation;
        public eaCodeType   ContractNumber;
        public Bool_ex      UseContractInfo;
        public Int_ex       Dispatched;
        public Bool_ex      Callback;

        /// <summary>
        /// User starts as null, and NoteCount and NoteID start at 0.
        /// </summary>
        public string       User = null;
        public int          NoteCount;
        public int          NoteID;


        /// <summary>
        /// Null until the first AddMaterialUsed call or a non-null assignment to MaterialsUsed, in
        /// which state MaterialsUsed returns null.
        /// </summary>
        ArrayList    _MaterialsUsed;
        public void  ClearMaterialsUsed()
        {
            if (_MaterialsUsed != null) _MaterialsUsed.Clear();
            _MaterialsUsed = null;
        }
        public int  AddMaterialUsed(CallMaterial mat)
        {
            if (_MaterialsUsed == null) _MaterialsUsed = new ArrayList();
            // Returns the zero-based index of the added entry; after ClearMaterialsUsed the
            // numbering restarts at 0.
            return _MaterialsUsed.Add(mat);
        }
        public CallMaterial[]   MaterialsUsed
        {
            get
            {
                if (_MaterialsUsed != null)
                {
                    // A new copy on each read, so edits to the returned array are lost unless
                    // assigned back through the setter.
                    return (CallMaterial[])_MaterialsUsed.ToArray(typeof(CallMaterial));
                }
                return null;
            }
            set
            {
                ClearMaterialsUsed();
                if (value != null)
                {
                    _MaterialsUsed = new ArrayList();
                    foreach (CallMaterial c in value)
                    {
                        _MaterialsUsed.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Kept apart from _MaterialsUsed although both hold CallMaterial entries, so clearing or
        /// assigning one list leaves the other untouched.
        /// </summary>
        ArrayList    _MaterialsNeeded;
        public void  ClearMaterialsNeeded()
        {
            if (_MaterialsNeeded != null) _MaterialsNeeded.Clear();
            _MaterialsNeeded = null;
        }
        public int  AddMaterialNeeded(CallMaterial mat)
        {
            if (_MaterialsNeeded == null) _MaterialsNeeded = new ArrayList();
            return _MaterialsNeeded.Add(mat);
        }
        public CallMaterial[]   MaterialsNeeded
        {
            get
            {
                if (_MaterialsNeeded != null)
                {
                    return (CallMaterial[])_MaterialsNeeded.ToArray(typeof(CallMaterial));
                }
                return null;
            }
            set
            {
                ClearMaterialsNeeded();
                if (value != null)
                {
                    _MaterialsNeeded = new ArrayList();
                    foreach (CallMaterial c in value)
                    {
                        _MaterialsNeeded.Add(c);
                    }
                }
            }
        }
        /// <summary>
        /// Entry type shared by MaterialsUsed and MaterialsNeeded. It is nested, so outside code
        /// names it CallData.CallMaterial.
        /// </summary>
        public class CallMaterial
        {
            public eaCodeType   Item;
            public Double_ex    Quantity;
            public eaCodeType   UsageStatus;
            public String_ex    SerialNumber;
        }

        /// <summary>
        /// Problem codes are stored as bare eaCodeType values, not wrapped in an entry class.
        /// </summary>
        ArrayList    _ProblemCodes;
        public void  ClearProblems()
        {
            if (_ProblemCodes != null) _ProblemCodes.Clear();
            _ProblemCodes = null;
        }
        public int  AddProblem(eaCodeType prb)
        {
            if (_ProblemCodes == null) _ProblemCodes = new ArrayList();
            return _ProblemCodes.Add(prb);
        }
        public eaCodeType[]    ProblemCodes
        {
            get
            {
                if (_ProblemCodes != null)
                {
                    return (eaCodeType[])_ProblemCodes.ToArray(typeof(eaCodeType));
                }
                return null;
            }
            set
            {
                // Assigning replaces every stored problem code; use AddProblem to append instead.
                ClearProblems();
                if (value != null)
                {
                    _ProblemCodes = new ArrayList();
                    foreach (eaCodeType c in value)
                    {
                        _ProblemCodes.Add(c);
                    }
                }
            }
        }


        /// <summary>
        /// Repair codes form their own list, independent of the problem codes; clearing one does
        /// not clear the other.
        /// </summary>
        ArrayList  _RepairCodes;
        public void  ClearRepairs()
        {
            if (_RepairCodes != null) _RepairCodes.Clear();
            _RepairCodes = null;
        }
        public int  AddRepair(eaCodeType rep)
        {
            if (_RepairCodes == null) _RepairCodes = new ArrayList();
            return _RepairCodes.Add(rep);
        }
        public eaCodeType[]    RepairCodes
        {
            get
            {
                if (_RepairCodes != null)
                {
                    return (eaCodeType[])_RepairCodes.ToArray(typeof(eaCodeType));
                }
                return null;
            }
            set
            {
                ClearRepairs();
                if (value != null)
                {
                    _RepairCodes = new ArrayList();
                    foreach (eaCodeType c in value)
                    {
                        _RepairCodes.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Labor entries, with the same null-until-first-add rule as the other lists.
        /// </summary>
        ArrayList  _Labors;
        public void  ClearLabors()
        {
            if (_Labors != null) _Labors.Clear();
            _Labors = null;
        }
        public int  AddLabor(CallLabor lbr)
        {
            if (_Labors == null) _Labors = new ArrayList();
            return _Labors.Add(lbr);
        }
        public CallLabor[]   Labors
        {
            get {
                if (_Labors != null)
                {
                    // Returns a new array each time, so changing one labor entry's slot in it does
                    // not replace that entry in the stored list.
                    return (CallLabor[])_Labors.ToArray(typeof(CallLabor));
                }
                return null;
            }
            set
            {
                ClearLabors();
                if (value != null)
                {
                    _Labors = new ArrayList();
                    foreach (CallLabor c in value)
                    {
                        _Labors.Add(c);
                    }
                }
            }
        }
        /// <summary>
        /// Used here only as the element type of CallLabor.Interruptions.
        /// </summary>
        public class LaborInterruption
        {
            public eaCodeType	InterruptionCode;
            public Double_ex	Hours;
        }

        public class CallLabor
        {
            public DateTime_ex  DispatchDate;
            public DateTime_ex  ArrivalDate;
            public DateTime_ex  DepartureDate;
            public Int_ex       OdometerStart;
            public Int_ex       OdometerEnd;
            public eaCodeType   TechnicianNumber;
            public Bool_ex      Assist;
            public Double_ex    TravelHours;
            public eaCodeType   ActivityCode;
            public Double_ex    LaborHours;
            public Double_ex    BillableMileage;
            public Int_ex       TaxAs;
            public Double_ex    LaborRate;
            public Double_ex    OvertimeRate;
            public String_ex    Remarks;
            public String_ex    Notes;
            public Double_ex    LaborOverride;
            public Double_ex    MilesTravelled;

            /// <summary>
            /// The call's own lists start null, but Interruptions starts as a zero-length array. A
            /// new CallLabor can therefore be looped over without a null check, though the field
            /// can still be set to null.
            /// </summary>
            public LaborInterruption[] Interruptions = new LaborInterruption[0];
        }

        /// <summary>
        /// Meter readings, with the same null-until-first-add rule; ClearMeters returns the list to
        /// null.
        /// </summary>
        ArrayList  _Meters;
        public void  ClearMeters()
        {
            if (_Meters != null) _Meters.Clear();
            _Meters = null;
        }
        public int  AddMeter(CallMeter met)
        {
            if (_Meters == null) _Meters = new ArrayList();
            return _Meters.Add(met);
        }
        public CallMeter[]   Meters
        {
            get
            {
                if (_Meters != null)
                {
                    return (CallMeter[])_Meters.ToArray(typeof(CallMeter));
                }
                return null;
            }
            set
            {
                ClearMeters();
                if (value != null)
                {
                    _Meters = new ArrayList();
                    foreach (CallMeter m in value)
                    {
                        _Meters.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// One meter reading attached to the call.
        /// </summary>
        public class CallMeter
        {
            public Int_ex       MeterID;
            public String_ex    MeterDescription;
            public eaCodeType   MeterType;
            public Double_ex    MeterReading;
            public Double_ex    MeterCredits;
            public DateTime_ex  MeterReadingDate;
        }
    }
}
