/*
 * Plain data holders for web service calls: name/value pairs, sign-in details, custom properties
 * and a record lock description. LockInfo is built from a module code, record ID and company, and
 * once iLocked, UserName and CheckOutDate are filled in, UpdateLockMessage turns them into
 * readable text.
 */
using System;
using ConvertCall;

namespace WSObjects
{
    public class NameValuePair
    {
        public string Name;
        public string Value;
    }
    
    public class AuthInfo
    {
        public string User;
        public string Password;
        public string CompanyID;
        public string Version;
        public string PartnerToken;
    }
    
    public class LockInfo
    {
        public int Module;
        public int RecordID;
        public string CompanyID;
        public string UserName;
        public DateTime CheckOutDate;
        public int iLocked;
        public string LockMessage;
        
        public LockInfo()
        {
        }
        
        /// <summary>
        /// The remaining fields keep their defaults, so iLocked is 0 and UpdateLockMessage would
        /// produce an empty message until it is set.
        /// </summary>
        public LockInfo(int iModule, int iRecordID, string sCompanyID)
        {
            Module = iModule;
            RecordID = iRecordID;
            CompanyID = sCompanyID;
        }
        
        /// <summary>
        /// Call this after iLocked, UserName and CheckOutDate are set, because LockMessage is only
        /// rebuilt here and does not follow later field changes.
        /// </summary>
        public void UpdateLockMessage()
        {
            // Any positive iLocked counts as locked, while zero or a negative value clears the
            // message.
            if (iLocked > 0)
            {
                string strModuleName = "";
                switch (Module)
                {
                    case (int)lm.iLMModules.LMMODULE_SALESORDER:
                        strModuleName = "sales order";
                        break;
                    case (int)lm.iLMModules.LMMODULE_PURCHASEORDER:
                        strModuleName = "purchase order";
                        break;
                    case (int)lm.iLMModules.LMMODULE_WORKORDER:
                        strModuleName = "work order";
                        break;
                    case (int)lm.iLMModules.LMMODULE_CONTRACT:
                        strModuleName = "contract";
                        break;
                    case (int)lm.iLMModules.LMMODULE_ITEM:
                        strModuleName = "item";
                        break;
                    case (int)lm.iLMModules.LMMODULE_EQUIPMENT:
                        strModuleName = "equipment";
                        break;
                    case (int)lm.iLMModules.LMMODULE_TRANSFERORDER:
                        strModuleName = "transfer order";
                        break;
                    // A module code not matched above gives a message that begins "The entity is
                    // currently in use".
                    default:
                        strModuleName = "entity";
                        break;
                }
                // Lines are joined with CRLF, and CheckOutDate uses the current culture's default
                // format. A null UserName becomes empty text.
                LockMessage = "The " + strModuleName + " is currently in use in e-automate" + "\r\n" + "User: " + UserName + "\r\n" + "Since: " + CheckOutDate.ToString();
            }
            else
            {
                LockMessage = "";
            }
        }
    }
    
    public class CustomProperty
    {
        public int ID;
        public string Name;
        public string Value;
        public int IDVal;
    }

}
