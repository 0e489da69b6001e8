using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// List of Equipment Details
    /// </summary>
    public class EquipmentData
    {
        /// <summary>
        /// Equipment Number
        /// </summary>
        public eaCodeType EquipmentNumber;          		
        /// <summary>
        /// Item Number 
        /// </summary>
        public eaCodeType ItemNumber;               		
        /// <summary>
        /// Serial Number
        /// </summary>
        public String_ex SerialNumber;                       		
        /// <summary>
        /// Customer Number
        /// </summary>
        public eaCodeType CustomerNumber;           		
        /// <summary>
        /// Bill To Number
        /// </summary>
        public eaCodeType BillToNumber;             		
        /// <summary>
        /// Bill Code
        /// </summary>
        public eaCodeType BillCode;                 		
        /// <summary>
        /// Response Time
        /// </summary>
        public Int_ex ResponseTime;                       		
        /// <summary>
        /// Location Number
        /// </summary>
        public eaCodeType LocationNumber;           		
        /// <summary>
        /// Address
        /// </summary>
        public String_ex Address;                    		
        /// <summary>
        /// City
        /// </summary>
        public String_ex City;                       		
        /// <summary>
        /// State
        /// </summary>
        public String_ex State;                      		
        /// <summary>
        /// Zip Code
        /// </summary>
        public String_ex Zip;                        		
        /// <summary>
        /// Country (ex: USA, Brazil, Taiwan)
        /// </summary>
        public String_ex Country;                    		
        /// <summary>
        /// Location Name
        /// </summary>
        public String_ex Location;                   		
        /// <summary>
        /// Office Open Time
        /// </summary>
        public DateTime_ex OfficeOpen;                      		
        /// <summary>
        /// Office Close Time
        /// </summary>
        public DateTime_ex OfficeClose;                     		
        /// <summary>
        /// Installation Date
        /// </summary>
        public DateTime_ex InstallDate;                     		
        /// <summary>
        /// Contact (Equipment Contact)
        /// </summary>
        public String_ex Contact;                    		
        /// <summary>
        /// Contact Phone
        /// </summary>
        public String_ex ContactPhone;               		
        /// <summary>
        /// Contact Fax
        /// </summary>
        public String_ex ContactFax;                 		
        /// <summary>
        /// Decision Maker
        /// </summary>
        public String_ex DecisionMaker;              		
        /// <summary>
        /// Decision Maker Phone
        /// </summary>
        public String_ex DecisionMakerPhone;         		
        /// <summary>
        /// Decision Make Fax
        /// </summary>
        public String_ex DecisionMakerFax;           		
        /// <summary>
        /// Territory Code
        /// </summary>
        public eaCodeType TerritoryCode;            		
        /// <summary>
        /// Technician Number
        /// </summary>
        public eaCodeType TechnicianNumber;         		
        /// <summary>
        /// Warranty Date
        /// </summary>
        public DateTime_ex WarrantyDate;                    		
        /// <summary>
        /// Warranty Meter
        /// </summary>
        public Int_ex WarrantyMeter;                      		
        /// <summary>
        /// PM Meter Due
        /// </summary>
        public Int_ex PMMeterDue;                         		
        /// <summary>
        /// PM Date Due
        /// </summary>
        public DateTime_ex PMDateDue;                       		
        /// <summary>
        /// PM Use Meter
        /// </summary>
        public Bool_ex PMUseMeter;
        /// <summary>
        /// PM Use Date
        /// </summary>
        public Bool_ex PMUseDate;
        /// <summary>
        /// Remarks
        /// </summary>
        public String_ex Remarks;                    		
        /// <summary>
        /// Is Active
        /// </summary>
        public Bool_ex Active;
        /// <summary>
        /// Status Code
        /// </summary>
        public eaCodeType StatusCode;
        /// <summary>
        /// Condition Code
        /// </summary>
        public eaCodeType ConditionCode;
        /// <summary>
        /// Parent Number
        /// </summary>
        public eaCodeType ParentNumber;
        /// <summary>
        /// Is Hosting
        /// </summary>
        public Bool_ex Hosting;
        /// <summary>
        /// Attached
        /// </summary>
        public Bool_ex Attached;
        /// <summary>
        /// Model Number
        /// </summary>
        public eaCodeType ModelNumber;
        /// <summary>
        /// Model Description
        /// </summary>
        public String_ex ModelDescription;
        /// <summary>
        /// Make Number
        /// </summary>
        public eaCodeType MakeNumber;
        /// <summary>
        /// Make Description
        /// </summary>
        public String_ex MakeDescription;
        /// <summary>
        /// Is Metered
        /// </summary>
        public Bool_ex IsMetered;
        /// <summary>
        /// Require Meter on Service Calls
        /// </summary>
        public Bool_ex RequireMeteronServiceCalls;
        /// <summary>
        /// Priority Code
        /// </summary>
        public eaCodeType PriorityCode;             		
        /// <summary>
        /// Priority Weight
        /// </summary>
        public Double_ex PriorityWeight;                   		
        /// <summary>
        /// Equipment Contact Number
        /// </summary>
        public eaCodeType EquipmentContactNumber;		
        /// <summary>
        /// Decision Contact Number
        /// </summary>
        public eaCodeType DecisionContactNumber;		
        /// <summary>
        /// Allow Auto Meter Requests
        /// </summary>
        public Bool_ex AllowAutoMeterRequests;
        /// <summary>
        /// Is Einfo Enabled
        /// </summary>
        public Bool_ex EinfoEnabled;
        /// <summary>
        /// MAC Address
        /// </summary>
        public String_ex MACAddress;                 		
        /// <summary>
        /// IP Address
        /// </summary>
        public String_ex IPAddress; 
        /// <summary>
        /// Ship To Contact
        /// </summary>
        public eaCodeType ShipToContact;
        /// <summary>
        /// Custom Properties
        /// </summary>
        public CustomProperty[] CustomProperties;        
        /// <summary>
        /// Meters
        /// </summary>
        public EquipmentMeterList Meters = new EquipmentMeterList();
    }
}
