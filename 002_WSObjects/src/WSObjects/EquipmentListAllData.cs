using System;

using WSObjects.WSTypes;

namespace WSObjects
{
      /// <summary>
    /// Equipment List Data class
    /// </summary>
    public class EquipmentListAllData
    {
        // Time Stamp
        /// <summary>
        /// TimeStamp member
        /// </summary>
        public string TimeStamp;

        // Details class
        private System.Collections.ArrayList _details = null;

        /// <summary>
        /// Clear Equipment Data Details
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
        /// Add Equipment Data Detail to the collection
        /// </summary>
        /// <param name="dt">Equipment Data Detail</param>
        /// <returns>Index of the added element in the detail collection</returns>
        public int addDetail(EquipmentData dt)
        {
            if (_details == null)
            {
                _details = new System.Collections.ArrayList();
            }

            return _details.Add(dt);
        }

        /// <summary>
        /// List of Equipment Data Details
        /// </summary>
        public EquipmentData[] Details
        {
            get
            {
                if (_details != null)
                {
                    return (EquipmentData[])_details.ToArray(typeof(EquipmentData));
                }

                return null;
            }

            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();

                    foreach (EquipmentData dt in value)
                    {
                        _details.Add(dt);
                    }
                }
            }
        }
    }
}
