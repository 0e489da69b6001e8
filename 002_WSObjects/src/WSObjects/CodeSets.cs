/*
 * Holds plain data carriers for several code tables: tax codes with their authorities, units,
 * meter sources, meter types, export modules, technicians, bill codes, priorities, territories and
 * equipment tracking configurations. Most tables come as a pair: a list container that gathers
 * short detail rows, and a Data class that carries one full record. Each list container keeps a
 * TimeStamp string and a private ArrayList that is created lazily and exposed as a typed array
 * through its Details property. The classes share no state and call nothing outside themselves, so
 * no call order is needed beyond what each container's own members enforce.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Collections;
using System.Web;
using DBAccess;
using UTILITIES;
using ENTLIB;
using COMLIB;
using WSObjects.WSErrors;
using WSObjects.WSTypes;
using LMDataAccessLayer;
using OrderPlacement.Core;

namespace WSObjects
{
    /// <summary>
    /// Container for TaxCodeListDetail rows. It has three states: no list (_details null), an empty
    /// list, or a filled list. The getter can tell the first two apart: after Details = new
    /// TaxCodeListDetail[0] it returns an empty array, but after clearDetails() it returns null.
    /// </summary>
    public class TaxCodeListData //"TaxCode" table data
    {
        /// <summary>
        /// Carried along unchanged; nothing in this class reads or sets it.
        /// </summary>
        public string TimeStamp = null;
        /// <summary>
        /// Stays null until the first addDetail call or a non-null Details assignment. Rows enter
        /// only through members typed to TaxCodeListDetail, so every element can be cast back when
        /// Details builds its array.
        /// </summary>
        private ArrayList _details = null;  

        /// <summary>
        /// Drops the list entirely rather than leaving it empty. Afterwards Details returns null,
        /// and the next addDetail starts a new list.
        /// </summary>
        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        /// <summary>
        /// Returns the new row's index from ArrayList.Add: 0 for the first row after creation or
        /// clearing, then 1, 2 and so on. Null and duplicate rows are stored without any check.
        /// </summary>
        public int addDetail(TaxCodeListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        /// <summary>
        /// Each get builds a new array from the list. Reordering or replacing slots in that array
        /// does not change the container. The row objects inside are the same references, so
        /// editing a row's fields does reach the stored rows.
        /// </summary>
        public TaxCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    // ToArray(Type) creates an array of the detail type, so the cast succeeds only
                    // because every stored element has that type.
                    return ((TaxCodeListDetail[])_details.ToArray(typeof(TaxCodeListDetail)));
                }
                return (null);
            }
            set
            {
                // Clearing first means that assigning null leaves the container with no list, and
                // the getter then returns null.
                clearDetails();
                if (value != null)
                {
                    // Copies the elements into a fresh list rather than keeping the caller's
                    // array. For example, after assigning a three-row array, setting arr[0] to
                    // another row leaves the stored first row unchanged.
                    _details = new ArrayList();
                    TaxCodeListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }


    }
    /// <summary>
    /// One short row for the tax code list: the code, its description and its active flag.
    /// </summary>
    public class TaxCodeListDetail
    {
        public eaCodeType TaxCode;
        public String_ex Description = null;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full tax code record. Unlike the list row, it adds a rate and three optional location
    /// strings that default to null.
    /// </summary>
    public class TaxCodeData //"Details", "Tax Authorities"
    {
        public eaCodeType TaxCode;
        public String_ex Description = null;
        public Decimal_ex TaxRate;
        public Bool_ex Active;
        public String_ex optState = null;
        public String_ex optCounty = null;
        public String_ex optCity = null;
        /// <summary>
        /// Defaults to null, and nothing here fills it. Any code that reads it must handle both a
        /// null array and an empty one.
        /// </summary>
        public TaxAuthorityData[] Authorities = null;
    }

    /// <summary>
    /// One authority entry inside TaxCodeData.Authorities, with its own rate, type string, active
    /// flag and optional state.
    /// </summary>
    public class TaxAuthorityData //"Details", "Tax Authorities"
    {
        public eaCodeType TaxAuthority;
        public String_ex Description = null;
        public Decimal_ex Rate;
        public String_ex Type = null;
        public Bool_ex Active;
        public String_ex optState = null;
    }


    /// <summary>
    /// Has the same lazy list, null-versus-empty getter, index-returning addDetail and copy-on-set
    /// behaviour as TaxCodeListData, here for UnitListDetail rows.
    /// </summary>
    public class UnitListData //"Unit" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(UnitListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        public UnitListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    // Returns a new copy on each call, as in TaxCodeListData, so code that loops
                    // over Details in a hot path pays for a copy every time.
                    return ((UnitListDetail[])_details.ToArray(typeof(UnitListDetail)));
                }
                return (null);
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    UnitListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }


    }
    /// <summary>
    /// Short unit row with the code, description and active flag.
    /// </summary>
    public class UnitListDetail
    {
        public eaCodeType Unit;
        public String_ex Description = null;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full unit record. Compared with the list row, it adds only a Type string.
    /// </summary>
    public class UnitData
    {
        public eaCodeType Unit;
        public String_ex Description = null;
        public String_ex Type = null;
        public Bool_ex Active;
    }


    /// <summary>
    /// Works like TaxCodeListData for MeterSourceListDetail rows: null until the first add or
    /// assignment, and a fresh array on each get.
    /// </summary>
    public class MeterSourceListData //"MeterSource" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(MeterSourceListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        public MeterSourceListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return ((MeterSourceListDetail[])_details.ToArray(typeof(MeterSourceListDetail)));
                }
                return (null);
            }
            set
            {
                // Assigning null here leaves no list, and an empty array leaves an empty list,
                // just as in the other containers.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    MeterSourceListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short meter source row: code, description and active flag.
    /// </summary>
    public class MeterSourceListDetail
    {
        public eaCodeType MeterSource;
        public String_ex Description = null;
        public Bool_ex Active;
    }
    /// <summary>
    /// Full meter source record, with two extra flags beyond the list row's active flag.
    /// </summary>
    public class MeterSourceData
    {
        public eaCodeType MeterSource;
        public String_ex Description = null;
        public Bool_ex IsSystemSource;
        public Bool_ex IsSelectable;
        public Bool_ex Active;
    }


    /// <summary>
    /// The same container pattern as TaxCodeListData, for MeterTypeListDetail rows.
    /// </summary>
    public class MeterTypeListData //"MeterType" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(MeterTypeListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            // Returns the ArrayList index of the added row, which equals the row's position in the
            // next Details array.
            return (_details.Add(dt));
        }

        public MeterTypeListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return ((MeterTypeListDetail[])_details.ToArray(typeof(MeterTypeListDetail)));
                }
                return (null);
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    MeterTypeListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short meter type row: code, description and active flag.
    /// </summary>
    public class MeterTypeListDetail
    {
        public eaCodeType MeterType;
        public String_ex Description = null;
        public Bool_ex Active;
    }
    /// <summary>
    /// Full meter type record. It holds a second eaCodeType value for the category and an integer
    /// Precision, alongside the flags.
    /// </summary>
    public class MeterTypeData
    {
        public eaCodeType MeterType;
        public eaCodeType MeterTypeCategory;
        public String_ex Description = null;
        public Bool_ex IsSystemType;
        public Int_ex Precision;
        public Bool_ex Active;
    }


    /// <summary>
    /// A single-record carrier with no list container. Every field is held here and nothing reads
    /// or checks it, including the Int_ex TypeID and ExportModes and the two Bool_ex flags.
    /// </summary>
    public class ExportModuleData //"ExportModule" table data
    {
        public eaCodeType ExportModule;
        public String_ex Name = null;
        public String_ex Description = null;
        public String_ex ConfigureCall = null;
        public String_ex ExportCall = null;
        public String_ex FileName = null;
        public String_ex ConfigString = null;
        public Int_ex TypeID;
        public Int_ex ExportModes;
        public Bool_ex Configurable;
        public Bool_ex BatchCapable;
    }


    /// <summary>
    /// The same container pattern as TaxCodeListData, for TechnicianListDetail rows. Its rows carry
    /// first and last names instead of a single description.
    /// </summary>
    public class TechnicianListData //"Technician" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(TechnicianListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        public TechnicianListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return ((TechnicianListDetail[])_details.ToArray(typeof(TechnicianListDetail)));
                }
                return (null);
            }
            set
            {
                // Clearing before copying means a repeated assignment replaces the old rows and
                // never appends to them.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    TechnicianListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short technician row: code, first name, last name and active flag.
    /// </summary>
    public class TechnicianListDetail
    {
        public eaCodeType Technician;
        public String_ex FirstName = null;
        public String_ex LastName = null;
        public Bool_ex Active;
    }
    /// <summary>
    /// Full technician record. Warehouse, Bin, Territory and DeliveryMethod use the same eaCodeType
    /// kind of value that keys the other records, such as TerritoryData.Territory.
    /// </summary>
    public class TechnicianData
    {
        public eaCodeType Technician;
        public String_ex FirstName = null;
        public String_ex LastName = null;
        public eaCodeType Warehouse;
        public eaCodeType Bin;
        public eaCodeType Territory;
        public eaCodeType DeliveryMethod;
        public Bool_ex Active;

    }


    /// <summary>
    /// The same container pattern as TaxCodeListData, for BillCodeListDetail rows.
    /// </summary>
    public class BillCodeListData //"BillCode" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(BillCodeListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            // Creates the list on demand, so a container that has only been built or cleared can
            // take rows at once.
            return (_details.Add(dt));
        }

        public BillCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return ((BillCodeListDetail[])_details.ToArray(typeof(BillCodeListDetail)));
                }
                return (null);
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    BillCodeListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short bill code row: code, description and active flag.
    /// </summary>
    public class BillCodeListDetail
    {
        public eaCodeType BillCode;
        public String_ex Description = null;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full bill code record. Its six numeric fields are Double_ex, while the tax classes use
    /// Decimal_ex.
    /// </summary>
    public class BillCodeData //"Details"
    {
        public eaCodeType BillCode;
        public String_ex Description = null;
        public Double_ex LaborRate;
        public Double_ex OvertimeRate;
        public Double_ex MinHours;
        public Double_ex TravelBase;
        public Double_ex TravelRate;
        public Double_ex MileageRate;
        public Bool_ex Active;
    }


    /// <summary>
    /// The same container pattern as TaxCodeListData, for PriorityListDetail rows.
    /// </summary>
    public class PriorityListData //"Priority" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(PriorityListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        public PriorityListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    // The cast holds because only PriorityListDetail rows can reach the list
                    // through addDetail or the setter.
                    return ((PriorityListDetail[])_details.ToArray(typeof(PriorityListDetail)));
                }
                return (null);
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    PriorityListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short priority row: code, description and active flag.
    /// </summary>
    public class PriorityListDetail
    {
        public eaCodeType Priority;
        public String_ex Description = null;
        public Bool_ex Active;
    }
    /// <summary>
    /// Full priority record. It holds two Int_ex values, Rank and Locks, plus a Decimal_ex Color
    /// and the active flag.
    /// </summary>
    public class PriorityData
    {
        public eaCodeType Priority;
        public String_ex Description = null;
        public Int_ex Rank;
        public Int_ex Locks;
        public Decimal_ex Color;
        public Bool_ex Active;
    }


    /// <summary>
    /// The same container pattern as TaxCodeListData, for TerritoryListDetail rows.
    /// </summary>
    public class TerritoryListData //"Territory" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(TerritoryListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        public TerritoryListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return ((TerritoryListDetail[])_details.ToArray(typeof(TerritoryListDetail)));
                }
                return (null);
            }
            set
            {
                // Clears any earlier rows before copying the new array in.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    TerritoryListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short territory row: code, description and active flag.
    /// </summary>
    public class TerritoryListDetail
    {
        public eaCodeType Territory;
        public String_ex Description = null;
        public Bool_ex Active;
    }
    /// <summary>
    /// Full territory record. Beyond the list row, it adds only the Int_ex Locks value.
    /// </summary>
    public class TerritoryData
    {
        public eaCodeType Territory;
        public String_ex Description = null;
        public Int_ex Locks;
        public Bool_ex Active;
    }

    /// <summary>
    /// The same container pattern as TaxCodeListData, for EquipmentTrackingListDetail rows.
    /// </summary>
    public class EquipmentTrackingListData //"EquipmentTrackingConfig" table data
    {
        public string TimeStamp = null;
        private ArrayList _details = null;  

        public void clearDetails()
        {
            if(_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(EquipmentTrackingListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return (_details.Add(dt));
        }

        public EquipmentTrackingListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return ((EquipmentTrackingListDetail[])_details.ToArray(typeof(EquipmentTrackingListDetail)));
                }
                // Null here means no rows were ever added, or clearDetails ran last. An empty
                // array means the list exists but holds nothing.
                return (null);
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    EquipmentTrackingListDetail[] typedValue = value;
                    for (int i = 0;i < typedValue.Length;i++)
                    {
                        _details.Add(typedValue[i]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Short row keyed by TrackingConfigName, where the other rows use a field named after the
    /// table.
    /// </summary>
    public class EquipmentTrackingListDetail
    {
        public eaCodeType TrackingConfigName;
        public String_ex Description = null;
        public Bool_ex Active;
    }
    /// <summary>
    /// Full tracking configuration record. It adds TrackingGroupName, a second eaCodeType value,
    /// next to the config name.
    /// </summary>
    public class EquipmentTrackingConfigData
    {
        public eaCodeType TrackingConfigName;
        public String_ex Description = null;
        public eaCodeType TrackingGroupName;
        public Bool_ex Active;
    }
}
