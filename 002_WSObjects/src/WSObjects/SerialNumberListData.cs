using System;

using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Serial List Data class
    /// </summary>
    public class SerialNumberListData
    {
        // Time Stamp
        /// <summary>
        /// TimeStamp member
        /// </summary>
        public string TimeStamp;

        // Details class
        private System.Collections.ArrayList _details = null;

        /// <summary>
        /// Clear Serial List Details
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
        /// Add Serial List Detail to the collection
        /// </summary>
        /// <param name="dt">Serial List Detail</param>
        /// <returns>Index of the added element in the detail collection</returns>
        public int addDetail(SerialNumberListDetail dt)
        {
            if (_details == null)
            {
                _details = new System.Collections.ArrayList();
            }

            return _details.Add(dt);
        }

        /// <summary>
        /// List of Serial List Details
        /// </summary>
        public SerialNumberListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    return (SerialNumberListDetail[])_details.ToArray(typeof(SerialNumberListDetail));
                }

                return null;
            }

            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();

                    foreach (SerialNumberListDetail dt in value)
                    {
                        _details.Add(dt);
                    }
                }
            }
        }
    }
}
