using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Equipment List Details class
    /// </summary>
    public class EquipmentListDetail
    {
        /// <summary>
        /// Equipment Number
        /// </summary>
        public eaCodeType EquipmentNumber;
        /// <summary>
        /// Active Flag
        /// </summary>        
        public Bool_ex Active;
    }
}
