using System;
using System.Collections.Generic;
using WSObjects;

namespace WSObjects
{
    /// <summary>
    /// FMA Equipment List
    /// </summary>
    public class FMAEquipmentList
    {
        /// <summary>
        /// Equipment List
        /// </summary>
        public List<FMAEquipmentListData> EquipmentList;
        /// <summary>
        /// Status
        /// </summary>
        public string Status;
        /// <summary>
        /// Status Description
        /// </summary>
        public string StatusDescription;

        /// <summary>
        /// Optional Parameters
        /// </summary>
        public List<NameValuePair> OptionalParameters;

        /// <summary>
        /// Create new FMA Equipment List
        /// </summary>
        public FMAEquipmentList()
        {
            EquipmentList = new List<FMAEquipmentListData>();
            OptionalParameters = new List<NameValuePair>();
        }
    }

    /// <summary>
    /// FMA Equipment List Data
    /// </summary>
    public class FMAEquipmentListData
    {
        /// <summary>
        /// Asset ID
        /// </summary>
        public WSTypes.eaCodeType AssetID;
        /// <summary>
        /// Equipment Number
        /// </summary>
        public WSTypes.eaCodeType EquipmentNumber;
        /// <summary>
        /// Customer Number
        /// </summary>
        public WSTypes.eaCodeType CustomerNumber;
        /// <summary>
        /// Make Description
        /// </summary>
        public WSTypes.String_ex MakeDescription;
        /// <summary>
        /// Model Description
        /// </summary>
        public WSTypes.String_ex ModelDescription;
        /// <summary>
        /// Serial Number
        /// </summary>
        public WSTypes.String_ex SerialNumber;
        /// <summary>
        /// Mac Address
        /// </summary>
        public WSTypes.String_ex MACAddress;
        /// <summary>
        /// IP Address
        /// </summary>
        public WSTypes.String_ex IPAddress;
        /// <summary>
        /// Meter Due Date
        /// </summary>
        public WSTypes.DateTime_ex MeterDueDate;
        /// <summary>
        /// Installation Date
        /// </summary>
        public WSTypes.DateTime_ex InstallDate;
        /// <summary>
        /// Contract Type
        /// </summary>
        public WSTypes.eaCodeType ContractType;
        /// <summary>
        /// Is Contract Active
        /// </summary>
        public WSTypes.Bool_ex IsContractActive;
        /// <summary>
        /// Contract Expiration date
        /// </summary>
        public WSTypes.DateTime_ex ContractExpiration;
        /// <summary>
        /// Bill Code
        /// </summary>
        public WSTypes.eaCodeType BillCode;
        /// <summary>
        /// Bill Code Description
        /// </summary>
        public WSTypes.String_ex BillCodeDescription;
        /// <summary>
        /// Location
        /// </summary>
        public WSTypes.String_ex Location;
        /// <summary>
        /// Contact
        /// </summary>
        public WSTypes.String_ex Contact;
        /// <summary>
        /// Contact Phone
        /// </summary>
        public WSTypes.String_ex ContactPhone;
        /// <summary>
        /// Contact Email
        /// </summary>
        public WSTypes.String_ex ContactEMail;
        /// <summary>
        /// Site Address
        /// </summary>
        public WSTypes.String_ex Address;
        /// <summary>
        /// Site City
        /// </summary>
        public WSTypes.String_ex City;
        /// <summary>
        /// Site State
        /// </summary>
        public WSTypes.String_ex State;
        /// <summary>
        /// Site Zip Code
        /// </summary>
        public WSTypes.String_ex Zip;

        /// <summary>
        /// Is Active
        /// </summary>
        public WSTypes.Bool_ex IsActive;

        // Coverage SKU (contract detail), meter procedures, equipment contact, make codes, language
        public WSTypes.eaSkuType.eaStringType CoverageSKU;
        public WSTypes.eaSkuType.eaStringType CoverageSKUDescription;
        public WSTypes.String_ex BlackMFPProcedure;
        public WSTypes.String_ex MonoMFPProcedure;
        public WSTypes.String_ex ColorMFPProcedure;
        public WSTypes.String_ex FullColorMFPProcedure;
        public WSTypes.String_ex BlackScanProcedure;
        public WSTypes.String_ex ColorScanProcedure;
        public WSTypes.String_ex BlackPrinterProcedure;
        public WSTypes.String_ex ColorPrinterProcedure;
        public WSTypes.String_ex EquipmentContact;
        public WSTypes.String_ex EquipmentContactPhone;
        public WSTypes.String_ex EquipmentContactFax;
        public WSTypes.String_ex EquipmentContactEmail;
        public WSTypes.String_ex EquipmentContactHomePhone;
        public WSTypes.String_ex EquipmentContactOfficeExt;
        public WSTypes.String_ex EquipmentContactMobilePhone;
        public WSTypes.String_ex Make2DCode;
        public WSTypes.String_ex Make2DCodeValue;
        public WSTypes.String_ex Make40DCode;
        public WSTypes.String_ex Make40DCodeValue;
        public WSTypes.String_ex Language;
    }
}
