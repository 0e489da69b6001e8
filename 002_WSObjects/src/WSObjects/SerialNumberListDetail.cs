using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// List of Serial Number Details
    /// </summary>
    public class SerialNumberListDetail
    {
        /// <summary>
        /// Serial Number
        /// </summary>
        public String_ex SerialNumber;
        /// <summary>
        /// Serial Numnber Make
        /// </summary>
        public String_ex optMake;
        /// <summary>
        /// Serial Number Model
        /// </summary>
        public String_ex optModel;
    }
}
