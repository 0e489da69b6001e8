using System;

using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Equipment with meters due for reading
    /// </summary>
    public class MeterDueSummary
    {
        // Details class
        private System.Collections.ArrayList _details = null;

        /// <summary>
        /// Removes all Meter Due Equipment Details
        /// </summary>
        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }

            _details = null;
        }

        /// <summary>
        /// Add a Meter Due Equipment Detail
        /// </summary>
        /// <param name="dt">Meter Due Equipment Detail</param>
        /// <returns>Index</returns>
        public int addDetail(MeterDueEquipmentDetail dt)
        {
            if (_details == null)
            {
                _details = new System.Collections.ArrayList();
            }

            return _details.Add(dt);
        }

        /// <summary>
        /// Equipment with meters due; null when none is due
        /// </summary>
        public MeterDueEquipmentDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return (MeterDueEquipmentDetail[])_details.ToArray(typeof(MeterDueEquipmentDetail));
                }

                return null;
            }

            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();

                    foreach (MeterDueEquipmentDetail dt in value)
                    {
                        _details.Add(dt);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One piece of equipment and its meters due
    /// </summary>
    public class MeterDueEquipmentDetail
    {
        /// <summary>
        /// Equipment Number
        /// </summary>
        public eaCodeType EquipmentNumber;
        /// <summary>
        /// Date the meters were due (the equipment's next meter reading, or its contract's next overage billing)
        /// </summary>
        public DateTime_ex MeterDueDate;
        /// <summary>
        /// Meter types of the meters due
        /// </summary>
        public eaCodeType[] MeterTypes;
    }
}
