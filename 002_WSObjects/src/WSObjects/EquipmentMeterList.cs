using System;

using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// List of Equipment Meters
    /// </summary>    
    public class EquipmentMeterList
    {
        // Details class
        private System.Collections.ArrayList _details = null;

        /// <summary>
        /// Clear Details Collection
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
        /// Add details to collection
        /// </summary>
        /// <param name="dt">Equipment Meter Detail</param>
        /// <returns>Index</returns>
        public int addDetail(EquipmentMeterDetail dt)
        {
            if (_details == null)
            {
                _details = new System.Collections.ArrayList();
            }

            return _details.Add(dt);
        }


        /// <summary>
        /// List Details
        /// </summary>
        /// <returns>Array of Equipment Meter Details</returns>
        public EquipmentMeterDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return (EquipmentMeterDetail[])_details.ToArray(typeof(EquipmentMeterDetail));
                }

                return null;
            }

            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();

                    foreach (EquipmentMeterDetail dt in value)
                    {
                        _details.Add(dt);
                    }
                }
            }
        }
    }
}
