/*
 * Serializable data holders for service call lists, technician availability and a detailed call
 * record. Each class keeps its repeating children in a private ArrayList and exposes them through
 * an array property. The property's getter builds a new typed array, and its setter replaces the
 * list contents. Add methods append one item and return its index, and clear methods empty the
 * list. CallListData differs by leaving its list null until the first add or a non-null
 * assignment, so its Details can read back as null rather than as an empty array. Entries are
 * neither checked nor deduplicated, and they stay in the order they were added.
 */
using System;
using System.Collections;

namespace WSObjects
{
 [Serializable()]
 public class TechnicianAvailabilitySummary
 {
  /// <summary>
  /// Created with the object, so Details never returns null: a summary with no entries gives a
  /// zero-length array.
  /// </summary>
  private ArrayList _details = new ArrayList();
  public string TimeStamp;
  public WSTypes.eaCodeType BackupTechnician;

  public void clearDetails()
  {
   _details.Clear();
  }

  /// <summary>
  /// Returns the zero-based index from ArrayList.Add, e.g. 0 for the first detail after
  /// clearDetails and 1 for the next.
  /// </summary>
  public int addDetail(TechnicianAvailabilityDetail dt)
  {
   return _details.Add(dt);
  }

  public TechnicianAvailabilityDetail[] Details
  {
   get
   {
    // ToArray(Type) builds a fresh typed array on each read, so resizing or replacing slots in it
    // leaves the list alone, though the detail objects themselves are shared.
    return (TechnicianAvailabilityDetail[])_details.ToArray(typeof (TechnicianAvailabilityDetail));
   }
   set
   {
    // Assignment replaces rather than appends. A null array reaches the foreach only after the old
    // entries are already cleared.
    _details.Clear();
    foreach ( TechnicianAvailabilityDetail td in value )
    {
     _details.Add(td);
    }
   }
  }
 }

 [Serializable()]
 public class TechnicianAvailabilityDetail
 {
  public WSTypes.DateTime_ex UnavailableFrom;
  public WSTypes.DateTime_ex UnavailableTo;
  public WSTypes.eaCodeType  BackupTechnician;
  public WSTypes.String_ex   Description;
 }

 [Serializable()]
 public class CallListData
 {
  public string TimeStamp;

  /// <summary>
  /// Null stands for "no details" and is kept apart from an empty list, which is why every member
  /// below checks for it.
  /// </summary>
  private ArrayList _details;

  public void clearDetails()
  {
   if (_details != null) {
    _details.Clear();
   }
   // Dropping the list after clearing it makes Details read null again until the next addDetail or
   // non-null assignment.
   _details = null;
  }

  public int addDetail(CallListDetail dt)
  {
   // The list is created lazily, so the first addDetail on a fresh or cleared object returns index
   // 0.
   if (_details == null) {
    _details = new ArrayList();
   }
   return _details.Add(dt);
  }

  public CallListDetail[] Details
  {
   get
   {
    // Returns null when no list exists; an empty array comes back only when a zero-length array
    // was assigned.
    if (_details != null) { return (CallListDetail[])_details.ToArray(typeof (CallListDetail)); }
    return null;
   }
   set
   {
    // Clearing first means assigning null leaves the list null. Any non-null value, even new
    // CallListDetail[0], creates a list, so Details then returns an empty array instead of null.
    clearDetails();
    if (value != null) {
     _details = new ArrayList();
     foreach ( CallListDetail dt in value ) {
      _details.Add(dt);
     }
    }
   }
  }
 }
 [Serializable()]
 public class CallListDetail
 {
  public WSTypes.eaCodeType CallNumber;
  public WSTypes.eaCodeType ParentCallNumber;
  public WSTypes.eaCodeType MasterParentCallNumber;
  public WSTypes.eaCodeType EquipmentNumber;
  public WSTypes.eaCodeType ModelNumber;
  public WSTypes.String_ex SerialNumber;
  public WSTypes.eaCodeType StatusCode;
  public WSTypes.eaCodeType HoldCode;
  public WSTypes.eaCodeType TechnicianNumber;
  public WSTypes.DateTime_ex CallDate;
  public WSTypes.DateTime_ex CreateDate;
  public WSTypes.DateTime_ex LastUpdate;
 }

 /// <summary>
 /// Flat call record of plain fields plus six child lists, each handled by the same Clear, Add and
 /// array-property trio.
 /// </summary>
 [Serializable()]
 public class CallDataOld
 {
  #region Subclasses

  [Serializable()]
  public class CallInfo
  {
   public int CallID;
   public int ParentCallID;
   public int MasterParentCallID;
   public string CallNumber;
   public DateTime Date;
   public string TechnicianNumber;
   public string StatusCode;
   public string HoldCode;
  }

  [Serializable()]
  public class Part
  {
   public string PartNumber;
   public double Quantity;
   public int UsageStatusID;
  }

  [Serializable()]
  public class Meter
  {
   public string MeterType;
   public string MeterDescription;
   public double MeterReading;
   public double MeterCredits;
   public DateTime MeterReadingDate;
  }

  [Serializable()]
  public class Interruption
  {
   public string InterruptionCode;
   public double Hours;
  }

  [Serializable()]
  public class Labor
  {
   public DateTime DispatchDate;
   public DateTime ArrivalDate;
   public DateTime DepartureDate;
   public int OdometerStart;
   public int OdometerEnd;
   public string TechnicianNumber;
   public bool Assist;
   public double TravelHours;
   public double LaborOverride;
   public double MilesTravelled;
   /// <summary>
   /// Starts as an empty array, so a new Labor has no null Interruptions.
   /// </summary>
   public Interruption[] Interruptions = new Interruption[0];
  }

  #endregion

  /// <summary>
  /// All six lists are created up front, so none of the array getters below return null.
  /// </summary>
  private ArrayList _MaterialsUsed = new ArrayList();
  private ArrayList _MaterialsNeeded = new ArrayList();
  private ArrayList _ProblemCodes = new ArrayList();
  private ArrayList _RepairCodes = new ArrayList();
  private ArrayList _Labors = new ArrayList();
  private ArrayList _Meters = new ArrayList();

  public DateTime Date;
  public int CallID;
  public string CallNumber;
  public string StatusCode;
  public string HoldCode;
  public int WorkOrderID;
  public string WorkOrderNumber;
  public int EquipmentID;
  public string EquipmentNumber;
  public string Model;
  public string SerialNumber;
  public string BillCode;
  public double AvgMonthlyVolume3Mo;
  public int CustomerID;
  public string CustomerNumber;
  public string CustomerName;
  public string Address;
  public string City;
  public string State;
  public string Zip;
  public string Phone1;
  public string Phone2;
  public string Fax;
  public string EquipmentContact;
  public string CallType;
  public string Caller;
  public string Description;
  public string TermCode;
  public string TerritoryCode;
  public string TechnicianNumber;
  public string Notes;
  public string PriorityCode;
  public string EquipmentLocation;
  public string PONumber;
  public bool PORequired;
  public DateTime CloseDate;
  public string IncompleteDescription;
  public string IncompleteCode;
  public int IncompleteDeliveryMethodID;
  public DateTime IncompleteRequiredDate;
  public int Rank;
  public DateTime WarrantyDate;
  public bool PreventativeMaintenance;
  public string CancelCode;
  public string CancelDescription;
  public double MiscCharge;
  public string MiscDescription;
  public int StandardOffsetFromGMT;

  public void ClearMaterialsUsed()
  {
   _MaterialsUsed.Clear();
  }

  public int AddMaterialUsed(Part pt)
  {
   return _MaterialsUsed.Add(pt);
  }

  public Part[] MaterialsUsed
  {
   get
   {
    // Each read copies the list into a new Part array; changes to the returned array itself do not
    // flow back unless it is assigned again.
    return (Part[])_MaterialsUsed.ToArray(typeof (Part));
   }
   set
   {
    _MaterialsUsed.Clear();
    foreach (Part p in value)
    {
     _MaterialsUsed.Add(p);
    }
   }
  }

  public void ClearMaterialsNeeded()
  {
   _MaterialsNeeded.Clear();
  }

  public int AddMaterialNeeded(Part pt)
  {
   return _MaterialsNeeded.Add(pt);
  }

  public Part[] MaterialsNeeded
  {
   get
   {
    return (Part[])_MaterialsNeeded.ToArray(typeof (Part));
   }
   set
   {
    _MaterialsNeeded.Clear();
    foreach (Part p in value)
    {
     _MaterialsNeeded.Add(p);
    }
   }
  }

  public void ClearProblems()
  {
   _ProblemCodes.Clear();
  }

  /// <summary>
  /// Codes are stored as given; duplicates are kept, in insertion order.
  /// </summary>
  public int AddProblemCode(string pc)
  {
   return _ProblemCodes.Add(pc);
  }

  public string[] ProblemCodes
  {
   get
   {
    return (string[])_ProblemCodes.ToArray(typeof (string));
   }
   set
   {
    _ProblemCodes.Clear();
    foreach (string p in value)
    {
     _ProblemCodes.Add(p);
    }
   }
  }

  public void ClearRepairs()
  {
   _RepairCodes.Clear();
  }

  public int AddRepairCode(string pc)
  {
   return _RepairCodes.Add(pc);
  }

  public string[] RepairCodes
  {
   get
   {
    return (string[])_RepairCodes.ToArray(typeof (string));
   }
   set
   {
    _RepairCodes.Clear();
    foreach (string p in value)
    {
     _RepairCodes.Add(p);
    }
   }
  }

  public void ClearLabors()
  {
   _Labors.Clear();
  }

  public int AddLabor(Labor pt)
  {
   return _Labors.Add(pt);
  }

  public Labor[] Labors
  {
   get
   {
    return (Labor[])_Labors.ToArray(typeof (Labor));
   }
   set
   {
    _Labors.Clear();
    foreach (Labor l in value)
    {
     _Labors.Add(l);
    }
   }
  }

  public void ClearMeters()
  {
   _Meters.Clear();
  }

  public int AddMeter(Meter met)
  {
   return _Meters.Add(met);
  }

  public Meter[] Meters
  {
   get
   {
    return (Meter[])_Meters.ToArray(typeof (Meter));
   }
   set
   {
    // As with the other setters, the old meters are cleared before the new ones are copied in.
    _Meters.Clear();
    foreach (Meter m in value)
    {
     _Meters.Add(m);
    }
   }
  }
 }

}
