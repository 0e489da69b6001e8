using System;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>A piece of equipment (SCEquipments), found by its number: setting EquipmentNumber loads the row.</summary>
    public class CoSCEquipment
    {
        string _equipmentNumber = "";

        public string Address { get; private set; }
        public string City { get; private set; }
        public string State { get; private set; }
        public string Zip { get; private set; }
        public DateTime InstallDate { get; private set; }
        /// <summary>The item number (ICItems.Item) of the equipment's item.</summary>
        public string Item { get; private set; }
        public string SerialNumber { get; private set; }

        public CoSCEquipment()
        {
            Clear();
        }

        /// <summary>The equipment's number; setting it loads that equipment's fields (empty when there is none).</summary>
        public string EquipmentNumber
        {
            get { return _equipmentNumber; }
            set
            {
                _equipmentNumber = value ?? "";
                Load();
            }
        }

        void Clear()
        {
            Address = City = State = Zip = Item = SerialNumber = "";
            InstallDate = Basic.DateNull;
        }

        void Load()
        {
            Clear();
            if (_equipmentNumber.Length == 0)
                return;

            SQLString ss = new SQLString();
            ss.Append("SELECT e.Address, e.City, e.State, e.Zip, e.InstallDate, e.SerialNumber, it.Item ");
            ss.Append("FROM SCEquipments e LEFT JOIN ICItems it ON it.ItemID = e.ItemID WHERE e.EquipmentNumber = [@EquipmentNumber]");
            ss.addString("@EquipmentNumber", _equipmentNumber);
            Results rs;
            if (Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                Address = rs.NZFieldValueString("Address");
                City = rs.NZFieldValueString("City");
                State = rs.NZFieldValueString("State");
                Zip = rs.NZFieldValueString("Zip");
                InstallDate = rs.FieldValueIsNull("InstallDate") ? Basic.DateNull : rs.FieldValueDateTime("InstallDate");
                SerialNumber = rs.NZFieldValueString("SerialNumber");
                Item = rs.NZFieldValueString("Item");
            }
            Connection.CloseResults(rs);
        }
    }
}
