/*
 * Publishes the business system's records as ASP.NET SOAP web methods: customers, contacts,
 * contracts, equipment, meters, service calls, items, purchase and sales orders, vendors,
 * accounting entries and lookup codes. Nearly every method has the same three steps. Inside a try
 * block, WS_Utils.ValidateRights checks the caller's AuthInfo against a named right at a
 * CO_RIGHTS_ENUM level (VIEW, INSERT or EDIT). A newly created WSObjects worker such as
 * WS_Customer, WS_Call or WS_Item then does the real work. Finally, a finally block calls the
 * static WS_Utils.CloseConnection, whether the work returned or threw. Some methods call
 * CreateConnection and Authorize themselves, a few only read web.config AppSettings, and the
 * status, authorize and ECIFMA methods turn failures into text, false or a result object instead
 * of letting exceptions reach the SOAP layer.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;

namespace WebServices
{
	/// <summary>
	/// The Namespace value becomes the XML namespace of the generated WSDL and of every SOAP
	/// message, so proxies generated against it no longer match if it changes.
	/// </summary>
	[WebService (Namespace="http://contososystems.example/WebServices/PublicAPIService")]
	public class PublicAPIService : System.Web.Services.WebService
	{
		#region Component Designer generated code
		
		/// <summary>
		/// Designer container that Dispose releases; it stays null until designer code assigns it,
		/// which is why Dispose tests it before use.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Called once from the constructor; with an empty body, building an instance does no setup
		/// beyond the WebService base constructor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
		
		/// <summary>
		/// ASP.NET builds a fresh instance for each web method call, so nothing kept in instance
		/// fields survives between requests; every method reaches the connection through static
		/// WS_Utils calls instead.
		/// </summary>
		public PublicAPIService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container is released only on the explicit dispose path, when disposing is true,
			// and is skipped when it was never created.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			// Runs on every path so the WebService base class can release what it holds.
			base.Dispose(disposing);
		}

		
		/// <summary>
		/// Takes no AuthInfo and makes no rights check, so it can report on a server whose database
		/// settings are missing or wrong. It appends version and environment lines, then probes the
		/// database, and turns every database failure into one more text line instead of an
		/// exception.
		/// </summary>
		[WebMethod(Description="Verifies the database connection is set and that a connection can be established.")]
		 public string getServerStatus()
		{
			// The report starts empty and is rebuilt by string concatenation, one appended line at
			// a time.
			string OutVal = "";
			// Lines are separated by a lone line feed character, not a carriage return and line
			// feed pair; a client splitting on the pair will see one long line.
			const string msgCrLf = "\n";

			// The fixed caption line replaces the empty start value; every later line begins with
			// the separator, so the finished text has no trailing newline.
			OutVal = "Contoso Systems, Inc.";
			// GetExecutingAssembly returns the assembly holding this method, and Version.ToString
			// prints its four-part version number.
			OutVal = OutVal + msgCrLf + "File Version: "+System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			// Machine name of the host running the web application, taken from the process
			// environment rather than from the database.
			OutVal = OutVal + msgCrLf + "Machine Name: "+System.Environment.MachineName;
			// OSVersion is appended through its ToString, which puts the platform name and version
			// numbers on one line.
			OutVal = OutVal + msgCrLf + "OS Version: "+System.Environment.OSVersion;
			// Environment.Version is the version of the common language runtime hosting the
			// process, not of this application.
			OutVal = OutVal + msgCrLf + "CLR Version: "+System.Environment.Version;

			// This AuthInfo is created only so that its runtime type can point reflection at the
			// assembly that defines the WSObjects types.
			WSObjects.AuthInfo WSAuthInfo = new WSObjects.AuthInfo();
			// GetAssembly(this.GetType()) finds the assembly of the runtime service type; it
			// differs from the executing assembly only if a subclass is defined in another
			// assembly.
			System.Reflection.Assembly assemPipAPI = System.Reflection.Assembly.GetAssembly(this.GetType());
			System.Reflection.Assembly assemWSObjects = System.Reflection.Assembly.GetAssembly(WSAuthInfo.GetType());
			
			// The service assembly and the WSObjects assembly get separate lines, so two different
			// builds deployed side by side show two different version numbers.
			OutVal = OutVal + msgCrLf + "API Version: "+assemPipAPI.GetName().Version.ToString();
			OutVal = OutVal + msgCrLf + "WSObjects Version: "+assemWSObjects.GetName().Version.ToString();

			try
			{
				// Reports whether connection settings are stored without trying to connect; if
				// this check throws, control jumps past the probe to the outer catch.
				if (WSObjects.WS_Utils.isDBAuthInfoSet() == true)
				{
					OutVal = OutVal + msgCrLf + @"SQL Server connection info has been set.";
				}
				else
				{
					OutVal = OutVal + msgCrLf + @"SQL Server connection has not been set.";
				}
				// The probe has its own try so a failed connection still leaves the settings line
				// above in the report. Example: settings stored but database down gives "...info
				// has been set." followed by "...cannot be established.".
				try
				{
					// testConnection returns the database's current time, so one successful call
					// both proves the connection and supplies the time printed after it.
					System.DateTime serverTime = WSObjects.WS_Utils.testConnection();
					OutVal = OutVal + msgCrLf + @"SQL Server connection established.  Current database time is "+serverTime;
				}
				catch (System.Exception)
				{
					// Any exception from the probe, of whatever kind, becomes this single fixed
					// line; the exception's message is not included in the report.
					OutVal = OutVal + msgCrLf + @"SQL Server connection cannot be established.";
				}
			}
			catch (System.Exception)
			{
				// Reached only when isDBAuthInfoSet throws, because probe failures are already
				// caught by the inner handler.
				OutVal = OutVal + msgCrLf + @"SQL Server connection not available.";
			}

			return OutVal;
		}

		/// <summary>
		/// Checks VIEW with a null right name instead of a named right, then returns
		/// WS_Utils.CheckConfig's string array as is. If either call throws, the exception leaves
		/// the method after CloseConnection runs.
		/// </summary>
		[WebMethod(Description="Returns the current configuration information.")]
		public string[] checkConfig(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, null, WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return WSObjects.WS_Utils.CheckConfig();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Needs no AuthInfo and touches no database, so it answers even when connection settings
		/// are broken; it reports only the two assembly versions.
		/// </summary>
		[WebMethod(Description="Returns the current API version.")]
		public string getAPIVersion()
		{
			string OutVal = "";
			const string msgCrLf = "\n";

			// The instance exists only so GetType can lead reflection to the WSObjects assembly.
			WSObjects.AuthInfo WSAuthInfo = new WSObjects.AuthInfo();
			System.Reflection.Assembly assemPipAPI = System.Reflection.Assembly.GetAssembly(this.GetType());
			System.Reflection.Assembly assemWSObjects = System.Reflection.Assembly.GetAssembly(WSAuthInfo.GetType());

			// Unlike getServerStatus, every line here starts with a space and ends with a line
			// feed, so the text ends with a newline.
			OutVal = OutVal + " Contoso Systems Inc."+msgCrLf;
			// The label is padded with spaces to 21 characters, the same width as " WSObjects
			// Version:  " on the next line, so both version numbers start in column 22.
			OutVal = OutVal + " API Version:        "+assemPipAPI.GetName().Version.ToString()+msgCrLf;
			OutVal = OutVal + " WSObjects Version:  "+assemWSObjects.GetName().Version.ToString()+msgCrLf;

			return OutVal;
		}

		/// <summary>
		/// Checks VIEW with a null right name. The reply is DateTime.Now, the web server's local
		/// clock, formatted by WS_Utils.StampFromTime; it is not the database time that
		/// getServerStatus prints.
		/// </summary>
		[WebMethod(Description="Returns the server's current time.")]
		public string getCurrentTimeStamp(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, null, WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return WSObjects.WS_Utils.StampFromTime(System.DateTime.Now);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Requires VIEW on CMContacts. The TimeStamp string reaches WS_Contact.getList exactly as
		/// received, so its accepted format and the meaning of an empty value are decided there.
		/// </summary>
		[WebMethod(Description="Returns a list of Contacts.", EnableSession=false)]
		public WSObjects.ContactListData getContactList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CMContacts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Contact()).getList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The caller's ContactListData and TimeStamp go to WS_Contact.getDataList after the same
		/// CMContacts VIEW check. If the check throws, no contact data is read and CloseConnection
		/// still runs.
		/// </summary>
		[WebMethod(Description="Returns a Contact Data list. The returned list contains all Contact data, based on the list of contact IDs, since the previous timestamp.")]
		public WSObjects.ContactDataList getContactDataList(WSObjects.AuthInfo Auth, WSObjects.ContactListData Contacts, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CMContacts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Contact()).getDataList(Contacts, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The SOAP signature takes TimeStamp before CustomerNumber, but
		/// WS_Contact.getListForCustomer takes them in the reverse order; keep that swap if either
		/// side changes.
		/// </summary>
		[WebMethod(Description="Returns a list of Contacts for the specified Customer.", EnableSession=false)]
		public WSObjects.ContactListData getContactListForCustomer(WSObjects.AuthInfo Auth, String TimeStamp, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CMContacts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Contact()).getListForCustomer(CustomerNumber, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// A CMContacts VIEW check guards a single lookup by eaCodeType, a type that carries both
		/// an ID and a Code; WS_Contact.getContact decides which of them it uses.
		/// </summary>
		[WebMethod(Description="Returns the details for the specified Contact.", EnableSession=false)]
		public WSObjects.ContactData getContact(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ContactNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CMContacts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Contact()).getContact(ContactNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Users are guarded by the CoUsers right at VIEW level, and TimeStamp goes to
		/// WS_User.getList unchanged.
		/// </summary>
		[WebMethod(Description="Returns a list of active Users.", EnableSession=false)]
		public WSObjects.UserListData getUserList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CoUsers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_User()).getList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same CoUsers VIEW check; the user name arrives as an eaCodeType rather than a plain
		/// string and goes straight to WS_User.getUser.
		/// </summary>
		[WebMethod(Description="Returns the details for the specified User.", EnableSession=false)]
		public WSObjects.UserData getUser(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType userName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CoUsers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_User()).getUser(userName);				
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Checks VIEW on SCContracts, then returns WS_Contract.getContractList for the given
		/// TimeStamp string.
		/// </summary>
		[WebMethod(Description="Returns a list of Contracts for a specified Date.", EnableSession=false)]
		public WSObjects.ContractListData getContractList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContracts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);

				return (new WSObjects.WS_Contract()).getContractList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Here CustomerNumber comes before TimeStamp in the SOAP signature while
		/// getContractListForCustomer wants TimeStamp first, so the call reorders them.
		/// </summary>
		[WebMethod(Description="Returns a list of Contracts for the specified Customer.", EnableSession=false)]
		public WSObjects.ContractListData getContractListForCustomer(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContracts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);

				return (new WSObjects.WS_Contract()).getContractListForCustomer( TimeStamp, CustomerNumber );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same SCContracts VIEW check before WS_Contract.getContract resolves the contract number
		/// into a ContractData.
		/// </summary>
		[WebMethod(Description="Returns the details for the specified Contract.", EnableSession=false)]
		public WSObjects.ContractData getContract(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ContractNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContracts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Contract().getContract(ContractNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Uses the contract right, SCContracts, and returns the worker's LeaseUploaderContractData
		/// shape instead of ContractData; ContractID is passed unchanged.
		/// </summary>
		[WebMethod(Description="Returns LeaseUploaderContractData for the specified ContractID.", EnableSession=false)]
		public WSObjects.LeaseUploaderContractData getContractForLeaseUploader(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ContractID)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContracts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Contract().getLeaseUploaderContract(ContractID);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// All five filter values go to getContractsByBillGroup in signature order. The _ex wrapper
		/// types carry a Valid flag beside their value, so a caller can leave a filter unset
		/// instead of sending a default.
		/// </summary>
		[WebMethod(Description="Returns the extended details for contracts by BillGroup", EnableSession=false)]
		public WSObjects.ContractDataExt[] getContractByBillGroup(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex BillGroup, WSObjects.WSTypes.DateTime_ex optGetSince, WSObjects.WSTypes.Bool_ex GetNew, WSObjects.WSTypes.Bool_ex GetModified, WSObjects.WSTypes.eaCodeType optContract)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContracts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Contract().getContractsByBillGroup(BillGroup, optGetSince, GetNew, GetModified, optContract);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Lease lists have their own right, SCContractLeases, though the work is still done by
		/// WS_Contract.
		/// </summary>
		[WebMethod(Description="Returns a list of ContractLeases for a specified Date.", EnableSession=false)]
		public WSObjects.ContractLeaseListData getContractLeaseList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContractLeases", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Contract()).getContractLeaseList( TimeStamp );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// As with getContractListForCustomer, the worker expects TimeStamp first, so the two
		/// arguments are swapped on the way in.
		/// </summary>
		[WebMethod(Description="Returns a list of ContractLeases for the specified Customer.", EnableSession=false)]
		public WSObjects.ContractLeaseListData getContractLeaseListForCustomer(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContractLeases", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Contract().getContractLeaseListForCustomer( TimeStamp, CustomerNumber );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCContractLeases VIEW check, then a single lease lookup through
		/// WS_Contract.getContractLease.
		/// </summary>
		[WebMethod(Description="Returns the details for the specified ContractLease.", EnableSession=false)]
		public WSObjects.ContractLeaseData getContractLease(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType LeaseNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContractLeases", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Contract().getContractLease( LeaseNumber );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Requires INSERT on ARCustomers. Auth is handed on to WS_Customer.addCustomer together
		/// with the data, and the eaCodeType the worker returns is the reply.
		/// </summary>
		[WebMethod(Description="Adds a new customer.", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType addCustomer(WSObjects.AuthInfo Auth, WSObjects.CustomerData customer)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Customer().addCustomer(Auth, customer);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Requires INSERT on ARChargeAccounts; WS_Common.addChargeAccount receives Auth together
		/// with the account data and supplies the eaCodeType reply.
		/// </summary>
		[WebMethod(Description="Adds a new charge account related to a supported vault provider.", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType addChargeAccount(WSObjects.AuthInfo Auth, WSObjects.ChargeAccountData CAData)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARChargeAccounts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Common().addChargeAccount(Auth, CAData);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Reading a charge account needs only VIEW on ARChargeAccounts; the account is resolved by
		/// WS_Common.getChargeAccount.
		/// </summary>
		[WebMethod(Description="Returns details for the specified charge account.", EnableSession=false)]
		public WSObjects.ChargeAccountData getChargeAccount(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ChargeAccount)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARChargeAccounts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getChargeAccount(ChargeAccount);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The signature order is TimeStamp then CustomerNumber, while
		/// WS_Common.getChargeAccountListForCustomer takes CustomerNumber first.
		/// </summary>
		[WebMethod(Description="Returns a list of charge accounts for the specified Customer.", EnableSession=false)]
		public WSObjects.ChargeAccountListData getChargeAccountListForCustomer(WSObjects.AuthInfo Auth, String TimeStamp, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARChargeAccounts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getChargeAccountListForCustomer(CustomerNumber, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Sales reps are guarded by the SHAgents right, not by a sales order right, and are listed
		/// by WS_Sales.getSalesRepList.
		/// </summary>
		[WebMethod(Description="Returns the list of SalesReps.", EnableSession=false)]
		public WSObjects.SalesRepListData getSalesRepList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHAgents", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Sales()).getSalesRepList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHAgents VIEW check, then WS_Sales.getSalesRep resolves one rep from the eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the details for the specified SalesRep.", EnableSession=false)]
		public WSObjects.SalesRepData getSalesRep(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SalesRep)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHAgents", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Sales()).getSalesRep(SalesRep);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on CMContacts. The worker takes the contact first and Auth second, the reverse of
		/// the order WS_Customer.addCustomer uses.
		/// </summary>
		[WebMethod(Description="Adds a new contact.", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType addContact(WSObjects.AuthInfo Auth, WSObjects.ContactData contact)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CMContacts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return (new WSObjects.WS_Contact()).addContact(contact, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Saving needs EDIT rather than INSERT on CMContacts. WS_Contact.saveContact compares with
		/// the stored record and writes the changes, and its eaCodeType is returned.
		/// </summary>
		[WebMethod(Description="This function will save any changes that exist between the Contact data supplied and what is stored in the database.", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType saveContact(WSObjects.AuthInfo Auth, WSObjects.ContactData Contact)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "CMContacts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return (new WSObjects.WS_Contact()).saveContact(Contact, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on ARCustomers; the worker's argument order is Auth then customer, the same as
		/// addCustomer's worker.
		/// </summary>
		[WebMethod(Description="This function will save any changes that exist between the Customer data supplied and what is stored in the database.", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType saveCustomer(WSObjects.AuthInfo Auth, WSObjects.CustomerData customer)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return new WSObjects.WS_Customer().saveCustomer(Auth, customer);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ARCustomers VIEW; the list comes from WS_Customer.getList for the TimeStamp given.
		/// </summary>
		[WebMethod(Description="Returns a Customer list. The returned list contains any new or updated Customers since the previous timestamp.")]
		public WSObjects.CustomerListData getCustomerList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Takes a CustomerListData, the same type getCustomerList returns, and has
		/// WS_Customer.getDataList expand it into full CustomerData records.
		/// </summary>
		[WebMethod(Description="Returns a Customer Data array. The returned list contains Customer data based on the list of customer IDs.")]
		public WSObjects.CustomerData[] getCustomerDataList(WSObjects.AuthInfo Auth, WSObjects.CustomerListData Customers)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getDataList(Customers);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Takes no filter beyond AuthInfo; WS_Customer.getCustomersWithEquipOnContract makes the
		/// whole selection, and the reply is a CustomerListData rather than full records.
		/// </summary>
		[WebMethod(Description="Returns a Customer Data array. The returned list contains only customers that have equipment on contract")]
		public WSObjects.CustomerListData getCustomersWithEquipOnContract(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getCustomersWithEquipOnContract();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The CustomerName string is passed unchanged to getCustomersByName, so the matching rule
		/// is entirely the worker's; the reply is an array of full CustomerData.
		/// </summary>
		[WebMethod(Description="This function retrieves an array of the complete Customer Data for any Customer matching the CustomerName supplied.")]
		public WSObjects.CustomerData[] getCustomersByName(WSObjects.AuthInfo Auth, String CustomerName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getCustomersByName(CustomerName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// No customer number is supplied; WS_Customer.getCompanyCustomer locates the record itself
		/// after the ARCustomers VIEW check.
		/// </summary>
		[WebMethod(Description="This function retrieves the Main Branch Company Customer Settings.")]
		public WSObjects.CustomerData getCompanyCustomer(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getCompanyCustomer();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Only ARCustomers VIEW is checked; no meter right is asked for this customer list.
		/// </summary>
		[WebMethod(Description="Returns a Customer list with meters due.")]
		public WSObjects.CustomerListData getMeterDueCustomerList(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getMeterDueCustomerList();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Sales quotes use the SOQuotes right, and the worker takes its arguments in this
		/// signature's order, TimeStamp then CustomerNumber.
		/// </summary>
		[WebMethod(Description="Returns a sales quote list for the specified customer.")]
		public WSObjects.SalesQuoteListData getSalesQuoteListForCustomer(WSObjects.AuthInfo Auth, String TimeStamp, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOQuotes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Sales()).getSalesQuoteListForCustomer(TimeStamp, CustomerNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ARCustomers VIEW, then WS_Customer.getCustomerPOPInfo builds the CustomerPOPInfo reply
		/// for one customer number.
		/// </summary>
		[WebMethod(Description="Returns custom information of Customer for PO Processor")]
		public WSObjects.CustomerPOPInfo getCustomerPOPInfo(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getCustomerPOPInfo(CustomerNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Plain customer lookup by eaCodeType after the ARCustomers VIEW check; the same worker
		/// method serves getPurchaseOrderBillToByCustomProperty.
		/// </summary>
		[WebMethod(Description="Returns the Customer data for the specified customer number.")]
		public WSObjects.CustomerData getCustomer(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Customer()).getCustomer(CustomerNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// The attribute is an eaCodeType and its value a plain string; both go to
        /// GetCustomerByCustomAttribute, which returns a single CustomerData.
        /// </summary>
        [WebMethod(Description = "Returns the Customer data for the specified custom attribute.")]
        public WSObjects.CustomerData GetCustomerByCustomAttribute(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType attribute, string attributeValue)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return (new WSObjects.WS_Customer()).GetCustomerByCustomAttribute(attribute, attributeValue);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

		/// <summary>
		/// Equipment reads use the SCEquipments right; TimeStamp goes to WS_Equipment.getList as
		/// received.
		/// </summary>
		[WebMethod(Description="Returns a list of equipment that's been updated since the specified time.")]
		public WSObjects.EquipmentListData getEquipmentList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Equipment()).getList( TimeStamp );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The signature has TimeStamp first, while WS_Equipment.getListForCustomer takes
		/// CustomerNumber first.
		/// </summary>
		[WebMethod(Description="Returns a list of equipment for the specified customer that's been updated since the specified time.")]
		public WSObjects.EquipmentListData getEquipmentListForCustomer(WSObjects.AuthInfo Auth, String TimeStamp, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Equipment()).getListForCustomer(CustomerNumber, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCEquipments VIEW guards a single equipment lookup by eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns equipment data for the specified equipment number.")]
		public WSObjects.EquipmentData getEquipment(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType EquipmentNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Equipment()).getEquipment( EquipmentNumber );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Takes the equipment number as a plain string rather than eaCodeType, and
		/// getEquipmentsByNumber returns an array of EquipmentData.
		/// </summary>
		[WebMethod(Description="This function retrieves an array of the complete Customer Data for any Customer matching the CustomerName supplied.")]
		public WSObjects.EquipmentData[] getEquipmentsByNumber(WSObjects.AuthInfo Auth, String EquipmentNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Equipment()).getEquipmentsByNumber(EquipmentNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on SOQuotes; the reply is the SalesQuoteData produced by WS_Sales.addSalesQuote,
		/// not just a number.
		/// </summary>
		[WebMethod(Description="Adds a new sales quote.")]
		public WSObjects.SalesQuoteData addSalesQuote(WSObjects.AuthInfo Auth, WSObjects.SalesQuoteData SalesQuote)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOQuotes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Sales().addSalesQuote(Auth, SalesQuote);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOQuotes VIEW, then one quote resolved from its eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns sales quote information for the specified sales quote number.")]
		public WSObjects.SalesQuoteData getSalesQuote(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SalesQuoteNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOQuotes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Sales().getSalesQuote(SalesQuoteNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOQuotes VIEW; every quote changed since TimeStamp comes from getSalesQuoteList.
		/// </summary>
		[WebMethod(Description="Returns all sales quotes that have been updated since the specified time.")]
		public WSObjects.SalesQuoteListData getSalesQuoteList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOQuotes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Sales().getSalesQuoteList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Wraps addEquipmentMeterReadings2 with optIgnoreCheck fixed to Valid true and Value true,
		/// so readings sent through this method always ask for the reading check to be suppressed.
		/// </summary>
		[WebMethod(Description = "This function add/update the meter readings for the specified meter reading group.", EnableSession=false)]
		public ReturnValues.Result addEquipmentMeterReadings(WSObjects.AuthInfo Auth, WSObjects.MeterReadingGroup ReadingGroup)
		{
			// Both fields are set: Valid marks the option as supplied and Value true asks for
			// suppression.
			WSObjects.WSTypes.Bool_ex optIgnoreCheck = new WSObjects.WSTypes.Bool_ex();
			optIgnoreCheck.Valid = true;
			optIgnoreCheck.Value = true;
			// Rights checking and connection cleanup happen inside the called method, so this
			// wrapper needs no try or finally of its own.
			return addEquipmentMeterReadings2(Auth, ReadingGroup, optIgnoreCheck);
		}
		
		[WebMethod(Description = "This function add/update the meter readings for the specified meter reading group. The optIgnoreCheck value can be used to suppress the check on the validity of the ready values - this is intended to be used when the value is submitted directly from the device.", EnableSession=false)]
		public ReturnValues.Result addEquipmentMeterReadings2(WSObjects.AuthInfo Auth, WSObjects.MeterReadingGroup ReadingGroup, WSObjects.WSTypes.Bool_ex optIgnoreCheck)
		{
			try
			{
				// INSERT on MTMeterReadings covers both adding and updating readings in the group.
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterReadings", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				(new WSObjects.WS_Meter()).addReadings(ReadingGroup, optIgnoreCheck);
				// The reply is whatever ReturnValues.Errors.ClearInstance returns; it is reached
				// only if addReadings returned normally, since an exception skips it and leaves
				// through the finally.
				return ReturnValues.Errors.ClearInstance();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}
		
		/// <summary>
		/// EDIT on SCEquipments. As with the meter methods, the Result sent back comes from
		/// ReturnValues.Errors.ClearInstance once saveEquipment has returned.
		/// </summary>
		[WebMethod(Description = "Updates the specified equipment.")]
		public ReturnValues.Result saveEquipment(WSObjects.AuthInfo Auth, WSObjects.EquipmentData Equipment)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Equipment()).saveEquipment(Equipment);
				return ReturnValues.Errors.ClearInstance();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on ICItems; WS_Item.saveItem gets false as its third argument, which is the only
		/// difference from DGWSaveItem.
		/// </summary>
		[WebMethod(Description = "Updates the specified item.")]
		public ReturnValues.Result saveItem(WSObjects.AuthInfo Auth, WSObjects.ItemData Item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Item()).saveItem(Item, Auth, false);
				return ReturnValues.Errors.ClearInstance();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Identical to saveItem except that true is passed as saveItem's third argument.
		/// </summary>
		[WebMethod(Description = "Updates the specified item.")]
		public ReturnValues.Result DGWSaveItem(WSObjects.AuthInfo Auth, WSObjects.ItemData Item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Item()).saveItem(Item, Auth, true);
				return ReturnValues.Errors.ClearInstance();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The item and vendor link is guarded by ICItems EDIT, not by a vendor right; success is
		/// reported through ClearInstance as in saveItem.
		/// </summary>
		[WebMethod(Description = "Updates the specified item/vendor relationship.")]
		public ReturnValues.Result saveItemVendor(WSObjects.AuthInfo Auth, WSObjects.ItemVendorData ItemVendor)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Item()).saveItemVendor(ItemVendor, Auth);
				return ReturnValues.Errors.ClearInstance();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Calls use the SCCalls right at VIEW level; TimeStamp goes straight to
		/// WS_Call.getCallList.
		/// </summary>
		[WebMethod(Description="Returns all of the call data that's been updated since the specified time.")]
		public WSObjects.CallListData getCallList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Call().getCallList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Calls WS_Call.getOpenList with false as its second argument; open calls for one piece of
		/// equipment go through getOpenListForEquipment instead.
		/// </summary>
		[WebMethod(Description="Returns all open call data that's been updated since the specified time.")]
		public WSObjects.CallListData getOpenCallList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Call().getOpenList(TimeStamp, false);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCCalls VIEW, then one call resolved from its eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the call information for the specified call number.")]
		public WSObjects.CallData getCall(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getCall( CallNumber );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Needs VIEW on both SCCalls and SCReports, checked in that order; if the first check
		/// throws, the second is never reached.
		/// </summary>
		[WebMethod(Description = "Returns the call information for the specified call number including invoiced calls details.")]
		public WSObjects.CallData getServiceCall(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				WSObjects.WS_Utils.ValidateRights(Auth, "SCReports", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getServiceCall(CallNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on SCCalls. Auth goes to markCallComplete along with the call number and close
		/// date, and the worker's Boolean is the reply.
		/// </summary>
		[WebMethod(Description="Marks the specified call as complete on the specified close date.")]
		public Boolean markCallComplete(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallNumber, WSObjects.WSTypes.DateTime_ex CloseDate)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return (new WSObjects.WS_Call()).markCallComplete(CallNumber, CloseDate, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on SCCalls. Before saving, the call's User is overwritten with Auth.User, so the
		/// saved record carries the authenticated user whatever the client sent.
		/// </summary>
		[WebMethod(Description="Updates the specified call.")]
		public ReturnValues.Result saveCall(WSObjects.AuthInfo Auth, WSObjects.CallData call, WSObjects.WSTypes.Bool_ex optReschedule)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				WSObjects.WS_Call wsCall = new WSObjects.WS_Call();
				// Changes the incoming CallData object itself, so the worker sees the replaced
				// User value.
				call.User = Auth.User;
				return wsCall.saveCall(call, optReschedule);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on SCCalls. The whole CallDataList and the optional open-time override go to
		/// addMultipleCalls, whose eaCodeType is returned.
		/// </summary>
		[WebMethod(Description="This function will add multiple service calls to the same work order.  If calls.WorkOrder is provided system will attempt to use that number to create the work order.", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType AddMultipleCalls(WSObjects.AuthInfo Auth, WSObjects.CallDataList calls, WSObjects.WSTypes.DateTime_ex optOpenTimeOverride)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Call().addMultipleCalls(Auth, calls, optOpenTimeOverride);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The call object and the separate WorkOrder argument both reach
		/// addCallToExistingWorkOrder, together with Auth and the optional open-time override.
		/// </summary>
		[WebMethod(Description="This function will add new call to an existing work order.  The work order numer should be set in the call object", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType AddCallToExistingWorkOrder(WSObjects.AuthInfo Auth, WSObjects.CallData call, WSObjects.WSTypes.eaCodeType WorkOrder, WSObjects.WSTypes.DateTime_ex optOpenTimeOverride)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Call().addCallToExistingWorkOrder(Auth, call, WorkOrder, optOpenTimeOverride);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Object-based variant: one CallData and the optional open-time override go to
		/// WS_Call.addCall.
		/// </summary>
		[WebMethod(Description="This function will add a Service Call (using call object)", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType addCall2(WSObjects.AuthInfo Auth, WSObjects.CallData call, WSObjects.WSTypes.DateTime_ex optOpenTimeOverride)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Call().addCall(Auth, call, optOpenTimeOverride);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Field-based variant: each value arrives separately and WS_Call.addNew receives them in
		/// signature order after Auth; the length limits in the description are not checked in this
		/// method.
		/// </summary>
		[WebMethod(Description="This function will add a Service Call. Caller length: 255, Description length: 2048, optPONumber length: 15", EnableSession=false)]
		public WSObjects.WSTypes.eaCodeType addCall(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Equipment,
                        WSObjects.WSTypes.String_ex Caller, WSObjects.WSTypes.String_ex Description, WSObjects.WSTypes.eaCodeType optTechnicianOverride, 
                        WSObjects.WSTypes.DateTime_ex optOpenTimeOverride,
						WSObjects.WSTypes.String_ex optPONumber, WSObjects.WSTypes.eaCodeType optCallType)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Call().addNew(Auth, Equipment, Caller, Description, optTechnicianOverride, optOpenTimeOverride, optPONumber, optCallType);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on ICItems; WS_Item.addItem receives the fields in signature order with Auth
		/// moved to the end.
		/// </summary>
		[WebMethod(Description="This function will add an Item to the e-automate database. Before an attempt to add an item is made consumer should make sure that the Item does not already exist.  The ItemNumber must be unique.")]
		public WSObjects.ItemData addItem(WSObjects.AuthInfo Auth, String ItemNumber, String Description, WSObjects.WSTypes.eaCodeType Model, Decimal Cost,
			WSObjects.WSTypes.eaCodeType UnitOfMeasure,
			WSObjects.WSTypes.eaCodeType InventoryCode, WSObjects.WSTypes.eaCodeType Category, WSObjects.WSTypes.eaCodeType SalesCode, WSObjects.WSTypes.eaCodeType ServiceCode,
			WSObjects.WSTypes.eaCodeType EquipmentCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return (new WSObjects.WS_Item()).addItem(ItemNumber, Description, Model, Cost,
					UnitOfMeasure,
					InventoryCode, Category, SalesCode, ServiceCode, 
					EquipmentCode, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Only item, Auth and false reach WS_Item.addItem2; DGWAddItem makes the same call with
		/// true.
		/// </summary>
		[WebMethod(Description = "This function will add an Item to the e-automate database (uses the ItemData object)", EnableSession=false)]
		public WSObjects.ItemData addItem2(WSObjects.AuthInfo Auth, String ItemNumber, WSObjects.ItemData item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return (new WSObjects.WS_Item()).addItem2(item, Auth, false);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same as addItem2 except that true is passed as addItem2's third argument.
		/// </summary>
		[WebMethod(Description = "This function will add an Item to the e-automate database (uses the ItemData object)", EnableSession = false)]
		public WSObjects.ItemData DGWAddItem(WSObjects.AuthInfo Auth, String ItemNumber, WSObjects.ItemData item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return (new WSObjects.WS_Item()).addItem2(item, Auth, true);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on ICItems covers adding the item and vendor reference; the worker's
		/// ItemVendorData is returned.
		/// </summary>
		[WebMethod(Description = "This function will add an Item/Vendor reference)", EnableSession=false)]
		public WSObjects.ItemVendorData addItemVendor(WSObjects.AuthInfo Auth, WSObjects.ItemVendorData itemVendor)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return (new WSObjects.WS_Item()).addItemVendor(itemVendor, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The four accounting codes come from AppSettings keys prefixed "addSupply." rather than
		/// from the caller; addPart uses the same worker with "addPart." keys.
		/// </summary>
		[WebMethod(Description="This function will add a Supply type Item to the e-automate database. Before an attempt to add an item is made consumer should make sure that the Item does not already exist.  The ItemNumber must be unique.")]
		public WSObjects.ItemData addSupply(WSObjects.AuthInfo Auth, String ItemNumber, String Description, Decimal Cost, 
			WSObjects.WSTypes.eaCodeType UnitOfMeasure)
		{
			// These reads sit outside the try: a missing key makes the AppSettings indexer return
			// null and ToString throw before ValidateRights runs.
			String InventoryCode = System.Configuration.ConfigurationManager.AppSettings["addSupply.InventoryCode"].ToString();
			String Category = System.Configuration.ConfigurationManager.AppSettings["addSupply.Category"].ToString();
			String SalesCode = System.Configuration.ConfigurationManager.AppSettings["addSupply.SalesCode"].ToString();
			String ServiceCode = System.Configuration.ConfigurationManager.AppSettings["addSupply.ServiceCode"].ToString();

			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);

				// Passes the configured code strings where addItem would take caller-supplied
				// eaCodeType codes.
				return (new WSObjects.WS_Item()).addSupplyOrPart(ItemNumber, Description, Cost, 
					UnitOfMeasure,
					InventoryCode, Category, SalesCode, ServiceCode, 
					Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same flow as addSupply; the two methods differ only in which configured codes they pass
		/// to addSupplyOrPart.
		/// </summary>
		[WebMethod(Description="This function will add a Part type Item to the e-automate database. Before an attempt to add an item is made consumer should make sure that the Item does not already exist.  The ItemNumber must be unique.")]
		public WSObjects.ItemData addPart(WSObjects.AuthInfo Auth, String ItemNumber, String Description, Decimal Cost, 
			WSObjects.WSTypes.eaCodeType UnitOfMeasure)
		{
			// Read before the try, with the same missing-key behavior as in addSupply.
			String InventoryCode = System.Configuration.ConfigurationManager.AppSettings["addPart.InventoryCode"].ToString();
			String Category = System.Configuration.ConfigurationManager.AppSettings["addPart.Category"].ToString();
			String SalesCode = System.Configuration.ConfigurationManager.AppSettings["addPart.SalesCode"].ToString();
			String ServiceCode = System.Configuration.ConfigurationManager.AppSettings["addPart.ServiceCode"].ToString();
			
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);

				return (new WSObjects.WS_Item()).addSupplyOrPart(ItemNumber, Description, Cost, 
					UnitOfMeasure,
					InventoryCode, Category, SalesCode, ServiceCode, 
					Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICItems VIEW; items changed since TimeStamp come from getItemList.
		/// </summary>
		[WebMethod(Description="Returns all items that have been updated since the specified time.")]
		public WSObjects.ItemListData getItemList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItemList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The item is a plain string here, not an eaCodeType, and the reply is an array of
		/// RelatedItemListDetail.
		/// </summary>
		[WebMethod(Description="Returns all items that are releated to the passed in item.")]
		public WSObjects.RelatedItemListDetail[] getRelatedItemsList(WSObjects.AuthInfo Auth, String Item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getRelatedItemsList(Item);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// No filter argument; getHostItemList returns the whole host list under ICItems VIEW.
		/// </summary>
		[WebMethod(Description="Returns all the Hosts.")]
		public WSObjects.HostItemListDetail[] getHostItemList(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getHostItemList();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}


		/// <summary>
		/// OEMVendorNum, Make and Model are plain strings passed with TimeStamp to getItemListEx,
		/// which decides how an empty filter is treated.
		/// </summary>
		[WebMethod(Description="Returns all items that match specified criteria since the specified time.")]
		public WSObjects.ItemListDataEx getItemListEx(WSObjects.AuthInfo Auth, string OEMVendorNum, string Make, string Model, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItemListEx(OEMVendorNum, Make, Model, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Passes true as ValidateRights' fourth argument, as the export-module and vendor-mapping
		/// methods do; the reply is the string built by GetJSONCoreOrder.
		/// </summary>
		[WebMethod(Description="Returns the core order for the given poNumber.")]
		public string getPOCoreOrder(WSObjects.AuthInfo auth, string poNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_PurchaseOrder().GetJSONCoreOrder(poNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Two steps under one ICItems VIEW check: ensurePOItem may rewrite Item through its ref
		/// parameter, and getItem then looks up whatever Item holds.
		/// </summary>
		[WebMethod(Description="Returns the item information for the specified PO item.")]
		public WSObjects.ItemData getPOItem(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType PONumber, WSObjects.WSTypes.eaCodeType Item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				(new WSObjects.WS_PurchaseOrder()).ensurePOItem(PONumber, ref Item);
				// Must follow ensurePOItem; reversing the calls would fetch the item before the
				// purchase order step had changed it.
				return (new WSObjects.WS_Item()).getItem(Item);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICItems VIEW, then one item by eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the item information for the specified item.")]
		public WSObjects.ItemData getItem(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItem(Item);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// All three keys are plain strings; getItemByMakeModelOEMVendorNum returns one ItemData
        /// for the combination.
        /// </summary>
        [WebMethod(Description = "Returns the item information for the specified item.")]
        public WSObjects.ItemData getItemByMakeModelOEMVendorNum(WSObjects.AuthInfo Auth, string make, string model, string OEMVendorNum)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return (new WSObjects.WS_Item()).getItemByMakeModelOEMVendorNum(make, model, OEMVendorNum);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

		/// <summary>
		/// getInventoryForItemWarehouse is the variant that also takes a warehouse; this one passes
		/// only the item to getItemInventorySummary.
		/// </summary>
		[WebMethod(Description="Returns the inventory summary for the specified item.")]
		public WSObjects.ItemInventorySummary getInventoryForItem(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItemInventorySummary(Item);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Uses the APVendors right, not ICItems; the item and TimeStamp go to getItemVendorList.
		/// </summary>
		[WebMethod(Description="Returns the item vendor list data for the specified item, since the specified time.")]
		public WSObjects.ItemVendorListData getItemVendorList(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItemVendorList(Item, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Customer, equipment and quantity all feed getPriceForItem; Quantity is an Int_ex, so it
		/// carries a Valid flag beside its value.
		/// </summary>
		[WebMethod(Description="Returns the item price information for the specified item.")]
		public WSObjects.ItemPriceData getItemPrice(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.eaCodeType CustomerNumber, WSObjects.WSTypes.eaCodeType EquipmentNumber, WSObjects.WSTypes.Int_ex Quantity)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getPriceForItem(Item, CustomerNumber, EquipmentNumber, Quantity);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICItems VIEW; the sales rep is passed with the item to getItemOutCost.
		/// </summary>
		[WebMethod(Description="Returns the item cost information for the specified item.")]
		public WSObjects.ItemOutCostDetail getItemOutCost(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.eaCodeType SalesRep)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItemOutCost(Item, SalesRep);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}


		/// <summary>
		/// EDIT on ICItems. The method returns nothing, so a failed update reaches the client only
		/// as a SOAP fault from the exception.
		/// </summary>
		[WebMethod(Description="Sets the cost of an item for a specific vendor.")]
		public void setVendorItemCost(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Vendor, WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.Double_ex Cost)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Item()).setVendorItemCost(Vendor, Item, Cost);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same summary as getInventoryForItem, with the Warehouse argument passed to
		/// getItemInventorySummaryForWarehouse.
		/// </summary>
		[WebMethod(Description="Returns item inventory summary for the specified warehouse.")]
		public WSObjects.ItemInventorySummary getInventoryForItemWarehouse(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.eaCodeType Warehouse)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getItemInventorySummaryForWarehouse(Item, Warehouse);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICItems VIEW; takes no argument, and getGroupedInventoryInfo returns the full set.
		/// </summary>
		[WebMethod(Description="Returns all of the grouped inventory information.")]
		public WSObjects.GroupedInventoryDetail[] getGroupedInventoryInfo(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getGroupedInventoryInfo();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Warehouse-limited form of getGroupedInventoryInfo under the same right.
		/// </summary>
		[WebMethod(Description="Returns all of the grouped inventory information for the specified warehouse.")]
		public WSObjects.GroupedInventoryDetail[] getGroupedInventoryInfoForWarehouse(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Warehouse)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getGroupedInventoryInfoForWarehouse(Warehouse);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Checks the SCTechnicians right, though the lookup is done by WS_Item.
		/// </summary>
		[WebMethod(Description="Returns the technician branch for the specified technician.")]
		public WSObjects.WSTypes.eaCodeType getTechnicianBranch(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Technician)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTechnicians", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getTechnicianBranch(Technician);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same right and worker as getTechnicianBranch, returning the branch warehouse code
		/// instead.
		/// </summary>
		[WebMethod(Description="Returns the technician branch warehouse for the specified technician.")]
		public WSObjects.WSTypes.eaCodeType getTechnicianBranchWarehouse(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Technician)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTechnicians", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getTechnicianBranchWarehouse(Technician);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCTechnicians VIEW; the list comes from WS_Common.getTechnicianList.
		/// </summary>
		[WebMethod(Description="Returns the list of technicians.")]
		public WSObjects.TechnicianListData getTechnicianList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTechnicians", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Common()).getTechnicianList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// One technician by eaCodeType via WS_Common.getTechnician.
		/// </summary>
		[WebMethod(Description="Returns the details for the specified technician.")]
		public WSObjects.TechnicianData getTechnician(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Technician)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTechnicians", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Common()).getTechnician(Technician);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCTechnicians VIEW with the WS_Item worker; the reply is an eaInventoryLocation.
		/// </summary>
		[WebMethod(Description="Returns the technician bin for the specified technician.")]
		public WSObjects.eaInventoryLocation getTechnicianBin(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Technician)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTechnicians", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getTechnicianBin(Technician);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Problem codes have their own right, SCProblemCodes, though WS_Call supplies them.
		/// </summary>
		[WebMethod(Description="Returns the problem codes that have been updated since the specified time.")]
		public WSObjects.CodeListData getProblemCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCProblemCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getProblemCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same pattern with the SCRepairCodes right.
		/// </summary>
		[WebMethod(Description="Returns the repair codes that have been updated since the specified time.")]
		public WSObjects.CodeListData getRepairCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCRepairCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getRepairCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// VIEW on POOrders with the extra true argument; WS_Common.getExportModule resolves the
		/// eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the ExportModule data for the specified ModuleID or ModuleName.")]
		public WSObjects.ExportModuleData getExportModule(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ExportModule)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_Common().getExportModule(ExportModule);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on POOrders with true is checked for both the insert and the update case; Auth
		/// goes on to setExportModule.
		/// </summary>
		[WebMethod(Description="Inserts or updates an ExportModule, depending on whether or not the ExportModuleID was supplied.")]
		public void setExportModule(WSObjects.AuthInfo Auth, WSObjects.ExportModuleData ExportModule)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT, true);
				new WSObjects.WS_Common().setExportModule(Auth,ExportModule);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Opens the company connection from Auth.CompanyID and calls Authorize directly, without
		/// checking a named right.
		/// </summary>
		[WebMethod(Description="Returns the internal URL of the Public API.")]
		public WSObjects.WSTypes.String_ex getPIPInternalURL(WSObjects.AuthInfo Auth)
		{
			try
			{
				// CreateConnection comes before Authorize, the order used in every method here
				// that calls both.
				WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
				WSObjects.WS_Utils.Authorize(Auth);
				return new WSObjects.WS_Common().getPIPInternalURL();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same CreateConnection then Authorize sequence as the getter; the write is not gated by a
		/// named right.
		/// </summary>
		[WebMethod(Description = "Sets the internal URL of the Public API.")]
		public void setPIPInternalURL(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex URL)
		{
			try
			{
				WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
				WSObjects.WS_Utils.Authorize(Auth);
				new WSObjects.WS_Common().setPIPInternalURL(Auth, URL);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Uses the same SHOnHoldCodes right as getOnHoldCodeList, but the codes come from WS_Call
		/// and arrive as CodeListData.
		/// </summary>
		[WebMethod(Description="Returns the hold codes that have been updated since the specified time.")]
		public WSObjects.CodeListData getHoldCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHOnHoldCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getHoldCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Call statuses use the general SCCalls right rather than a code-specific one.
		/// </summary>
		[WebMethod(Description="Returns the call status that have been updated since the specified time.")]
		public WSObjects.CodeListData getCallStatusList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getCallStatusList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCIncompleteCodes VIEW; the list comes from WS_Call.
		/// </summary>
		[WebMethod(Description="Returns the incomplete codes that have been updated since the specified time.")]
		public WSObjects.CodeListData getIncompleteCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCIncompleteCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getIncompleteCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCCancelCodes VIEW; the list comes from WS_Call.
		/// </summary>
		[WebMethod(Description="Returns the cancel codes that have been updated since the specified time.")]
		public WSObjects.CodeListData getCancelCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCancelCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getCancelCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Takes no TimeStamp, and VIEW is checked with a null right name.
		/// </summary>
		[WebMethod(Description="Returns the delivery methods.")]
		public WSObjects.CodeListData getDeliveryMethodList(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, null, WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getDeliveryMethodList();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Needs VIEW on SHAgentUnavailableHistory; technician, optional start date and TimeStamp
		/// go to getTechnicianAvailability in signature order.
		/// </summary>
		[WebMethod(Description="Returns the technician availability summary between the specified dates.")]
		public WSObjects.TechnicianAvailabilitySummary getTechnicianAvailability(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Technician, WSObjects.WSTypes.DateTime_ex optStartDate, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHAgentUnavailableHistory", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Call()).getTechnicianAvailability(Technician, optStartDate, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// MTMeterReadings VIEW; the cutoff date goes with the customer to getMeterDueCount, and
		/// the count comes back as Int_ex.
		/// </summary>
		[WebMethod(Description="Returns the meter due count for the specified customer.")]
		public WSObjects.WSTypes.Int_ex getMeterDueCount(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber, WSObjects.WSTypes.DateTime_ex dtBillingCutoffDate)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterReadings", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Meter()).getMeterDueCount(CustomerNumber, dtBillingCutoffDate);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}
		
		/// <summary>
		/// Same inputs as getMeterDueCount, returning the detailed MeterDueSummary instead of a
		/// count.
		/// </summary>
		[WebMethod(Description="Returns the meter due summary for the specified customer.")]
		public WSObjects.MeterDueSummary getMeterDueList(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber, WSObjects.WSTypes.DateTime_ex dtBillingCutoffDate)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterReadings", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Meter()).getMeterDueList(CustomerNumber, dtBillingCutoffDate);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Asks WS_Item for summaries filtered by PhysicalInventorySummaryFilter.StatusOpen; no
		/// other status can be requested through this method.
		/// </summary>
		[WebMethod(Description="Returns the physical inventory with open statuses.")]
		public WSObjects.PhysicalInventorySummary[] getOpenPhysicalInventorySummary(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICPhysInv", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Item()).getPhysicalInventorySummary(WSObjects.PhysicalInventorySummaryFilter.StatusOpen);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on ICPhysInv; Auth.User is passed with the counts to setPhysicalInventoryCounts,
		/// and the method returns nothing.
		/// </summary>
		[WebMethod(Description="Updates the physical counts.")]
		public void setPhysicalInventoryCounts(WSObjects.AuthInfo Auth, WSObjects.PhysicalInventoryCount[] Counts)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICPhysInv", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Item()).setPhysicalInventoryCounts(Auth.User, Counts);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Needs INSERT on both POOrders and SOOrders, then gathers defaults from configuration and
		/// hands everything to WS_ResupplyNotification in one call.
		/// </summary>
		[WebMethod(Description="This function adds a Sales Order and Purchase Order from a resupply notification and returns the POMajor.")]
		public WSObjects.WSTypes.eaCodeType addResupplyNotificationOrders(WSObjects.AuthInfo Auth, WSObjects.ResupplyNotification Notification)
		{
			try
			{
				// Both rights checks run before any configuration is read.
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				// Calls the DropShipDefaultWarehouse and DropShipDefaultBin web methods below as
				// ordinary methods, so they only read AppSettings, with no extra request.
				string dropShipDefaultWarehouse = DropShipDefaultWarehouse(Auth);
				string dropShipDefaultBin = DropShipDefaultBin(Auth);
				// A missing key makes the indexer return null and ToString throw; since this is
				// inside the try, CloseConnection still runs.
				string EachUOMCode = System.Configuration.ConfigurationManager.AppSettings["addResupplyNotification.EachUOMCode"].ToString();
				string InventoryCode = System.Configuration.ConfigurationManager.AppSettings["addResupplyNotification.InventoryCode"].ToString();
				string SalesCode = System.Configuration.ConfigurationManager.AppSettings["addResupplyNotification.SalesCode"].ToString();
				string Category = System.Configuration.ConfigurationManager.AppSettings["addResupplyNotification.Category"].ToString();
				// Only Auth.User reaches the worker, not the whole AuthInfo.
				return new WSObjects.WS_ResupplyNotification().addResupplyNotificationOrders(Notification, Auth.User, dropShipDefaultWarehouse, dropShipDefaultBin, EachUOMCode, InventoryCode, SalesCode, Category);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on POOrders; the receipt is created under Auth.User for the given date, and its
		/// code is returned.
		/// </summary>
		[WebMethod(Description="This function will auto receive a Purchase Order and return the receiptID.")]
		public WSObjects.WSTypes.eaCodeType autoReceivePurchaseOrder(WSObjects.AuthInfo Auth, WSObjects.WSTypes.DateTime_ex Date, WSObjects.WSTypes.eaCodeType PONumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_PurchaseOrder().autoReceivePurchaseOrder(PONumber, Date, Auth.User);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// INSERT on POOrders; Auth.User is passed as the user for the new order.
        /// </summary>
        [WebMethod(Description = "This function will add a Purchase Order with the data supplied.  The return value will contain the new PurchaseOrderID.")]
        public WSObjects.WSTypes.eaCodeType addPurchaseOrder(WSObjects.AuthInfo Auth, WSObjects.PurchaseOrderData PurchaseOrder)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_PurchaseOrder().addPurchaseOrder(PurchaseOrder, Auth.User);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on POOrders; savePurchaseOrder receives the whole PurchaseOrderData and Auth.User.
		/// </summary>
		[WebMethod(Description="This function will save any changes that exist between the Purchase Order data supplied and what is stored in the database.")]
		public WSObjects.WSTypes.eaCodeType savePurchaseOrder(WSObjects.AuthInfo Auth, WSObjects.PurchaseOrderData PurchaseOrder)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return new WSObjects.WS_PurchaseOrder().savePurchaseOrder(PurchaseOrder, Auth.User);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// POOrders VIEW with TimeStamp passed through to getPurchaseOrderList.
		/// </summary>
		[WebMethod(Description="This function will return a list of Purchase Orders.")]
		public WSObjects.PurchaseOrderListData getPurchaseOrderList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getPurchaseOrderList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// The vendor is a plain string, and the worker returns full PurchaseOrderData records
        /// rather than a list type.
        /// </summary>
        [WebMethod(Description = "This function will return a list of open Purchase Orders for the specified vendor.")]
        public WSObjects.PurchaseOrderData[] getPurchaseOrdersByVendor(WSObjects.AuthInfo Auth, String vendor)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_PurchaseOrder().getPurchaseOrdersByVendor(vendor);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// The all flag is passed straight to getPurchaseOrdersReceivableByVendor along with the
        /// vendor string.
        /// </summary>
        [WebMethod(Description = "This function will return a list of receivable Purchase Orders for the specified vendor.")]
        public WSObjects.PurchaseOrderData[] getPurchaseOrdersReceivableByVendor(WSObjects.AuthInfo Auth, String vendor, bool all)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_PurchaseOrder().getPurchaseOrdersReceivableByVendor(vendor, all);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

		/// <summary>
		/// Takes a sales order number and returns the related purchase orders as
		/// PurchaseOrderListData.
		/// </summary>
		[WebMethod(Description="This function will return a list of Purchase Orders related to the specified Sales Order.")]
		public WSObjects.PurchaseOrderListData getPurchaseOrderListForSalesOrder(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SONumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getPurchaseOrderListForSalesOrder(SONumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Single purchase order by eaCodeType under POOrders VIEW.
		/// </summary>
		[WebMethod(Description="This function will return the specified Purchase Order data.")]
		public WSObjects.PurchaseOrderData getPurchaseOrder(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType PurchaseOrderNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getPurchaseOrder(PurchaseOrderNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Returns only the ship via code as a String_ex, not the whole order.
		/// </summary>
		[WebMethod(Description="This function will return the specified Purchase Order data.")]
		public WSObjects.WSTypes.String_ex getPurchaseOrderShipViaCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType PurchaseOrderNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getPurchaseOrderShipViaCode(PurchaseOrderNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// Same input as getPurchaseOrder, but getPurchaseOrders returns an array.
        /// </summary>
        [WebMethod(Description = "This function will return the specified Purchase Order(s) data.")]
        public WSObjects.PurchaseOrderData[] getPurchaseOrders(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType PurchaseOrderNumber)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_PurchaseOrder().getPurchaseOrders(PurchaseOrderNumber);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// getLatestPurchaseOrderRevisionByPOMajor picks the revision to return for the given
        /// number.
        /// </summary>
        [WebMethod(Description = "This function will return the data for the latest revision of the specified Purchase Order.")]
        public WSObjects.PurchaseOrderData getLatestPurchaseOrderRevisionByPOMajor(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType PurchaseOrderNumber)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_PurchaseOrder().getLatestPurchaseOrderRevisionByPOMajor(PurchaseOrderNumber);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

		/// <summary>
		/// Takes no filter; the rights check uses the lower-case auth parameter.
		/// </summary>
		[WebMethod(Description="This function grabs all Purchase Orders that haven't been shipped yet (Only returns PONumbers and VendorNames).")]
		public WSObjects.PurchaseOrderData[] getPurchaseOrdersAwaitingShipment(WSObjects.AuthInfo auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getPurchaseOrdersAwaitingShipment();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Resolves a bill-to address from a custom property. A vendor-backed property yields a
		/// CustomerData built from vendor fields; any other yields the real customer record. Each
		/// branch checks its own right after the shared ShAttributes check.
		/// </summary>
		[WebMethod(Description="This needs to be provided.")]
		public WSObjects.CustomerData getPurchaseOrderBillToByCustomProperty(WSObjects.AuthInfo Auth, WSObjects.CustomProperty customProperty)
		{
			try
			{
				// The property's IDVal is cast to Int_ex and used as the ID in both branches; Code
				// is marked invalid with an empty value, leaving ID as the only supplied part.
				WSObjects.WSTypes.eaCodeType customerID = new WSObjects.WSTypes.eaCodeType() { ID = (WSObjects.WSTypes.Int_ex)customProperty.IDVal, Code = new WSObjects.WSTypes.String_ex() { Valid = false, Value = "" } };

				// ShAttributes VIEW is checked before the property is classified, whichever branch
				// follows.
				WSObjects.WS_Utils.ValidateRights(Auth, "ShAttributes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);

				WSObjects.WS_Vendor wsVendor = new WSObjects.WS_Vendor();
				// IsVendorByCustomProperty decides which right is checked and which record the ID
				// is looked up in.
				if (wsVendor.IsVendorByCustomProperty(customProperty))
				{
					// Only the vendor branch needs APVendors VIEW.
					WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
					WSObjects.VendorData vendor = wsVendor.getVendor(customerID);
					// Only name and address fields are copied. UseBillToAddress is set valid and
					// false, and Attn valid with a null value, so the client sees both as
					// supplied.
					return
						new WSObjects.CustomerData()
						{
							UseBillToAddress = new WSObjects.WSTypes.Bool_ex() { Valid = true, Value = false },
							Attn = new WSObjects.WSTypes.String_ex() { Valid = true, Value = null },
							CustomerName = vendor.Name,
							Address = vendor.Address,
							City = vendor.City,
							State = vendor.State,
							Zip = vendor.Zip,
							Country = vendor.Country
						};
					
				}
				else
				{
					// Non-vendor properties need ARCustomers VIEW and return the full customer
					// record for the same ID.
					WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
					return new WSObjects.WS_Customer().getCustomer(customerID);
				}

			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on POOrders; the confirmation string goes to updatePOToPlaced as received, even
		/// when empty.
		/// </summary>
		[WebMethod(Description="This function updates the specified PO to show that it was placed, and can take a confirmation number if it's available (if it's not, just leave it empty).")]
		public void updatePOToPlaced(WSObjects.AuthInfo auth, WSObjects.WSTypes.eaCodeType PONumber, string ConfirmationNr)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				new WSObjects.WS_PurchaseOrder().updatePOToPlaced(PONumber, ConfirmationNr);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on POOrders; Remarks is a String_ex, so its Valid flag travels with the value.
		/// </summary>
		[WebMethod(Description="This function sets the remarks field on the specified Purchase Order")]
		public void setPurchaseOrderRemarks(WSObjects.AuthInfo auth, WSObjects.WSTypes.eaCodeType PONumber, WSObjects.WSTypes.String_ex Remarks)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				new WSObjects.WS_PurchaseOrder().setPurchaseOrderRemarks(PONumber, Remarks);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The detail line is chosen by DetailID within PONumber, and Price arrives as a Double_ex.
		/// </summary>
		[WebMethod(Description="This function updates the price of the specified PODetail.")]
		public void setPODetailPrice(WSObjects.AuthInfo auth, WSObjects.WSTypes.eaCodeType PONumber, WSObjects.WSTypes.Int_ex DetailID, WSObjects.WSTypes.Double_ex Price)
		{
			try
			{	
				WSObjects.WS_Utils.ValidateRights(auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				new WSObjects.WS_PurchaseOrder().setPODetailPrice(PONumber, DetailID, Price);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// INSERT on POReceipts covers both receipt and voucher. The finally also calls
        /// ReturnValues.Errors.ClearInstance before closing the connection, on success and failure
        /// alike.
        /// </summary>
        [WebMethod(Description = "This function will add a PO Receipt for the specified Purchase Order.")]
        public WSObjects.PurchaseOrderReceiptAndVoucherData addPurchaseOrderReceiptAndVoucher(WSObjects.AuthInfo Auth, WSObjects.PurchaseOrderReceiptData POReceipt, WSObjects.PurchaseOrderVoucherData POVoucher)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_PurchaseOrder().addPurchaseOrderReceiptAndVoucher(POReceipt, POVoucher, Auth.User);
			}
			finally
			{
				// Runs even after an exception; its Result is discarded here, unlike in the save
				// methods that return it.
				ReturnValues.Errors.ClearInstance();
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same cleanup pattern as addPurchaseOrderReceiptAndVoucher, creating only the receipt.
		/// </summary>
		[WebMethod(Description="This function will add a PO Receipt for the specified Purchase Order.")]
		public WSObjects.PurchaseOrderReceiptData addPurchaseOrderReceipt(WSObjects.AuthInfo Auth, WSObjects.PurchaseOrderReceiptData POReceipt)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_PurchaseOrder().addPurchaseOrderReceipt(POReceipt, Auth.User);
			}
			finally
			{
				ReturnValues.Errors.ClearInstance();
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Voucher creation uses the POReceipts right, the same as receipts, and the same finally
		/// sequence.
		/// </summary>
		[WebMethod(Description="This function will create a PO Voucher for the specified Purchase Order.")]
		public WSObjects.PurchaseOrderVoucherData addPurchaseOrderVoucher(WSObjects.AuthInfo Auth, WSObjects.PurchaseOrderVoucherData POVoucher)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_PurchaseOrder().addPurchaseOrderVoucher(POVoucher, Auth.User);
			}
			finally
			{
				ReturnValues.Errors.ClearInstance();
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on SOOrders; the reply is the SalesOrderData returned by WS_Sales.addSalesOrder.
		/// </summary>
		[WebMethod(Description="This function will add a Sales Order with the data supplied.  The result data from this function will be in the same format as the input parameters and contain the new SalesOrderID in the SalesOrder.SalesOrderNumber.ID field.")]
		public WSObjects.SalesOrderData addSalesOrder(WSObjects.AuthInfo Auth, WSObjects.SalesOrderData SalesOrder)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Sales().addSalesOrder(Auth, SalesOrder);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on ARReceipts; WS_Accounts.addARReceipt takes the receipt and Auth.
		/// </summary>
		[WebMethod(Description = "After adding Sales Order, call this routine to add a receipt")]
		public WSObjects.WSTypes.eaCodeType addARReceipt(WSObjects.AuthInfo Auth, WSObjects.ARReceiptData ARReceipt)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Accounts().addARReceipt(ARReceipt, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// VIEW on ARReceipts; TimeStamp and Auth go to getUnappliedPaymentsReadyToApply.
		/// </summary>
		[WebMethod(Description = "Call this at end of period to get all unapplied payments that are ready to apply")]
		public WSObjects.ARPaymentsToApply getUnappliedPaymentsReadyToApply(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Accounts().getUnappliedPaymentsReadyToApply(TimeStamp, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Applying needs EDIT on ARReceipts; the payment and Auth go to applyARReceiptPayment.
		/// </summary>
		[WebMethod(Description = "Apply unapplied Payment")]
		public WSObjects.WSTypes.eaCodeType applyARReceiptPayment(WSObjects.AuthInfo Auth, WSObjects.ReceiptPayment Payment)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return new WSObjects.WS_Accounts().applyARReceiptPayment(Payment, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Checks EDIT on ARReceipts, the level applyARReceiptPayment needs, not the VIEW level
		/// getUnappliedPaymentsReadyToApply uses.
		/// </summary>
		[WebMethod(Description = "Call this at end of period to get AND apply all unapplied payments that are ready to apply.  This API call combines getUnappliedPaymentsReadyToApply and applyARReceiptPayment into one call")]
		public WSObjects.WSTypes.Bool_ex getAndApplyUnappliedPaymentsReadyToApply(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return new WSObjects.WS_Accounts().getAndApplyUnappliedPaymentsReadyToApply(TimeStamp, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on SOOrders; Auth and the order go to saveSalesOrder, whose SalesOrderData is
		/// returned.
		/// </summary>
		[WebMethod(Description="This function will save any changes that exist between the Sales Order data supplied and what is stored in the database.")]
		public WSObjects.SalesOrderData saveSalesOrder(WSObjects.AuthInfo Auth, WSObjects.SalesOrderData SalesOrder)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return new WSObjects.WS_Sales().saveSalesOrder(Auth, SalesOrder);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOOrders VIEW, then one order by eaCodeType.
		/// </summary>
		[WebMethod(Description="This function will return the details for the Sales Order specified.")]
		public WSObjects.SalesOrderData getSalesOrder(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SalesOrderNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Sales().getSalesOrder(SalesOrderNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOOrders VIEW, with orders changed since TimeStamp.
		/// </summary>
		[WebMethod(Description="Returns the sales order list for sales since the specified time.")]
		public WSObjects.SalesOrderListData getSalesOrderList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Sales().getSalesOrderList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same check as getSalesOrderList; getSalesOrderListUnlinked applies the unlinked filter.
		/// </summary>
		[WebMethod(Description = "Returns the sales order list for unlinked (w/ PO) sales since the specified time.")]
		public WSObjects.SalesOrderListData getSalesOrderListUnlinked(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Sales().getSalesOrderListUnlinked(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on SOShipments; addShipment takes the shipment and Auth.
		/// </summary>
		[WebMethod(Description="This function will add a Shipment record with the data supplied.  The result data from this function will be in the same format as the input parameters and contain the new Shipment and FulFillment values.")]
		public WSObjects.ShipmentData addShipment(WSObjects.AuthInfo Auth, WSObjects.ShipmentData Shipment)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOShipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Shipment().addShipment(Shipment, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Checks INSERT on SOShipments, the same level addShipment uses, before listing a sales
		/// order's shipments.
		/// </summary>
		[WebMethod(Description="Returns all of the shipments for a given Sales Order.")]
		public WSObjects.ShipmentData[] getSOShipment(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SONumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOShipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Shipment().getSOShipments(SONumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICUnits VIEW; the list comes from WS_Common.getUnitList.
		/// </summary>
		[WebMethod(Description="Returns the unit list since the specified time.")]
		public WSObjects.UnitListData getUnitList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICUnits", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getUnitList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICUnits VIEW; one unit by eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the unit data for the specified unit.")]
		public WSObjects.UnitData getUnit(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType UnitCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICUnits", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getUnit(UnitCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on ICUnits; the worker takes the unit, then Auth.
		/// </summary>
		[WebMethod(Description="Inserts a new unit.")]
		public WSObjects.WSTypes.eaCodeType addUnit(WSObjects.AuthInfo Auth, WSObjects.UnitData NewUnit)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICUnits", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Common().addUnit(NewUnit, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// APVendors VIEW; TimeStamp is passed through to getVendorList.
		/// </summary>
		[WebMethod(Description="This function retrieves a list of Vendor Numbers.  If the Timestamp is given then only the Vendor records that have been added or updated since the timestamp will be returned.")]
		public WSObjects.VendorListData getVendorList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Vendor().getVendorList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// APVendors VIEW without the extra true argument that several vendor methods below pass.
		/// </summary>
		[WebMethod(Description="This function retrieves the complete Vendor Data for the Vendor Number Supplied. The input parameter may contain the Vendor ID given in the (ID) field and/or Vendor Number given in the (Code) Field.")]
		public WSObjects.VendorData getVendor(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType VendorNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Vendor().getVendor(VendorNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Passes true as ValidateRights' fourth argument before reading the ship method.
		/// </summary>
		[WebMethod(Description="Returns the default ship method for the specified vendor.")]
		public WSObjects.WSTypes.eaCodeType getVendorShipMethod(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType VendorNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_Vendor().getVendorShipMethod(VendorNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT with true on APVendors; both codes reach setVendorShipMethod.
		/// </summary>
		[WebMethod(Description="Sets the default ship method for the specified vendor. If both ID and Code are invalid, NULL is entered.")]
		public void setVendorShipMethod(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType VendorNumber, WSObjects.WSTypes.eaCodeType ShipMethod)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT, true);
				new WSObjects.WS_Vendor().setVendorShipMethod(VendorNumber, ShipMethod);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The optional vendor name travels as a String_ex with its Valid flag; VIEW is checked
		/// with true.
		/// </summary>
		[WebMethod(Description="This function returns all of the ship methods that have been mapped with Vendor Connector ship via codes, limiting them to a Vendor Connector Vendor Name if supplied.")]
		public WSObjects.VendorMappedShipMethodData[] getMappedShipMethods(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex optVCVendorName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_Vendor().GetMappedShipMethods(optVCVendorName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT with true on APVendors; the whole array is handed to SetMappedShipMethods in one
		/// call.
		/// </summary>
		[WebMethod(Description="This method removes all of the old ship method mappings to the vendor connector ship via codes and adds the passed parameter as the new set, limiting them to a Vendor Connector Vendor Name if supplied.")]
		public void setMappedShipMethods(WSObjects.AuthInfo Auth, WSObjects.VendorMappedShipMethodData[] shipMethods, WSObjects.WSTypes.String_ex optVCVendorName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT, true);
				new WSObjects.WS_Vendor().SetMappedShipMethods(shipMethods, optVCVendorName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The vendor name is a plain string; VIEW is checked with true.
		/// </summary>
		[WebMethod(Description = "This function retrieves a matched vendor based on its Vendor Connector name.")]
		public WSObjects.VendorMappedData getMappedVendor(WSObjects.AuthInfo Auth, String VendorName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_Vendor().GetMappedVendor(VendorName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Checks APVendors VIEW without the true flag that getMappedVendor passes.
		/// </summary>
		[WebMethod(Description = "This function retrieves the list of matched VC/EA vendors")]
		public WSObjects.VendorMappedListData getMatchedVendor(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Vendor().GetMatchedVendors();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on APVendors; returns the VendorData from addVendor.
		/// </summary>
		[WebMethod(Description="This function will add a Vendor with the data supplied.  The result data from this function will be in the same format as the input parameters and contain the new VendorID.")]
		public WSObjects.VendorData addVendor(WSObjects.AuthInfo Auth, WSObjects.VendorData Vendor)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				return new WSObjects.WS_Vendor().addVendor(Vendor, Auth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on APVendors; saveVendor receives only the vendor data, not Auth.
		/// </summary>
		[WebMethod(Description="This function will save any changes that exist between the Vendor data supplied and what is stored in the database.")]
		public WSObjects.WSTypes.eaCodeType saveVendor(WSObjects.AuthInfo Auth, WSObjects.VendorData Vendor)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return new WSObjects.WS_Vendor().saveVendor(Vendor);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT with the true flag; returns nothing.
		/// </summary>
		[WebMethod(Description = "This function will save (or insert) a Vendor Connector / e-a mapped vendor.")]
		public void saveMappedVendor(WSObjects.AuthInfo Auth, WSObjects.VendorMappedData Vendor)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT, true);
				new WSObjects.WS_Vendor().SaveMappedVendor(Vendor);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Takes a VendorMappedListData and saves it through SaveMatchedVendorList, checking EDIT
		/// without the true flag.
		/// </summary>
		[WebMethod(Description = "This function will save any changes that exist between the Vendor data supplied and what is stored in the database.")]
		public void saveMatchedVendor(WSObjects.AuthInfo Auth, WSObjects.VendorMappedListData Vendor)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				new WSObjects.WS_Vendor().SaveMatchedVendorList(Vendor);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// VIEW with true; the name is passed through to getVendorsByName.
		/// </summary>
		[WebMethod(Description="This function retrieves an array of the complete Vendor Data for any Vendor matching the VendorName supplied.")]
		public WSObjects.VendorData[] getVendorsByName(WSObjects.AuthInfo Auth, String VendorName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APVendors", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_Vendor().getVendorsByName(VendorName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// APInvoices VIEW; the vendor and invoice number go to getVoucherExists, whose Bool_ex is
		/// returned.
		/// </summary>
		[WebMethod(Description="This function determines whether or not a voucher with the specified invoice number has already been added.")]
		public WSObjects.WSTypes.Bool_ex getVoucherExists(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType VendorID, WSObjects.WSTypes.String_ex InvoiceNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Accounts().getVoucherExists(VendorID, InvoiceNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Both date bounds are DateTime.MinValue converted to DateTime_ex, the slots
		/// getAPVoucherApplicationsByDate fills from its caller; TransactionType is passed as
		/// received.
		/// </summary>
		[WebMethod(Description="This function will return a list of AP Voucher Applications for a specified Voucher Number.")]
		public WSObjects.VoucherData[] getAPVoucherApplications(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType VoucherNumber, int TransactionType)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				// The conversions use the explicit casts defined on DateTime_ex.
				return new WSObjects.WS_Voucher().getAPVoucherApplications(VoucherNumber, TransactionType, (WSObjects.WSTypes.DateTime_ex)DateTime.MinValue, (WSObjects.WSTypes.DateTime_ex)DateTime.MinValue);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// By-date counterpart of getAPVoucherApplications: it builds a voucher code with no valid
		/// ID and passes it with the date range.
		/// </summary>
		[WebMethod(Description="This function will return a list of AP Voucher Applications for a specified date range.")]
		public WSObjects.VoucherData[] getAPVoucherApplicationsByDate(WSObjects.AuthInfo Auth, WSObjects.WSTypes.DateTime_ex startDate, WSObjects.WSTypes.DateTime_ex endDate)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				WSObjects.WSTypes.eaCodeType All_Vouchers = new WSObjects.WSTypes.eaCodeType();
				// A new Int_ex is assigned to ID and then marked invalid, so no voucher ID is
				// supplied.
				All_Vouchers.ID = new WSObjects.WSTypes.Int_ex();
				All_Vouchers.ID.Valid = false;
				// The value 1 is passed as getAPVoucherApplications' TransactionType under the
				// name Both.
				int Both = 1;

				return new WSObjects.WS_Voucher().getAPVoucherApplications(All_Vouchers, Both, startDate, endDate);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// APInvoices VIEW; the VoucherListData comes from WS_Voucher.getVoucherList for the
		/// TimeStamp.
		/// </summary>
		[WebMethod(Description="This function will return a list of Purchase Orders.")]
		public WSObjects.VoucherListData getVoucherList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "APInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Voucher().getVoucherList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICWarehouses VIEW; the list comes from WS_Common.
		/// </summary>
		[WebMethod(Description="Returns the warehouses that have been updated since the specified time.")]
		public WSObjects.WarehouseListData getWarehouseList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICWarehouses", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getWarehouseList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICWarehouses VIEW; one warehouse by eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the warehouse information for the specified warehouse.")]
		public WSObjects.WarehouseData getWarehouse(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType WarehouseCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICWarehouses", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getWarehouse(WarehouseCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICBins VIEW; bins changed since TimeStamp.
		/// </summary>
		[WebMethod(Description="Returns the bins that have been updated since the specified time.")]
		public WSObjects.BinListData getBinList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICBins", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getBinList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCBillCodes VIEW; one bill code by eaCodeType.
		/// </summary>
		[WebMethod(Description="Return the information for the specified BillCode.")]
		public WSObjects.BillCodeData getBillCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType BillCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCBillCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getBillCode(BillCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCBillCodes VIEW; the list for the TimeStamp.
		/// </summary>
		[WebMethod(Description="Returns the list of BillCodes.")]
		public WSObjects.BillCodeListData getBillCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCBillCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getBillCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICBins VIEW; one bin by eaCodeType.
		/// </summary>
		[WebMethod(Description="Return the bin information for the specified bin.")]
		public WSObjects.BinData getBin(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType BinCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICBins", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getBin(BinCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The signature and the worker share the order TimeStamp then Warehouse.
		/// </summary>
		[WebMethod(Description="Returns the bins that are assigned to specified Warehouse.")]
		public WSObjects.BinListData getBinListForWarehouse(WSObjects.AuthInfo Auth, String TimeStamp, WSObjects.WSTypes.eaCodeType Warehouse)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICBins", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getBinListForWarehouse(TimeStamp, Warehouse);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The list check passes true to ValidateRights, while getShipMethod below does not.
		/// </summary>
		[WebMethod(Description="Returns the shipment methods that have been updated since the specified time.")]
		public WSObjects.ShipMethodListData getShipMethodList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHShipMethods", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW, true);
				return new WSObjects.WS_Common().getShipMethodList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHShipMethods VIEW without the extra flag.
		/// </summary>
		[WebMethod(Description="Returns the shipment method information for the specified shipment method.")]
		public WSObjects.ShipMethodData getShipMethod(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ShipMethodCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHShipMethods", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getShipMethod(ShipMethodCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHTerms VIEW; the list comes from WS_Common.
		/// </summary>
		[WebMethod(Description="Returns the terms that have been updated since the specified time.")]
		public WSObjects.TermListData getTermList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTerms", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTermList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHTerms VIEW; one term by eaCodeType.
		/// </summary>
		[WebMethod(Description="Returns the term information for the specified term code.")]
		public WSObjects.TermData getTerm(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType TermCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTerms", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTerm(TermCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same SHOnHoldCodes right as getHoldCodeList, but the worker is WS_Common and the reply
		/// is OnHoldCodeListData.
		/// </summary>
		[WebMethod(Description="Returns the on hold codes that have been updated since the specified time.")]
		public WSObjects.OnHoldCodeListData getOnHoldCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHOnHoldCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getOnHoldCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHOnHoldCodes VIEW; one code.
		/// </summary>
		[WebMethod(Description="Returns the on hold code information for the specified on hold code.")]
		public WSObjects.OnHoldCodeData getOnHoldCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType OnHoldCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHOnHoldCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getOnHoldCode(OnHoldCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICServiceCodes VIEW; the list for the TimeStamp.
		/// </summary>
		[WebMethod(Description="Returns the service codes that have been updated since the specified timestamp.")]
		public WSObjects.ServiceCodeListData getServiceCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICServiceCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getServiceCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICServiceCodes VIEW; one code.
		/// </summary>
		[WebMethod(Description="Returns the service code information for the specified service code.")]
		public WSObjects.ServiceCodeData getServiceCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ServiceCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICServiceCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getServiceCode(ServiceCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICSalesCodes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the sales codes that have been updated since the specified time.")]
		public WSObjects.SalesCodeListData getSalesCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICSalesCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSalesCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICSalesCodes VIEW; one code.
		/// </summary>
		[WebMethod(Description="Returns the sales code information for the specified sales code.")]
		public WSObjects.SalesCodeData getSalesCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SalesCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICSalesCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSalesCode(SalesCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOOrderTypes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns all sales order types that have been updated since the specified time.")]
		public WSObjects.SalesOrderTypeListData getSalesOrderTypeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrderTypes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSalesOrderTypeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOOrderTypes VIEW; one type.
		/// </summary>
		[WebMethod(Description="Returns the sales order type information for the specified sales order type.")]
		public WSObjects.SalesOrderTypeData getSalesOrderType(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SalesOrderType)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOOrderTypes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSalesOrderType(SalesOrderType);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOStatuses VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns all sales order statuses that have been updated since the specified time.")]
		public WSObjects.SalesOrderStatusListData getSalesOrderStatusList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOStatuses", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSalesOrderStatusList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SOStatuses VIEW; one status.
		/// </summary>
		[WebMethod(Description="Returns the sales order Status information for the specified sales order Status.")]
		public WSObjects.SalesOrderStatusData getSalesOrderStatus(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType SalesOrderStatus)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SOStatuses", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSalesOrderStatus(SalesOrderStatus);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// GLBranches VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns all branches that have been updated since the specified time.")]
		public WSObjects.GLBranchListData getGLBranchList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "GLBranches", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getGLBranchList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// GLBranches VIEW; one branch.
		/// </summary>
		[WebMethod(Description="Returns the GLBranch information for the specified branch.")]
		public WSObjects.GLBranchData getGLBranch(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType BranchCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "GLBranches", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getGLBranch(BranchCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHTaxCodes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the tax codes that have been updated since the specified time.")]
		public WSObjects.TaxCodeListData getTaxCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTaxCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTaxCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHTaxCodes VIEW; one tax code.
		/// </summary>
		[WebMethod(Description="Returns the tax code information for the specified tax code.")]
		public WSObjects.TaxCodeData getTaxCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType TaxCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTaxCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTaxCode(TaxCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// State, County, City and Zip go to getSingleTaxCodeFromSearch with Auth.User appended.
		/// </summary>
		[WebMethod(Description="Returns the single tax code information based on the specified search parameters.")]
		public WSObjects.TaxCodeData getSingleTaxCodeFromSearch(WSObjects.AuthInfo Auth, String State, String County, String City, String Zip)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTaxCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getSingleTaxCodeFromSearch(State, County, City, Zip, Auth.User);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same inputs as getSingleTaxCodeFromSearch, with a list reply.
		/// </summary>
		[WebMethod(Description="Returns the tax codes based on the specified search parameters.")]
		public WSObjects.TaxCodeListData getTaxCodeListFromSearch(WSObjects.AuthInfo Auth, String State, String County, String City, String Zip)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTaxCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTaxCodeListFromSearch(State, County, City, Zip, Auth.User);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Amount is a plain double, and the worker returns the computed tax as a double.
		/// </summary>
		[WebMethod(Description="Returns the tax amount based on the specified search parameters.")]
		public double getTaxAmountFromSearch(WSObjects.AuthInfo Auth, String State, String County, String City, String Zip, double Amount)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTaxCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTaxAmountFromSearch(State, County, City, Zip, Amount, Auth.User);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICInventoryCodes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the inventory codes that have been updated since the specified time.")]
		public WSObjects.InventoryCodeListData getInventoryCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICInventoryCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getInventoryCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICInventoryCodes VIEW; one code.
		/// </summary>
		[WebMethod(Description="Returns the inventory code information based on the specified inventory code.")]
		public WSObjects.InventoryCodeData getInventoryCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType InventoryCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICInventoryCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getInventoryCode(InventoryCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCPriorities VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the priority codes that have been updated since the specified time.")]
		public WSObjects.PriorityListData getPriorityList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCPriorities", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getPriorityList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The SOAP name getPriorityCode maps to WS_Common.getPriority.
		/// </summary>
		[WebMethod(Description="Returns the priority information based on the specified Priority.")]
		public WSObjects.PriorityData getPriorityCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType PriorityCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCPriorities", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getPriority(PriorityCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCTerritories VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the Territory codes that have been updated since the specified time.")]
		public WSObjects.TerritoryListData getTerritoryList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTerritories", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTerritoryList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// getTerritoryCode maps to WS_Common.getTerritory.
		/// </summary>
		[WebMethod(Description="Returns the Territory information based on the specified Territory.")]
		public WSObjects.TerritoryData getTerritoryCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType TerritoryCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTerritories", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTerritory(TerritoryCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICEquipmentCodes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the equipment codes that have been updated since the specified time.")]
		public WSObjects.EquipmentCodeListData getEquipmentCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICEquipmentCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getEquipmentCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICEquipmentCodes VIEW; one code.
		/// </summary>
		[WebMethod(Description="Returns the equipment code information based on the specified equipment code.")]
		public WSObjects.EquipmentCodeData getEquipmentCode(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType EquipmentCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICEquipmentCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getEquipmentCode(EquipmentCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Checks ICItems VIEW rather than an equipment right; TimeStamp is still forwarded to the
		/// worker.
		/// </summary>
		[WebMethod(Description="Returns the equipment tracking configs (TimeStamp is reserved - not used at this time).")]
		public WSObjects.EquipmentTrackingListData getEquipmentTrackingConfigList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getEquipmentTrackingConfigList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICItems VIEW; one tracking config.
		/// </summary>
		[WebMethod(Description="Returns the specified equipment tracking config data.")]
		public WSObjects.EquipmentTrackingConfigData getEquipmentTrackingConfig(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType EquipmentConfig)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getEquipmentTrackingConfig(EquipmentConfig);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICCategories VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the categories that have been updated since the specified time.")]
		public WSObjects.CategoryListData getCategoryList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICCategories", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getCategoryList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICCategories VIEW; one category.
		/// </summary>
		[WebMethod(Description="Returns the category information for the specified category code.")]
		public WSObjects.CategoryData getCategory(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CategoryCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICCategories", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getCategory(CategoryCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICMakes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the makes that have been updated since the specified time.")]
		public WSObjects.MakeListData getMakeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICMakes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getMakeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICMakes VIEW; one make.
		/// </summary>
		[WebMethod(Description="Returns the make information for the specified made code.")]
		public WSObjects.MakeData getMake(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType MakeCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICMakes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getMake(MakeCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// MTMeterSources VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the meter sources that have been updated since the specified time.")]
		public WSObjects.MeterSourceListData getMeterSourceList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterSources", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getMeterSourceList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// MTMeterSources VIEW; one source.
		/// </summary>
		[WebMethod(Description="Returns the meter source information for the specified meter source.")]
		public WSObjects.MeterSourceData getMeterSource(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType MeterSource)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterSources", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getMeterSource(MeterSource);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// MTMeterTypes VIEW; the list.
		/// </summary>
		[WebMethod(Description="This function will return a list of Meter Types.")]
		public WSObjects.MeterTypeListData getMeterTypeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterTypes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getMeterTypeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// MTMeterTypes VIEW; one type.
		/// </summary>
		[WebMethod(Description="This function will return the Meter Data for the specified Meter Type.")]
		public WSObjects.MeterTypeData getMeterType(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType MeterType)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterTypes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getMeterType(MeterType);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICModelCategories VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the list of model categories.")]
		public WSObjects.ModelCategoryListData getModelCategoryList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICModelCategories", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getModelCategoryList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICModels VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the models that have been updated since the specified time.")]
		public WSObjects.ModelListData getModelList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICModels", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getModelList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Both the model and make codes reach WS_Common.getModel.
		/// </summary>
		[WebMethod(Description="Return the model information for the specified model code.")]
		public WSObjects.ModelData getModelByMake(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ModelCode, WSObjects.WSTypes.eaCodeType MakeCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICModels", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getModel(ModelCode, MakeCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Passes a freshly constructed eaCodeType as the make, so this shares WS_Common.getModel
		/// with getModelByMake.
		/// </summary>
		[WebMethod(Description="Return the model information for the specified model code.")]
		public WSObjects.ModelData getModel(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType ModelCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICModels", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getModel(ModelCode, new WSObjects.WSTypes.eaCodeType());
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on ICModels; saving goes through WS_MakeModel rather than WS_Common.
		/// </summary>
		[WebMethod(Description="Updates the information for the specified Model.")]
		public void saveModel(WSObjects.AuthInfo Auth, WSObjects.ModelData Model)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICModels", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				new WSObjects.WS_MakeModel().saveModel(Auth, Model);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Uses the ICItems right though the input is an equipment code; WS_Equipment returns the
		/// related items as ItemDataForSalesOrder.
		/// </summary>
		[WebMethod(Description="Returns the related items for the equipment specified. Related items must be e-info enabled.")]
		public WSObjects.ItemDataForSalesOrder[] getRelatedItemsForEquipment(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType EquipmentCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Equipment().getRelatedItemsForEquipment(EquipmentCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Make and Model are String_ex values with their own Valid flags; the worker returns one
		/// EquipmentData.
		/// </summary>
		[WebMethod(Description="Returns the equipment information from the specified parameters. Make and Model are optional fields.")]
		public WSObjects.EquipmentData getEquipmentFromSerialNumber(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex SerialNumber, WSObjects.WSTypes.String_ex Make, WSObjects.WSTypes.String_ex Model)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Equipment().getEquipmentFromSerialNumber(SerialNumber, Make, Model);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Same inputs as getEquipmentFromSerialNumber, but every match comes back in an
		/// EquipmentListAllData.
		/// </summary>
		[WebMethod(Description="Returns all equipment records matching the information from the specified parameters. Make and Model are optional fields.")]
		public WSObjects.EquipmentListAllData getEquipmentsFromSerialNumber(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex SerialNumber, WSObjects.WSTypes.String_ex optMake, WSObjects.WSTypes.String_ex optModel)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Equipment().getEquipmentsFromSerialNumber(SerialNumber, optMake, optModel);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Takes many serial numbers in one SerialNumberListData and returns one combined result.
		/// </summary>
		[WebMethod(Description="Returns a list of equipments based on the specified list of serial numbers.")]
		public WSObjects.EquipmentListAllData getEquipmentsFromSerialNumbers(WSObjects.AuthInfo Auth, WSObjects.SerialNumberListData SerialNumbers)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Equipment().getEquipmentsFromSerialNumbers(SerialNumbers);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICExpenseCodes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the list of expense codes.")]
		public WSObjects.ExpenseCodeListData getExpenseCodeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICExpenseCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getExpenseCodeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCCalls VIEW; equipment and TimeStamp are passed in the same order.
		/// </summary>
		[WebMethod(Description="Returns the calls for the specified equipment that have been updated since the specified time.")]
		public WSObjects.CallListData getCallListForEquipment(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType EquipmentNumber, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Call().getCallListForEquipment(EquipmentNumber, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Maps to WS_Call.GetCallListForWorkOrder.
		/// </summary>
		[WebMethod(Description="Returns the calls for the specified work order that have been updated since the specified time.")]
		public WSObjects.CallListData getCallListForWorkOrder(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType WorkOrderNumber, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Call().GetCallListForWorkOrder(WorkOrderNumber, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Open calls for equipment go through getOpenListForEquipment, not getOpenList.
		/// </summary>
		[WebMethod(Description="Returns the open calls for the specified equipment that have been updated since the specified time.")]
		public WSObjects.CallListData getOpenCallListForEquipment(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType EquipmentNumber, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Call().getOpenListForEquipment(EquipmentNumber, TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SHTaxCodes VIEW; the reply is whatever text WS_Common.getTaxCalculationMethod returns.
		/// </summary>
		[WebMethod(Description="Canadian Customers: Taxes are first calculated and rounded at the authority level. US Customers: Taxes are first calculated and rounded at the authority level.  These taxes are summed up and compared to the totals times the tax rates.  If there is a difference (because of rounding) the amount is adjusted from the authority with the greatest tax amount.")]
		public String getTaxCalculationMethod(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SHTaxCodes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getTaxCalculationMethod();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT on SCCalls; WS_Call.Assign receives the call and technician, and nothing is
		/// returned.
		/// </summary>
		[WebMethod(Description="Assigns the specified call to the specified technician.")]
		public void setCallTechnician(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallNumber, WSObjects.WSTypes.eaCodeType TechnicianNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Call()).Assign( CallNumber,  TechnicianNumber );
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The dispatch time is passed with the technician to WS_Call.Dispatch.
		/// </summary>
		[WebMethod(Description="Sets the specified call as dispatched to the specified technician.")]
		public void setCallDispatched(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallNumber, WSObjects.WSTypes.eaCodeType TechnicianNumber, WSObjects.WSTypes.DateTime_ex DispatchTime)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Call()).Dispatch(CallNumber, TechnicianNumber, DispatchTime);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Undispatch takes no time argument, unlike Dispatch.
		/// </summary>
		[WebMethod(Description="Sets the specified call as undispatched from the specified technician.")]
		public void setCallUndispatched(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallNumber, WSObjects.WSTypes.eaCodeType TechnicianNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Call()).Undispatch(CallNumber, TechnicianNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Unlike saveEquipment, the Result comes straight from the worker instead of from
		/// ClearInstance.
		/// </summary>
		[WebMethod(Description="Sets the specified call as closed with the option to reschedule.")]
		public ReturnValues.Result setCallClosed(WSObjects.AuthInfo Auth, WSObjects.CallData Call, WSObjects.WSTypes.Bool_ex Reschedule)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				return (new WSObjects.WS_Call()).setCallClosed(Call, Reschedule);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Remarks is created and cleared before the try; the transfer is done by a WS_Utils
		/// instance, not a static call.
		/// </summary>
		[WebMethod(Description="Inserts a new tech-to-tech item transfer between the specified technicians with the specified item and quantity.")]
		public void addTechToTechItemTransfer(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.Double_ex Quantity, WSObjects.WSTypes.eaCodeType FromTechnicianNumber, WSObjects.WSTypes.eaCodeType ToTechnicianNumber)
		{
			WSObjects.WSTypes.String_ex Remarks = new WSObjects.WSTypes.String_ex();
			// Both transfer methods send a cleared String_ex as remarks, since their SOAP
			// signatures take no remarks.
			Remarks.clearValue();

			try
			{
				// INSERT on ICTransfers; the arguments go as item, remarks, quantity, then the
				// source and target technicians.
				WSObjects.WS_Utils.ValidateRights(Auth, "ICTransfers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				(new WSObjects.WS_Utils()).TechToTechItemTransfer(Item, Remarks, Quantity, FromTechnicianNumber, ToTechnicianNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Warehouse-to-technician transfer with the same cleared Remarks; no source warehouse is
		/// taken as a parameter.
		/// </summary>
		[WebMethod(Description="Adds a Whs to tech item transfer to the specified technician.")]
		public void addWhsToTechItemTransfer(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.Double_ex Quantity, WSObjects.WSTypes.eaCodeType ToTechnicianNumber)
		{
			WSObjects.WSTypes.String_ex Remarks = new WSObjects.WSTypes.String_ex();
			Remarks.clearValue();
			
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICTransfers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				(new WSObjects.WS_Utils()).WhsToTechItemTransfer(Item, Remarks, Quantity, ToTechnicianNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ICItems VIEW; the Boolean from ItemExists is the reply.
		/// </summary>
		[WebMethod(Description="Returns true if the specified item exists")]
		public Boolean ExistsItem(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType itemCode)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Item().ItemExists(itemCode);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// ARCustomers VIEW; the bool from CustomerExists is the reply.
		/// </summary>
		[WebMethod(Description="Returns true if the specified customer exists")]
		public bool ExistsCustomer(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Customer().CustomerExists(CustomerNumber);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Reads only the ItemUsageForSalesSetting key and returns it; no WS_Utils call is made, so
		/// there is no connection to close, and a missing key throws NullReferenceException.
		/// </summary>
		[WebMethod(Description="This function will specify how the eautomate customer wants to enter details into Sales Orders.\tIt will return one of two values 'GENERIC' or  'ADDITEM'. GENERIC:\tEach line item on a sales order will use the same Item Number. The description for these Items will be changed to match what is actually being purchased. Use GenericItemForSalesSetting to get the generic Item Number to use in this case.\tADDITEM:\tAll Items will be insterted into eautomate before being added\tto a Sales order if they don't already exist in the e-automate database.")]
		public String itemUsageForSalesSetting(WSObjects.AuthInfo Auth)
		{
			return System.Configuration.ConfigurationManager.AppSettings["ItemUsageForSalesSetting"].ToString();
		}

		/// <summary>
		/// The generic item's number comes from the GenericItemForSalesSetting key, and WS_Item
		/// returns its full ItemData.
		/// </summary>
		[WebMethod(Description="This setting will specify the Item number to be used on Sales Orders placed through the PIP when the function ItemUsageForSalesSetting returns a value of 'GENERIC'")]
		public WSObjects.ItemData genericItemForSalesSetting(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "ICItems", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Item().GenericItemForSalesSetting(System.Configuration.ConfigurationManager.AppSettings["GenericItemForSalesSetting"].ToString());
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}


		/// <summary>
		/// VIEW with a null right name; the SalesOrder.SalesRep key is read inside the try, so
		/// CloseConnection runs even if the key is missing.
		/// </summary>
		[WebMethod(Description="This will return the default sales rep that may br used for Sales Orders.")]
		public WSObjects.SalesRepData defaultSalesRepSetting(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, null, WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Sales().defaultSalesRepSetting(System.Configuration.ConfigurationManager.AppSettings["SalesOrder.SalesRep"].ToString());
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Reads configuration only; addResupplyNotificationOrders calls it directly as an ordinary
		/// method.
		/// </summary>
		[WebMethod(Description="This will return the default Drop Ship warehouse name that may be used for Purchase Orders")]
		public string DropShipDefaultWarehouse(WSObjects.AuthInfo Auth)
		{
			return System.Configuration.ConfigurationManager.AppSettings["DropShipDefaultWarehouse"].ToString();
		}

		/// <summary>
		/// Same as DropShipDefaultWarehouse, reading the DropShipDefaultBin key.
		/// </summary>
		[WebMethod(Description="This will return the default Drop Ship bin name that may be used for Purchase Orders")]
		public string DropShipDefaultBin(WSObjects.AuthInfo Auth)
		{
			return System.Configuration.ConfigurationManager.AppSettings["DropShipDefaultBin"].ToString();
		}

		/// <summary>
		/// POOrders VIEW; the next number comes back as a string.
		/// </summary>
		[WebMethod(Description="This will return the next POMajor value for pending PO submissions")]
		public string getNextPONumber (WSObjects.AuthInfo Auth)
		{
			try
			{	
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getNextPONumber();
									
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Authorize variant that reports the reason. ErrorString is set to "" first because an out
		/// parameter must be assigned on every path. It is then replaced with the exception's full
		/// ToString text if connecting or authorizing throws.
		/// </summary>
		[WebMethod(Description="This will check the specified authorization parameters")]
		public bool Authorize2(WSObjects.AuthInfo Auth, out String ErrorString)
		{
			ErrorString = "";
			try
			{
				// The connection is opened for the company ID before Authorize runs.
				WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
				WSObjects.WS_Utils.Authorize(Auth);
				return true;
			}
			catch (Exception e)
			{				
				// ToString includes the exception type, message and stack trace, not just Message.
				ErrorString = e.ToString();
				return false;
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Any exception from opening the connection or authorizing becomes false, so the reply
		/// does not distinguish a rejected login from an unreachable database.
		/// </summary>
		[WebMethod(Description="This will check the specified authorization parameters")]
		public bool Authorize(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
				WSObjects.WS_Utils.Authorize(Auth);
				return true;
			}
			catch (Exception)
			{				
				return false;
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}			
				
		/// <summary>
		/// EDIT on SCTechnicians; the coordinates are Double_ex values and optInfo a String_ex,
		/// written through WS_Call.
		/// </summary>
		[WebMethod(Description="Sets the specified tech's GPS point.")]
		public void setTechGPSPoint(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType techNumber, WSObjects.WSTypes.Double_ex latitude, WSObjects.WSTypes.Double_ex longitude, WSObjects.WSTypes.String_ex optInfo)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCTechnicians", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT);
				(new WSObjects.WS_Call()).setTechGPSPoint(techNumber, latitude, longitude, optInfo);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCCallTypes VIEW; the list.
		/// </summary>
		[WebMethod(Description="Returns the call types that have been updated since the specified time.")]
		public WSObjects.CallTypeListData getCallTypeList(WSObjects.AuthInfo Auth, String TimeStamp)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCallTypes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getCallTypeList(TimeStamp);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// SCCallTypes VIEW; one call type.
		/// </summary>
		[WebMethod(Description="Returns the call type information for the specified call type.")]
		public WSObjects.CallTypeData getCallType(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CallType)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCallTypes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_Common().getCallType(CallType);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Calls insertPOPMenuLinks with both arguments marked invalid, and, unlike
		/// insertPOPMenuLinks below, without the true argument to ValidateRights.
		/// </summary>
		[WebMethod(Description = "Inserts right-mouse menu links for POP.")]
		public void insertMenuLinks(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				WSObjects.WS_PurchaseOrder ws_po = new WSObjects.WS_PurchaseOrder();
				// Valid false on each String_ex marks the directory and file name as not supplied.
				WSObjects.WSTypes.String_ex Null_POPdir = new WSObjects.WSTypes.String_ex() { Valid = false };
				WSObjects.WSTypes.String_ex Null_Filename = new WSObjects.WSTypes.String_ex() { Valid = false };
				ws_po.insertPOPMenuLinks(Null_POPdir, Null_Filename);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// The caller supplies both values, and ValidateRights gets the true flag.
		/// </summary>
		[WebMethod(Description = "Inserts the right-click menu links for POP and the PO Export Module")]
		public void insertPOPMenuLinks(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex POProcessorDir, WSObjects.WSTypes.String_ex AddInFileName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT, true);
				new WSObjects.WS_PurchaseOrder().insertPOPMenuLinks(POProcessorDir, AddInFileName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// INSERT on SCContracts; only the add-in file name is passed to
		/// WS_Contract.insertMenuLinks.
		/// </summary>
		[WebMethod(Description = "Inserts right-mouse menu links for Contract Uploader.")]
		public void insertContractUploaderMenuLinks(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex AddInFileName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCContracts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
				new WSObjects.WS_Contract().insertMenuLinks(AddInFileName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// Uses SCCalls at VIEW level, with WS_Call.insertMenuLinks doing the insert.
		/// </summary>
		[WebMethod(Description = "Inserts right-mouse menu links for Contract Uploader.")]
		public void insertServiceUploaderMenuLinks(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex AddInFileName)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "SCCalls", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				new WSObjects.WS_Call().insertMenuLinks(AddInFileName);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// POOrders VIEW; the VendorConnectorAuth from WS_Common is returned.
		/// </summary>
		[WebMethod(Description="Returns the URL and Credentials for the Vendor Connector")]
		public WSObjects.VendorConnectorAuth getVendorConnectorAuth(WSObjects.AuthInfo Auth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return (new WSObjects.WS_Common()).getVendorConnectorAuth();
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

		/// <summary>
		/// EDIT with true; Auth is passed along with the new settings.
		/// </summary>
		[WebMethod(Description="Updates the URL and Credentials for the Vendor Connector")]
		public void setVendorConnectorAuth(WSObjects.AuthInfo Auth, WSObjects.VendorConnectorAuth vendorConnectorAuth)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT, true);
				(new WSObjects.WS_Common()).setVendorConnectorAuth(Auth, vendorConnectorAuth);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// Opens the connection and authorizes explicitly before the POOrders VIEW check, then
        /// returns getPartnerConnectorAuth, which uses the same VendorConnectorAuth type.
        /// </summary>
        [WebMethod(Description = "Returns the URL and Credentials for the Partner Connector")]
        public WSObjects.VendorConnectorAuth getPartnerConnectorAuth(WSObjects.AuthInfo Auth)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return (new WSObjects.WS_Common()).getPartnerConnectorAuth();
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Same explicit connect and authorize sequence, then EDIT with true before the settings
        /// are written.
        /// </summary>
        [WebMethod(Description = "Updates the URL and Credentials for the Partner Connector")]
        public void setPartnerConnectorAuth(WSObjects.AuthInfo Auth, WSObjects.VendorConnectorAuth vendorConnectorAuth)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.EDIT, true);
                (new WSObjects.WS_Common()).setPartnerConnectorAuth(Auth,vendorConnectorAuth);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Opens the company connection but calls neither Authorize nor ValidateRights before
        /// reading the server version.
        /// </summary>
        [WebMethod(Description = "Returns the server version.", EnableSession = false)]
        public string getServerVersion(WSObjects.AuthInfo Auth)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                return WSObjects.WS_Utils.GetServerVersion();
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Takes no AuthInfo; the lookup is by database name, and CloseConnection still runs
        /// afterwards.
        /// </summary>
        [WebMethod(Description = "Returns the company name from the DBName version.", EnableSession = false)]
        public string getCompanyIDByDBName(string DBName)
        {
            try
            {
                return WSObjects.WS_Utils.GetCompanyIDByDBName(DBName);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// SentId is an int passed through, so the 1 and 0 codes from the description are applied
        /// by getPurchaseOrderListBySentId.
        /// </summary>
        [WebMethod(Description="This function will return a list of Purchase Orders using time and the sent id. Sent = 1, Unsent = 0")]
        public WSObjects.PurchaseOrderListData getPurchaseOrderListBySentId(WSObjects.AuthInfo Auth, String TimeStamp, int SentId)
		{
			try
			{
				WSObjects.WS_Utils.ValidateRights(Auth, "POOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
				return new WSObjects.WS_PurchaseOrder().getPurchaseOrderListBySentId(TimeStamp, SentId);
			}
			finally
			{
				WSObjects.WS_Utils.CloseConnection();
			}
		}

        /// <summary>
        /// Explicit CreateConnection and Authorize, then INSERT on GLJournals; WS_GL.AddGLJournal
        /// takes the journals and Auth.
        /// </summary>
        [WebMethod(Description = "Post a GLJournal entry. Amount: - If credit, + if debit. If this tag has a valid value it will override the CreditAmount and/or DebitAmount values.")]
        public WSObjects.WSTypes.Bool_ex addGLJournal(WSObjects.AuthInfo Auth, WSObjects.GLJournals GLJournals)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "GLJournals", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                return new WSObjects.WS_GL().AddGLJournal(GLJournals, Auth);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// INSERT on APInvoices after the explicit connect and authorize; AddAPVoucher receives
        /// only the voucher.
        /// </summary>
        [WebMethod(Description = "Post an APVoucher")]
        public WSObjects.WSTypes.eaCodeType AddAPVoucher(WSObjects.AuthInfo Auth, WSObjects.VoucherData voucher)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "APInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                return new WSObjects.WS_Voucher().AddAPVoucher(voucher);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// The memo comes before Auth in this signature; INSERT on ARReceipts is checked before
        /// WS_AR runs.
        /// </summary>
        [WebMethod(Description = "Apply AR credit memo and apply it to a specified AR invoice")]
        public WSObjects.WSTypes.eaCodeType AddARCreditMemoAndApplyToARInvoice(WSObjects.MemoData memoData, WSObjects.AuthInfo Auth)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "ARReceipts", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                return new WSObjects.WS_AR().AddARCreditMemoAndApplyToARInvoice(memoData);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Three VIEW checks, on SOOrders, SOFulFills and ARInvoices, must all pass; if one throws,
        /// the later checks and the query do not run. The start and end times are strings.
        /// </summary>
        [WebMethod(Description = "Get list of Sales Invoices by Sales Order Type")]
        public WSObjects.SalesInvoiceListData getSalesInvoiceListByOrderType(String sOrderType, WSObjects.AuthInfo Auth, string StartTime, string EndTime)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                WSObjects.WS_Utils.ValidateRights(Auth, "SOFulFills", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                WSObjects.WS_Utils.ValidateRights(Auth, "ARInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_Sales().getSalesInvoiceListByOrderType(sOrderType, StartTime, EndTime);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Same three rights as the list method, for one invoice.
        /// </summary>
        [WebMethod(Description = "Get Sales Invoice")]
        public WSObjects.SalesInvoiceData getSalesInvoice(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType InvoiceNumber)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                WSObjects.WS_Utils.ValidateRights(Auth, "SOOrders", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                WSObjects.WS_Utils.ValidateRights(Auth, "SOFulFills", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                WSObjects.WS_Utils.ValidateRights(Auth, "ARInvoices", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_Sales().getSalesInvoice(InvoiceNumber);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Connects and authorizes but checks no named right before looking up the attribute by
        /// name.
        /// </summary>
        [WebMethod(Description = "Gets the ShAttributes for Managed Network (Shockey Monkey/n-able")]
        public WSObjects.WSTypes.eaCodeType getSHAttribute(WSObjects.AuthInfo Auth, string attributeName)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);
                return new WSObjects.WS_Common().getSHAttribute(attributeName);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// INSERT on ICMakes after the explicit connect and authorize; the make's name, description
        /// and Auth go to addMake.
        /// </summary>
        [WebMethod(Description = "Add a Make")]
        public WSObjects.WSTypes.eaCodeType AddMake(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex makeName, WSObjects.WSTypes.String_ex description)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);                
                WSObjects.WS_Utils.ValidateRights(Auth, "ICMakes", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                return new WSObjects.WS_MakeModel().addMake(makeName,description,Auth);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// INSERT on ICModels; each field arrives separately and goes with Auth to addModel.
        /// </summary>
        [WebMethod(Description = "Add a Model")]
        public WSObjects.WSTypes.eaCodeType AddModel(WSObjects.AuthInfo Auth, WSObjects.WSTypes.String_ex modelName, WSObjects.WSTypes.eaCodeType make, WSObjects.WSTypes.String_ex description, WSObjects.WSTypes.eaCodeType modelCategory)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);

                WSObjects.WS_Utils.ValidateRights(Auth, "ICModels", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                return new WSObjects.WS_MakeModel().addModel(modelName, make, description, modelCategory, Auth);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Object-based variant that hands the ModelData and Auth to addModel2.
        /// </summary>
        [WebMethod(Description = "Add a Model (uses the ModelData object)")]
        public WSObjects.WSTypes.eaCodeType AddModel2(WSObjects.AuthInfo Auth, WSObjects.ModelData Model)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);

                WSObjects.WS_Utils.ValidateRights(Auth, "ICModels", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                
				return new WSObjects.WS_MakeModel().addModel2( Auth, Model );
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// INSERT on SCEquipments; AddEquipment takes the EquipmentData and Auth.
        /// </summary>
        [WebMethod(Description = "Add an equipment")]
        public WSObjects.WSTypes.eaCodeType AddEquipment(WSObjects.AuthInfo Auth, WSObjects.EquipmentData eq)
        {
            try
            {
                WSObjects.WS_Utils.CreateConnection(Auth.CompanyID);
                WSObjects.WS_Utils.Authorize(Auth);               
                WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                return new WSObjects.WS_Equipment().AddEquipment(eq, Auth);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// ARCustomers VIEW; the two Bool_ex switches and the name/value pairs go unchanged to
        /// getFMACustomerList.
        /// </summary>
        [WebMethod(Description = "Contoso Internal call that will return a listing of customer accounts.")]
        public WSObjects.FMACustomerList ECIFMACustomerList(WSObjects.AuthInfo Auth, WSObjects.WSTypes.Bool_ex OnlyWithMetersDue, WSObjects.WSTypes.Bool_ex IncludeNewEquipment, WSObjects.NameValuePair[] OptionalParameters)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_Customer().getFMACustomerList(OnlyWithMetersDue, IncludeNewEquipment, OptionalParameters);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// SCEquipments VIEW; one customer's assets with the meters-due switch and optional pairs.
        /// </summary>
        [WebMethod(Description = "Contoso Internal call that will return a listing of customer assets.")]
        public WSObjects.FMAEquipmentList ECIFMAEquipmentList(WSObjects.AuthInfo Auth, WSObjects.WSTypes.eaCodeType CustomerNumber, WSObjects.WSTypes.Bool_ex OnlyWithMetersDue, WSObjects.NameValuePair[] OptionalParameters)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_Equipment().getFMAEquipmentList(CustomerNumber, OnlyWithMetersDue, OptionalParameters);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Builds default inputs: an empty customer code and a meters-due flag set valid and false.
        /// It then converts ModifiedDate to String_ex before calling getFMAEquipmentUpdateList.
        /// </summary>
        [WebMethod(Description = "Contoso Internal call that will return a listing of customer assests that may have been modified since the specified date.")]
        public WSObjects.FMAEquipmentList ECIFMAEquipCustUpdateList(WSObjects.AuthInfo Auth, String ModifiedDate, WSObjects.NameValuePair[] OptionalParameters)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "SCEquipments", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                // A default-constructed eaCodeType stands in the customer slot; the worker decides
                // how an unset code is treated.
                WSObjects.WSTypes.eaCodeType eaCust = new WSObjects.WSTypes.eaCodeType();
                WSObjects.WSTypes.Bool_ex bOnlyWithMetersDue = new WSObjects.WSTypes.Bool_ex();
                // Value false with Valid true sends an explicit "no" rather than an unset flag.
                bOnlyWithMetersDue.Value = false;
                bOnlyWithMetersDue.Valid = true;
                // ModifiedDate is converted by String_ex's explicit cast, not parsed as a date in
                // this method.
                return new WSObjects.WS_Equipment().getFMAEquipmentUpdateList(eaCust, bOnlyWithMetersDue, (WSObjects.WSTypes.String_ex)ModifiedDate, OptionalParameters);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Always answers with an FMAMeterResults: a rights failure gives a fixed error text, any
        /// later exception gives its message, and success gives the worker's results.
        /// </summary>
        [WebMethod(Description = "Contoso Internal call for submitting meter readings from FMAudit.")]
        public WSObjects.FMAMeterResults ECIFMAInsertMeterReadings(WSObjects.AuthInfo Auth, WSObjects.FMAAssetMeterReadings AssetMeterReadings)
        {
            // Created up front so both catch blocks have an object to fill in.
            WSObjects.FMAMeterResults outResults = new WSObjects.FMAMeterResults();
            try
            {
                try
                {
                    // Wrapped on its own so a rights failure is reported separately from a failure
                    // while adding readings.
                    WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterReadings", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                }
                catch
                {
                    // The bare catch ignores which exception occurred, so every rights failure
                    // yields the same description.
                    outResults.Status.setValue("Error");
                    outResults.StatusDescription.setValue("Incompatible API version or authentication error.");
                    // Returning from inside the outer try still runs the outer finally, so the
                    // connection is closed.
                    return outResults;
                }

                // True is passed as the third argument. If the call throws, outResults keeps the
                // object made above, and the outer catch fills it.
                outResults = new WSObjects.WS_Meter().ECIFMAAddReadings(AssetMeterReadings, Auth.User, true);
            }
            catch (Exception exception)
            {
                outResults.Status.setValue("Error");
                // Only the exception's Message reaches the client, not its type or stack trace.
                outResults.StatusDescription.setValue(exception.Message);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
            // Reached after success or after the outer catch; the inner catch returns earlier.
            return outResults;
        }

        /// <summary>
        /// Same structure as ECIFMAInsertMeterReadings, with WS_Equipment.ECIFMAUpdateDevice doing
        /// the work under the MTMeterReadings INSERT right.
        /// </summary>
        [WebMethod(Description = "Contoso Internal call for updating a device record and meter readings from FMAudit.")]
        public WSObjects.FMAMeterResults ECIFMAUpdateDevice(WSObjects.AuthInfo Auth, WSObjects.FMAAssetMeterReadings AssetMeterReadings)
        {
            WSObjects.FMAMeterResults outResults = new WSObjects.FMAMeterResults();
            try
            {
                try
                {
                    WSObjects.WS_Utils.ValidateRights(Auth, "MTMeterReadings", WSObjects.WS_Utils.CO_RIGHTS_ENUM.INSERT);
                }
                catch
                {
                    outResults.Status.setValue("Error");
                    outResults.StatusDescription.setValue("Incompatible API version or authentication error.");
                    return outResults;
                }

                // No flag argument is passed here, unlike in the readings call.
                outResults = new WSObjects.WS_Equipment().ECIFMAUpdateDevice(AssetMeterReadings, Auth.User);
            }
            catch (Exception exception)
            {
                outResults.Status.setValue("Error");
                outResults.StatusDescription.setValue(exception.Message);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
            return outResults;
        }

        /// <summary>
        /// Checks ARCustomers VIEW. Exceptions are not turned into a result object as in the two
        /// methods above, so they reach the caller as SOAP faults after CloseConnection.
        /// </summary>
        [WebMethod(Description = "Contoso Internal call for updating an account record from FMAudit.")]
        public WSObjects.FMACustomerList ECIFMAUpdateAccountAuditDate(WSObjects.AuthInfo Auth, WSObjects.FMAAccountAuditDates AccountAuditDates)
        {
            try
            {
                WSObjects.WS_Utils.ValidateRights(Auth, "ARCustomers", WSObjects.WS_Utils.CO_RIGHTS_ENUM.VIEW);
                return new WSObjects.WS_Customer().ECIFMAUpdateAccounts(Auth, AccountAuditDates);
            }
            finally
            {
                WSObjects.WS_Utils.CloseConnection();
            }
        }
        
    }
}
