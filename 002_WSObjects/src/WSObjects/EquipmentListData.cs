using System;

using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// List of Equipment List Data
    /// </summary>
    public class EquipmentListData
    {
        // Time Stamp
        /// <summary>
        /// Time Stamp member
        /// </summary>
        public string TimeStamp;

        // Details class
        private System.Collections.ArrayList _details = null;

        /// <summary>
        /// Removes all Equipment List Details from array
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
        /// Add Equipment List Detail to the Array
        /// </summary>
        /// <param name="dt">Equipment List</param>
        /// <returns>Index of the added EquipmentListDetail in the collection</returns>
        public int addDetail(EquipmentListDetail dt)
        {
            if (_details == null)
            {
                _details = new System.Collections.ArrayList();
            }

            return _details.Add(dt);
        }

        /// <summary>
        /// Returns array of Equipment List Details
        /// </summary>
        public EquipmentListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return (EquipmentListDetail[])_details.ToArray(typeof(EquipmentListDetail));
                }

                return null;
            }

            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();

                    foreach (EquipmentListDetail dt in value)
                    {
                        _details.Add(dt);
                    }
                }
            }
        }
    }
}
