/*
 * Exposes a SOAP web service for a remote operator: file upload, download, delete and listing
 * under the application's directory; SQL script and query execution against a company database;
 * reading and writing settings in a local XML file; and a bulk update of master ID and number
 * columns. The file, script and settings methods first call validateAuth, which throws on a bad
 * code so the rest of the method never runs. Actions are logged by logToXML into the same XML file
 * that holds the update settings. Script text is split into batches at GO separators, and each
 * batch goes through Execute. PIPDirectory and PIPFile form the tree that GetDir returns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Collections.Generic;

using DG.DB;
using WSObjects;

namespace PublicAPI
{
	[WebService(Namespace="http://fenrara.com/WebServices/DGISupport")]
	public class DGISupport : System.Web.Services.WebService
	{
		/// <summary>
		/// Used only by ConnectToServer and Close. Execute runs its commands on
		/// Connection.InternalConnection(), not on this connection.
		/// </summary>
		private System.Data.SqlClient.SqlConnection 							_con = new System.Data.SqlClient.SqlConnection();

		public DGISupport()
		{
		}

		#region API Support Methods
		/// <summary>
		/// The API Support Methods are methods which help a web service consumer 
		/// determine if their methods are supported, versions, etc..
		/// </summary>

		[WebMethod]
		public string getAPIVersion()
		{
			// The version of these APIs is the version of the Assembly 
			// that is being run.
			WSObjects.AuthInfo objWSInfo = new WSObjects.AuthInfo();
			// Reports two versions: this service's assembly and the assembly that defines
			// AuthInfo. The AuthInfo instance exists only so its type can locate that second
			// assembly.
			Assembly objAssemblyFromAPI = Assembly.GetAssembly(this.GetType());
			Assembly objAssemblyFromWSObjects = Assembly.GetAssembly(objWSInfo.GetType());
			// Each line starts with a space and ends with "\n", so a caller can show the result as
			// plain text.
			string sReturnVersion = 
				" FenraRa Inc.\n" + 
				" API Version:        " + objAssemblyFromAPI.GetName().Version.ToString() + "\n" +
				" WSObjects Version:  " + objAssemblyFromWSObjects.GetName().Version.ToString() + "\n";

			return sReturnVersion;
		}

		/// <summary>
		/// Decodes AuthCode into a string and passes it to WS_Utils.CreateConnection. It either
		/// returns true or throws, and never returns false, so callers use it as a guard and ignore
		/// its result. The User parameter plays no part in the check.
		/// </summary>
		[WebMethod]
		public bool validateAuth(string User, string AuthCode)
		{
			try
			{
				string	sAuthCode = AuthCode;
				// The key is 2 × year + day × month, read from the server's local clock. A code
				// therefore decodes correctly only on the day it was built for. The day × month
				// part ranges from 1 to 372.
				int		date = (DateTime.Now.Year * 2);
				date += DateTime.Now.Day * DateTime.Now.Month;
				string	sDate = date.ToString();

				// Digits of the key are carried in the code as the character 20 code points
				// higher: '0' is carried as 'D' and '9' as 'M'. Only digits that occur in the
				// key's decimal text are turned back.
				for(int x=0; x<sDate.Length; x++)
					sAuthCode = sAuthCode.Replace((char)(sDate[x]+20), sDate[x]);

				string	sPass = string.Empty;
				int		iDecode = 0;

				// The restored code is read in groups of four characters. A length that is not a
				// multiple of 4, or a group that is not an integer, makes Substring or Convert
				// throw, and the catch turns that into a failure.
				for(int i=0; i<sAuthCode.Length; i+=4)
				{
					string	sTest = sAuthCode.Substring(i, 4);

					// Groups alternate in sign around the key. For a key of 4100, the character
					// 'A' (65) is carried as 4165 in an even position and as 4035 in an odd
					// position.
					if((sPass.Length%2) == 0)
						iDecode = Convert.ToInt32(sTest)-date;
					else
						iDecode = date-Convert.ToInt32(sTest);
				
					 sPass += ((char)iDecode).ToString();
				}

				// A failure inside CreateConnection for the decoded string also counts as a failed
				// authentication.
				WSObjects.WS_Utils.CreateConnection(sPass);
				return true;
			}
			catch (Exception)
			{
				// The cause is discarded, so callers see only this message and cannot tell a
				// malformed code from a failed connection.
				throw (new Exception("Authentication Failed!"));
			}
		}
		#endregion

		#region API Service Methods

		/// <summary>
		/// The methods below are the actual callable methods for the API. The 
		/// API provides security, logging, and helper methods.
		/// </summary>

		[WebMethod]
		public bool PutFile(string Filename, byte[] fileIn, string User, string AuthCode)
		{
			try
			{
				validateAuth(User, AuthCode);

				bool replace = false;
				// Server.MapPath resolves Filename against the requested page's virtual directory.
				// A path with subfolders must already exist, or FileStream throws.
				string sPath = Server.MapPath(Filename);
				// The backup name is the full path plus ".ReplacedOn" plus the sortable "s"
				// timestamp with its colons removed, since colons are not allowed in Windows file
				// names. DeleteReplacedFiles finds backups by this ".ReplacedOn" marker.
				string sReplacedPath = sPath + ".ReplacedOn" + DateTime.Now.ToString("s").Replace(":", "");

				if(File.Exists(sPath)) {
					replace = true;
					// The backup is taken before the overwrite. Two replacements within the same
					// second share one backup name, and the later copy overwrites the earlier one.
					File.Copy(sPath, sReplacedPath, true);
				}
			
				// FileMode.Create truncates an existing file, so the old content survives only in
				// the backup made above.
				System.IO.FileStream outFile = new System.IO.FileStream(sPath, System.IO.FileMode.Create);
				outFile.Write(fileIn, 0, fileIn.Length);
				outFile.Flush();
				outFile.Close();
			
				if(replace) {
					logToXML(User, "ReplacedFile", "Replaced " + Filename + " with a newer version. There was a copy of the older version made at " + sReplacedPath);
				} else {
					logToXML(User, "DownloadedFile", "Downloaded a new file named " + Filename + " from FenraRa.");
				}

				return true;
			}
			catch(Exception e)
			{
				// Every failure, including a failed authentication, is logged before being
				// rethrown.
				logToXML(User, "Error", "Attempt to download a file named " + Filename + " failed. Error: " + e.Message);
				throw e;
			}
		}

		[WebMethod]
		public string[] DeleteReplacedFiles(DateTime DeleteBefore, string User, string AuthCode)
		{
				List<string> deleted;
				string[] s;
			try
			{
				validateAuth(User, AuthCode);
				
				// Searches from the mapped request directory down through all its subdirectories.
				string dirToSearch = Server.MapPath("");
				
				deleted = new List<string>();
				
				s = Directory.GetFiles(dirToSearch, "*.ReplacedOn*", SearchOption.AllDirectories);
				
				for(int itt=0; itt<s.Length;itt++) {
					FileInfo fi = new FileInfo(s[itt]);
					// The cut-off is tested against each file's last write time, not against the
					// timestamp written into its name. Files written exactly at DeleteBefore are
					// kept.
					if(fi.LastWriteTime < DeleteBefore) {
						deleted.Add(fi.FullName);
						fi.Delete();
					}
				}
				
				logToXML(User, "DeleteReplacedFiles", "Removed " + deleted.Count + " replaced files older than " + DeleteBefore.ToString("g") + ".");
				
				// Returns the full paths of the deleted files. If an exception occurs partway,
				// files already deleted stay deleted, but no list is returned.
				s = deleted.ToArray();
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Attempt to delete files replaced before " + DeleteBefore.ToString("g") + " failed. Error: " + e.Message);
				throw e;
			}
				
				return s;
		}

		[WebMethod]
		public bool DeleteFile(string Filename, string User, string AuthCode)
		{
			try
			{
				validateAuth(User, AuthCode);

				string sPath = Server.MapPath(Filename);
				
				// A missing file is reported as false and logged, not thrown. Only I/O or
				// authentication errors reach the catch.
				if(!File.Exists(sPath)) {
					logToXML(User, "NotFoundFile", "No file named " + Filename + " found to delete.");
					return false;
				}

				File.Delete(sPath);
				logToXML(User, "DeletedFile", "Deleted " + Filename + " successfully.");

				return true;
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Attempt to delete a file named " + Filename + " failed. Error: " + e.Message);
				throw e;
			}
		}

		[WebMethod]
		public byte[] GetFile(string Filename, string User, string AuthCode)
		{
			try
			{
				validateAuth(User, AuthCode);

				string sPath = Server.MapPath(Filename);

				// A missing file returns null without a log entry.
				if(!File.Exists(sPath))
					return null;

				byte[] buffer;
				buffer = File.ReadAllBytes(sPath);

				logToXML(User, "GetFile", "Got file " + Filename + " successfully.");

				return buffer;
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Attempted to get file " + Filename + " and failed. Error: " + e.Message);
				throw e;
			}
		}

		[WebMethod]
		public PIPDirectory GetDir(string User, string AuthCode)
		{
			try
			{
				validateAuth(User, AuthCode);
				
				// The root is the mapped request directory. scoutDir fills it in place, together
				// with everything below it.
				PIPDirectory di = new PIPDirectory();

				DirectoryInfo dir = new DirectoryInfo(Server.MapPath(""));
				di.FilePath = dir.FullName;
				
				scoutDir(di);

				return di;
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Attempted to get directories and failed. Error: " + e.Message);
				throw e;
			}
		}
		
		/// <summary>
		/// Walks the directory tree depth-first. Each subdirectory is added to the list before it
		/// is filled recursively, so the tree mirrors the disk at the time of the call. A directory
		/// that cannot be read throws up to GetDir, which logs the error.
		/// </summary>
		private void scoutDir(PIPDirectory dir) {
			DirectoryInfo di = new DirectoryInfo(dir.FilePath);
			
			dir.Name = di.Name;
			dir.CreationTimeUTC = di.CreationTimeUtc;
			dir.LastWriteTimeUTC = di.LastWriteTimeUtc;
				
			List<PIPDirectory> dirs = new List<PIPDirectory>();
			
			foreach(DirectoryInfo fsi in di.GetDirectories()) {
				PIPDirectory t_dir = new PIPDirectory();
				t_dir.FilePath = fsi.FullName;
				dirs.Add(t_dir);
				scoutDir(t_dir);
			}
			
			dir.SubDirectories = dirs.ToArray();

			List<PIPFile> files = new List<PIPFile>();
			
			foreach(FileInfo f in di.GetFiles()) {
				PIPFile t_f = new PIPFile();
				t_f.Name = f.Name;
				t_f.FilePath = f.FullName;
				t_f.CreationTimeUTC = f.CreationTimeUtc;
				t_f.LastWriteTimeUTC = f.LastWriteTimeUtc;
				files.Add(t_f);
			}
			
			dir.Files = files.ToArray();
			
			return;
		}

		/// <summary>
		///  runs SQL Script
		/// </summary>
		/// <param name="Filename">File with SQL scripts to be run</param>
		/// <param name="CompanyID">Company ID</param>
		/// <param name="User">User Name</param>
		/// <param name="AuthCode">Auth Code</param>
		[WebMethod]
		public bool RunScript(string Filename, string CompanyID, string User, string AuthCode)
		{
			// Stays false when the script file is missing. Only exceptions, not a false result,
			// reach the caller as errors.
			bool ret_val = false;
			
			try
			{
				validateAuth(User, AuthCode);
				
				string filenamepath = Server.MapPath(Filename);
				
				if(File.Exists(filenamepath))
				{
					// Runs WS_Utils's script runner, not this class's private RunScriptFromFile.
					// This class's copy is not reached from here.
					ret_val = WS_Utils.runScriptFromFile(filenamepath, CompanyID);
					if( ret_val ) {
						logToXML(User, "SQLScript", "Ran SQL Script " + Filename + " on company " + CompanyID + ".");
					} else {
						logToXML(User, "Information", "SQL Script " + Filename + " execution on company " + CompanyID + " failed.");
					}
				}
				else
				{
					logToXML(User, "Information", "SQLScript " + filenamepath + " does not exist.");
				}
				return(ret_val);
			}
			catch (Exception e)
			{
				logToXML(User, "Error", "Attempted to run SQL Script " + Filename + " on company " + CompanyID + " failed. Error: " + e.Message);
				throw e;
			}
		}

		/// <summary>
		/// Gets data using a SQL query
		/// </summary>
		/// <param name="sql">SQL query</param>
		/// <param name="CompanyID">Company ID</param>
		/// <param name="User">User Name</param>
		/// <param name="AuthCode">Auth Code</param>
		[WebMethod]
		public DataSet GetDSQuery(string sql, string CompanyID, string User, string AuthCode, AuthInfo Auth)
		{
			DataSet ret_value = new DataSet();
			
			try
			{
				validateAuth(User, AuthCode);
				
				// The query text and the Auth object go to WS_Utils unchanged. The connection set
				// up by validateAuth is separate from Auth.
				ret_value = WSObjects.WS_Utils.GetDSfromQuery(sql, CompanyID, Auth);
				
				return ret_value;
			}
			catch (Exception e)
			{
				logToXML(User, "Error", "Attempted to run SQL Query: " + sql + " on company " + CompanyID + " failed. Error: " + e.Message);
				throw e;
			}
		}

		/// <summary>
		/// Helper method used to turn on and off automatic updates.
		/// </summary>
		[WebMethod]
		public void setAutomaticUpdatesMode(string newMode, string User, string AuthCode)
		{	
			try
			{
				validateAuth(User, AuthCode);
				
				// Only these four values are accepted, and they are case-sensitive. An invalid
				// value is logged here and then logged again by the catch below, so it produces
				// two error entries.
				if(newMode != "Automatic" && newMode != "Download" && newMode != "Notify" && newMode != "Off") {
					logToXML(User, "Error", "Automatic Updates Failed. Attempted to set Mode to " + newMode + ".");
					throw new Exception(newMode + " is not a valid Mode for Automatic Updates.");
				} else {
					string oldMode = "";
					
					string ip = this.Context.Request.UserHostAddress;
					string sXMLfile = Server.MapPath("DGISupport.xml");
				
					XmlDocument xDoc = new XmlDocument();
					xDoc.Load(sXMLfile);
					XmlNode subNode = xDoc.SelectSingleNode("//AutomaticUpdates/Mode");
					
					// Mode must hold a text child. An empty Mode element makes ChildNodes[0] null,
					// which throws and is logged by the catch.
					oldMode = subNode.ChildNodes[0].Value;
					
					subNode.ChildNodes[0].Value = newMode;
					
					xDoc.Save(sXMLfile);
					logToXML(User, "Information", "Changed Automatic Update Mode from '" + oldMode + "' to '" + newMode + "'.");
				}
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Automatic Updates Failed. Attempted to set Mode to '" + newMode + "'.");
				throw e;
			}
		}

		/// <summary>
		/// Helper method used to query the current Automatic Updates Mode.
		/// </summary>
		[WebMethod]
		public string getAutomaticUpdatesMode(string User, string AuthCode)
		{
			// There is no try block, so a missing file or node throws without a log entry.
			validateAuth(User, AuthCode);
			
			string sXMLfile = Server.MapPath("DGISupport.xml");
			string MODE = "";

			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(sXMLfile);
			
			MODE = xDoc.SelectSingleNode("//AutomaticUpdates/Mode").ChildNodes[0].Value;
			
			logToXML(User, "Information", User + " requested the Automatic Updates Mode. '" + MODE + "' was returned.");
			
			return MODE;
		}

		/// <summary>
		/// Helper method used to set the email list for replies.
		/// </summary>
		[WebMethod]
		public void setNotifyEmailList(string newNotifyEmailList, string User, string AuthCode)
		{	
			try
			{
				validateAuth(User, AuthCode);
				
				// Unlike the mode setter, any text is accepted, including an empty string.
				string oldNotifyEmailList = "";
				
				string ip = this.Context.Request.UserHostAddress;
				string sXMLfile = Server.MapPath("DGISupport.xml");
			
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXMLfile);
				XmlNode subNode = xDoc.SelectSingleNode("//AutomaticUpdates/NotifyEmailList");
				
				oldNotifyEmailList = subNode.ChildNodes[0].Value;
				
				subNode.ChildNodes[0].Value = newNotifyEmailList;
				
				xDoc.Save(sXMLfile);
				logToXML(User, "Information", "Changed the Automatic Updates Notify Email List from '" + oldNotifyEmailList + "' to '" + newNotifyEmailList + "'.");
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Automatic Updates Failed. Attempted to set the Automatic Updates Notify Email List to '" + newNotifyEmailList + "'.");
				throw e;
			}
		}

		/// <summary>
		/// Helper method used to query the current Automatic Updates Notify Email List.
		/// </summary>
		[WebMethod]
		public string getNotifyEmailList(string User, string AuthCode)
		{
			validateAuth(User, AuthCode);
			
			string sXMLfile = Server.MapPath("DGISupport.xml");
			string NOTIFYEMAILLIST = "";

			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(sXMLfile);
			
			// This reads the same node that setNotifyEmailList writes. The element needs a text
			// child or this line throws.
			NOTIFYEMAILLIST = xDoc.SelectSingleNode("//AutomaticUpdates/NotifyEmailList").ChildNodes[0].Value;
			
			logToXML(User, "Information", User + " requested the Automatic Updates Notify Email List. '" + NOTIFYEMAILLIST + "' was returned.");
			
			return NOTIFYEMAILLIST;
		}

		/// <summary>
		/// Helper method used to set the URL to use for the Public API.
		/// </summary>
		[WebMethod]
		public void setPublicURL(string newPublicUrl, string User, string AuthCode)
		{	
			try
			{
				// Follows the same load, replace and save pattern as the other setters. The
				// PublicURL element must already exist with a text child.
				validateAuth(User, AuthCode);
				
				string oldPublicUrl = "";
				
				string ip = this.Context.Request.UserHostAddress;
				string sXMLfile = Server.MapPath("DGISupport.xml");
			
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXMLfile);
				XmlNode subNode = xDoc.SelectSingleNode("//AutomaticUpdates/PublicURL");
				
				oldPublicUrl = subNode.ChildNodes[0].Value;
				
				subNode.ChildNodes[0].Value = newPublicUrl;
				
				xDoc.Save(sXMLfile);
				logToXML(User, "Information", "Changed the Automatic Updates Public URL from '" + oldPublicUrl + "' to '" + newPublicUrl + "'.");
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Automatic Updates Failed. Attempted to set the Automatic Updates Public URL to '" + newPublicUrl + "'.");
				throw e;
			}
		}

		/// <summary>
		/// Helper method used to query the current Automatic Updates Public URL.
		/// </summary>
		[WebMethod]
		public string getPublicURL(string User, string AuthCode)
		{
			validateAuth(User, AuthCode);
			
			string sXMLfile = Server.MapPath("DGISupport.xml");
			string PUBLICURL = "";

			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(sXMLfile);
			
			// There is no try block, so a missing PublicURL node throws unlogged.
			PUBLICURL = xDoc.SelectSingleNode("//AutomaticUpdates/PublicURL").ChildNodes[0].Value;
			
			logToXML(User, "Information", User + " requested the Automatic Updates Public URL. '" + PUBLICURL + "' was returned.");
			
			return PUBLICURL;
		}

		public void addCompanyToUpdate(string newCompanyToUpdate, string User, string AuthCode)
		{	
		}

		/// <summary>
		/// Helper method used to query the current Automatic Updates Companies to Update.
		/// </summary>
		[WebMethod]
		public string[] getCompaniesToUpdate(string User, string AuthCode)
		{
			try
			{
				validateAuth(User, AuthCode);
				
				string sXMLfile = Server.MapPath("DGISupport.xml");
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXMLfile);
				
				XmlNode subNode = xDoc.SelectSingleNode("//AutomaticUpdates/CompaniesToUpdate");
				
				// Returns one entry for each child node of CompaniesToUpdate, read as that child's
				// first child value. Every child must therefore be an element with text, or the
				// read throws and is logged.
				string[] COMPANIES = new string[subNode.ChildNodes.Count];
				
				for(int i = 0; i < subNode.ChildNodes.Count; i++)
					COMPANIES[i] = subNode.ChildNodes[i].ChildNodes[0].Value;
				
				logToXML(User, "Information", User + " requested the Automatic Updates Companies. '" + string.Join(",", COMPANIES) + "' was returned.");
				
				return COMPANIES;
			}
			catch(Exception e)
			{
				logToXML(User, "Error", "Automatic Updates Failed. Attempted to get the Automatic Updates Companies to Update failed. Error: " + e.Message);
				throw e;
			}
		}
		#endregion
		
		#region Database Interaction
		
		/// <summary>
		/// Builds a SELECT from the column list, the table and an optional WHERE text. For example,
		/// columns {"ItemID", "dbo.ICItems.Name"} with table "ICItems" and an empty clause give
		/// "SELECT [ItemID],[dbo].[ICItems].[Name] FROM [ICItems]".
		/// </summary>
		[WebMethod]
		public DataTable GetInfo(string[] columns, string tableName, string wClause, string reserved, AuthInfo auth)
		{
			DataSet ds = new DataSet();
			DataTable retVal= new DataTable();
			
			// Runs first and also opens and authorizes the company connection through WS_Utils.
			CheckForMasterColumns(auth);
			
			string sqlquery = "SELECT ";
			
			for(int i = 0; i < columns.Length; i++)
			{
				if(i == columns.Length - 1)
					sqlquery += QuoteName(columns[i]);
				else
					sqlquery += QuoteName(columns[i]) + ",";
			}
			
			//a table join is taken as given, a table name is quoted
			sqlquery = sqlquery + " FROM " + (tableName.ToLower().Contains("join") ? tableName : QuoteName(tableName));	
			
			// The WHERE text is appended as given. A null wClause throws here, so callers pass an
			// empty string for no filter.
			if(wClause.Length > 0)
			{
				sqlquery = sqlquery + " WHERE " + wClause;
			}	
			
			ds = queryDB(sqlquery, tableName, auth);
			
			if(ds != null && ds.Tables.Count > 0)
			{
				string newName = "";
				
				//if it's getting a table join, just name table after first found
				if(tableName.ToLower().Contains("join"))
					newName = tableName.Substring(0, tableName.IndexOf(" "));
				else
					newName = tableName;
				
				ds.DataSetName = newName;
				ds.Tables[0].TableName = newName;
			}
			
			return ds.Tables[0];
		}
		
		//a name, or a dotted name such as dbo.APVendors, quoted part by part so that it reads as a name only
		private static string QuoteName(string name)
		{
			// A part already in brackets is stripped and rebracketed, and any inner ']' is
			// doubled, so "a]b" becomes "[a]]b]". A bare "*" is kept as is, so "t.*" becomes
			// "[t].*".
			string[] parts = name.Trim().Split('.');
			for(int i = 0; i < parts.Length; i++)
			{
				if(parts[i] != "*")
					parts[i] = "[" + parts[i].Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]";
			}
			return String.Join(".", parts);
		}
		
		private void CheckForMasterColumns(AuthInfo auth)
		{
			// Only APVendors is checked for MasterNumber. If that column exists, none of the four
			// tables is altered, because all four ALTER statements sit in one BEGIN…END block.
			string sql = "IF  NOT EXISTS (select * From syscolumns where name = 'MasterNumber'  and id = object_id('dbo.APVendors')) BEGIN ALTER TABLE [dbo].[APVendors] ADD [MasterNumber] [varchar] (50) DEFAULT('') COLLATE SQL_Latin1_General_CP1_CI_AS NULL, [MasterID] [int] DEFAULT(0) NULL, [MasterDefault] [bit] NULL  ALTER TABLE [dbo].[ICMakes] ADD [MasterID] [int] DEFAULT(0) NULL, [MasterNumber] [varchar] (50) DEFAULT('') COLLATE SQL_Latin1_General_CP1_CI_AS NULL, [MasterDefault] [bit] NULL  ALTER TABLE [dbo].[ICModels] ADD [MasterID] [int] DEFAULT(0) NULL, [MasterNumber] [varchar] (50) DEFAULT('') COLLATE SQL_Latin1_General_CP1_CI_AS NULL, [MasterDefault] [bit] NULL  ALTER TABLE [dbo].[ICItems] ADD [MasterID] [int] DEFAULT(0) NULL, [MasterNumber] [varchar] (50) DEFAULT('') COLLATE SQL_Latin1_General_CP1_CI_AS NULL, [MasterDefault] [bit] NULL  END";
			DGISupport service = new DGISupport();
			// Opens and authorizes the company connection that later WS_Utils calls rely on.
			// Execute below takes its connection from Connection.InternalConnection().
			WS_Utils.CreateConnection(auth.CompanyID);
			WS_Utils.Authorize(auth);
			
			try
			{
				// Any error is swallowed, so GetInfo continues even if the columns could not be
				// added.
				Execute(sql);
			}
			catch(Exception)
			{
				
			}
		}
		
		/// <summary>
		/// Writes master data back from ds. For each table, it looks up the primary key, then
		/// either inserts missing item pairs into ICItemRelatedItems or updates MasterID and
		/// MasterNumber row by row. It returns an empty string, the no-key message, or the password
		/// message.
		/// </summary>
		[WebMethod]
		public string UpdateInfo(DataSet ds, string reserved, AuthInfo auth)
		{
			string ret_val = "";
			DGISupport service = new DGISupport();
			WS_Utils.CreateConnection(auth.CompanyID);
			WS_Utils.Authorize(auth);
			string MASTERID = "MasterID";
			string MASTERNUMBER = "MasterNumber";
			string ITEMID = "ItemID";
			string RELATEDITEMID = "RelatedItemID";
			string INTERNALPASS = "test";
			
			// The reserved argument must match a fixed internal string. Otherwise no data is
			// touched and only a message is returned.
			if(reserved.Equals(INTERNALPASS))
			{
				//loop through all the tables incomming in dataset ds
				for(int i=0; i<ds.Tables.Count;i++)
				{
					string tablename = ds.Tables[i].TableName;
					//get version for sql server
					int version = GetSQLVersionNumber(auth);
					string query = "";
					
					switch(version)
					{
							//sql server 2000
						case 8:
							// Major version 8 uses sp_pkeys. Every other version reads the sys
							// catalog views. Both return a COLUMN_NAME column.
							query = "EXEC sp_pkeys '" + tablename.Replace("'", "''") + "'";
						break;
							//sql server 2005 and later
						default:
							query = "SELECT sys.columns.name As COLUMN_NAME FROM sys.tables ";
							query += "INNER JOIN sys.columns ON sys.tables.OBJECT_ID = sys.columns.OBJECT_ID ";
							query += "LEFT JOIN sys.indexes ON sys.tables.OBJECT_ID = sys.indexes.OBJECT_ID AND sys.columns.COLUMN_id = sys.indexes.index_id ";
							query += "WHERE sys.tables.name = '" + tablename.Replace("'", "''") + "' AND is_primary_key = 1";
						break;
					}
					
					//they make a dataset with data on the primary key of the specific table incomming
					DataSet keychain = new DataSet();
					
					keychain = WS_Utils.GetDSfromQuery(query, auth.CompanyID, auth);
					
					string keyname = ""; // var for to store the specific name of the primary key of the current table sent in

					
					//dataset should only come back with one td in it.  If it has more or none
					//it's throwing an error.
					if(keychain.Tables[0].Rows.Count == 0)
					{
						// This message is never cleared for later tables. The final result reports
						// the problem if any table in ds had no key found.
						ret_val = "Error - nothing in the dataset so no primary key found or an error in the query";
					}
					else
					{
						//keyname gets the name of the primary key for the specific table being looped here
						keyname = keychain.Tables[0].Rows[0]["COLUMN_NAME"].ToString();
						
						//this if is checking to see if the table is the ICItemRelatedItems table
						//because if it is, the algoritm is different.
						if(tablename == "ICItemRelatedItems")
						{
							
							//ignore this line its for testing purpose
							string[] sss = new string[ds.Tables[i].Columns.Count];
							//go through all the rows in the specific table incomming					
							string itemid ="";
							string relateditemid = "";
							string query2 = "";
							
							for(int j=0; j<ds.Tables[i].Rows.Count; j++)
							{
								//these hold vaious ids
								itemid = ds.Tables[i].Rows[j][ITEMID].ToString();
								relateditemid = ds.Tables[i].Rows[j][RELATEDITEMID].ToString();

								long itemIdValue, relatedItemIdValue;
								// Rows whose ids do not parse as whole numbers are skipped. The
								// parsed values, not the raw text, go into the SQL.
								if(!long.TryParse(itemid, out itemIdValue) || !long.TryParse(relateditemid, out relatedItemIdValue))
									continue;
	
								//query to see if there's a record in the table with
								//the itemid and the relateditemid
								query2 = "SELECT * FROM ICItemRelatedItems WHERE ItemID = " + itemIdValue + " AND RelatedItemID = " + relatedItemIdValue;
								DataSet existingRelatedItems = new DataSet();
								
								//make the dataset to check the results
								existingRelatedItems = WS_Utils.GetDSfromQuery(query2, auth.CompanyID, auth);
								//determine if there is a itemid and related item idd
								if(existingRelatedItems.Tables[0].Rows.Count.ToString().Equals("0"))
								{
									//no row was found so insert a new row into the ICItemsRelated items
									string statement = "INSERT INTO ICItemRelatedItems (ItemID, RelatedItemID, CreatorID, UpdatorID, CreateDate, LastUpdate, Yield) VALUES (";
									// New pairs get fixed creator and updator values, the server's
									// current time, and a Yield of 0.
									statement = statement + itemIdValue + ", " + relatedItemIdValue + ", 'admin', 'admin', getdate(), getdate(), 0)";
									
									//try to insert
									try
									{
										// An insert failure propagates out of UpdateInfo. Later
										// tables are not processed and CloseConnection is not
										// reached.
										Execute(statement);
									}
									catch(Exception e)
									{
										//something went really wrong with the database itself.
										throw e;
									}
								}
							}
						}
						//it's not the ICItemRelatedItems table
						else
						{
							//ignore this line its for testing
							string[] sss = new string[ds.Tables[i].Columns.Count];
							//go down the rows in the specific table		
							for(int j=0; j<ds.Tables[i].Rows.Count; j++)
							{
								long masterIdValue, keyValue;
								// Rows whose MasterID or key value is not a whole number are
								// skipped.
								if(!long.TryParse(ds.Tables[i].Rows[j][MASTERID].ToString(), out masterIdValue) || !long.TryParse(ds.Tables[i].Rows[j][keyname].ToString(), out keyValue))
									continue;

								//for each row, build a query saying give this row in this table
								//these new values
								string statement = "UPDATE " + tablename + " SET MasterID = " + masterIdValue;
								// MasterNumber is the only string value here; its single quotes
								// are doubled so it stays inside the literal.
								statement = statement + ", MasterNumber = '" + ds.Tables[i].Rows[j][MASTERNUMBER].ToString().Replace("'", "''");
								statement = statement + "' WHERE " + keyname + " = " + keyValue;
							
								//try it
								try
								{
									//this just means the one update didn't work but others could have so try the next one
									Execute(statement);
								}
								catch(Exception)
								{
									
								}
							}
						}
					}
				}
				WS_Utils.CloseConnection();
				return ret_val;
			}
			//incorrect internal password
			else
				return "Incorrect internal password.";
		}
		
		private int GetSQLVersionNumber(AuthInfo auth)
		{
			DGISupport service = new DGISupport();
			WS_Utils.CreateConnection(auth.CompanyID);
			WS_Utils.Authorize(auth);
			DataSet dsInfo = new DataSet();
			dsInfo = WS_Utils.GetSQLServerVersion(auth);
			string info = dsInfo.Tables[0].Rows[0]["Version"].ToString();
			// Takes the text before the first "." in the Version value as the major version, so
			// "8.00" gives 8. A value without a dot makes Substring throw.
			return Int32.Parse(info.Substring(0, info.IndexOf(".", 0)));
		}
		#endregion
		
		private DataSet queryDB(string query, string tableName, AuthInfo auth)
		{
			DGISupport service = new DGISupport();
			DataSet tempDs = new DataSet();
			try
			{
				// The plain throw below rethrows the exception with its original stack.
				tempDs = WS_Utils.GetDSfromQuery(query, auth.CompanyID, auth);
			}
			catch(Exception e)
			{
				e.ToString();
				throw;
			}
			
			return tempDs;
		}

		#region Support Methods
		
		/// <summary>
		/// Prepends a LogEntry element to the Log node, so the newest entry comes first. It also
		/// stamps the lastEntry attribute and saves the whole file again. Any failure is swallowed,
		/// so logging never breaks the calling method, but an entry can be lost.
		/// </summary>
		private void logToXML(string user, string action, string text)
		{
			

			try
			{
				string ip = this.Context.Request.UserHostAddress;
				string sXMLfile = Server.MapPath("DGISupport.xml");
		
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXMLfile);
				XmlNode subNode = xDoc.SelectSingleNode("//Log");
				XmlElement tempElement = xDoc.CreateElement("LogEntry");
				tempElement.SetAttribute("date", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
				tempElement.SetAttribute("ipAddress", ip);
				tempElement.SetAttribute("user", user);
				tempElement.SetAttribute("action", action);
				XmlText tempText = xDoc.CreateTextNode(text);
				tempElement.AppendChild(tempText);
				// Requires a Log element that has a lastEntry attribute. Without either, the
				// exception is swallowed before Save and nothing is written.
				subNode.PrependChild(tempElement);
				subNode.Attributes["lastEntry"].Value = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
				xDoc.Save(sXMLfile);
			}
			catch(Exception)
			{}
		}

		/// <summary>
		/// Changes the value of the &lt;add&gt; element with the given key under the first
		/// appSettings element. A missing key gives a null node and throws.
		/// </summary>
		private void SetWebConfigSettings(string key, string val)
		{
			string sWebConfigPath = Server.MapPath("Web.config");
			XmlDocument xDoc = new XmlDocument();
			xDoc.Load (sWebConfigPath);
			XmlNodeList appSettingsNodeChildren = xDoc.GetElementsByTagName("appSettings");
			XmlNodeList appChildren = appSettingsNodeChildren[0].ChildNodes;
			XmlNode node = appSettingsNodeChildren[0].SelectSingleNode("add[@key='" + key + "']");
			node.Attributes["value"].Value = val;	
			xDoc.Save(sWebConfigPath);
		}

		private string GetSql(string Name)
		{
			string sRetVal = "";
			Stream objStream	= null;
			StreamReader objSr	= null;

			try
			{
				// Set up the Assembly
				Assembly objAssm = System.Reflection.Assembly.GetExecutingAssembly();

				// Get Stream 
				objStream = objAssm.GetManifestResourceStream(objAssm.GetName().Name + "." + Name);
		
				// Read File
				objSr = new StreamReader(objStream);
				
				// Get Data
				sRetVal = objSr.ReadToEnd();
			}
			finally
			{
				// Close Streams/Readers
				if(objSr != null)
					objSr.Close();
				if(objStream != null)
					objStream.Close();
			}

			return sRetVal;
		}

		/// <summary>
		/// Reports failure through sErr and a false result instead of throwing. This covers both a
		/// missing resource and a batch that fails.
		/// </summary>
		private bool RunScriptFromResource(string Name, out string sErr)
		{
			try
			{
				Assembly objAssm = System.Reflection.Assembly.GetExecutingAssembly();
				StreamReader objSr = new StreamReader(objAssm.GetManifestResourceStream(objAssm.GetName().Name + "." + Name));
				return OtherRunScriptFromStreamReader(objSr, out sErr);
			}
			catch(Exception e)
			{
				sErr = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Like RunScriptFromResource but reads from a file on disk. An open failure or a batch
		/// failure returns false with the message in sErr.
		/// </summary>
		private bool RunScriptFromFile(string sScriptPath, out string sErr)
		{
			try
			{
				FileStream fileStream = File.OpenRead(sScriptPath);
				StreamReader sReader = new StreamReader(fileStream);

				return OtherRunScriptFromStreamReader(sReader, out sErr);
			}
			catch(Exception e)
			{
				sErr = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Scans the script one character at a time and executes the text gathered so far whenever
		/// it meets a separate GO. Comments and string literals are copied through whole, so a GO
		/// inside them never splits a batch. For example, "SELECT 1\nGO\nSELECT 2" runs "SELECT
		/// 1\n" at the GO and "SELECT 2" at the end.
		/// </summary>
		private bool OtherRunScriptFromStreamReader(StreamReader sr, out string sErr)
		{
			// Only ever set to true, so every comment is kept in the batch text.
			bool bParsingStuffToRun = true;
			// Set to true only just after whitespace, so GO counts as a separator only when
			// whitespace comes before it. GO at the very start of the input is not a separator.
			bool bPossibleGO = false;
			string sScriptBlock = "";
			try
			{
				if(sr != null)
				{
					while(sr.Peek() != -1)
					{
						char cRead = (char)sr.Read();

						if(cRead == '/')
						{
							bPossibleGO = false;
							if(sr.Peek() == '*')
							{
								if(bParsingStuffToRun)
									sScriptBlock += cRead;
								
								do
								{
									do
									{
										cRead = (char)sr.Read();
										if(bParsingStuffToRun)
											sScriptBlock += cRead;
									} while((cRead != '*') && (cRead != '\uffff'));

									cRead = (char)sr.Read();
									if(bParsingStuffToRun)
										sScriptBlock += cRead;
								} while((cRead != '/') && (cRead != '\uffff'));
							}
							else
							{
								sScriptBlock += cRead;
							}
						}
						else if(cRead == '-')
						{
							bPossibleGO = false;
							// A "--" comment is copied through to the end of its line. One
							// following '\r' or '\n' is copied too, so a CRLF ending stays intact.
							if(sr.Peek() == '-')
							{
								if(bParsingStuffToRun)
									sScriptBlock += cRead;

								cRead = (char)sr.Read();
								if(bParsingStuffToRun)
									sScriptBlock += cRead;

								do
								{
									cRead = (char)sr.Read();
									if(bParsingStuffToRun)
										sScriptBlock += cRead;
								} while ((cRead != '\n') && (cRead != '\r') && (cRead != '\0') && (cRead != '\uffff'));

								cRead = (char)sr.Peek();
								if((cRead == '\n') || (cRead == '\r'))
								{
									if(bParsingStuffToRun)
										sScriptBlock += (char)sr.Read();
									else
										sr.Read();
								}
							}
							else
							{
								sScriptBlock += cRead;
							}
						}
						else if(cRead == '\'')
						{
							bPossibleGO = false;
							sScriptBlock += cRead;
							// A literal is copied through to its closing quote. A doubled '' works
							// because the second quote opens another literal straight away.
							while(sr.Peek() != '\'' && sr.Peek() != -1)
							{
								sScriptBlock += (char)sr.Read();
							}
							sScriptBlock += (char)sr.Read();
						}
						else if((cRead == 'g') || (cRead == 'G'))
						{
							if(bPossibleGO)
							{
								char cTemp = cRead;

								bPossibleGO = false;
								cRead = (char)sr.Read();

								if((cRead == 'o') || (cRead == 'O'))
								{
									char cTemp2 = cRead;

									cRead = (char)sr.Read();
									// GO followed by whitespace or NUL ends the batch. That
									// following character is consumed and left out of both
									// batches.
									if((cRead == '\n') || (cRead == '\t') || (cRead == ' ') || (cRead == '\r') || (cRead == '\0'))
									{
										Execute(sScriptBlock);
										sScriptBlock = "";
									}
									else
									{
										// This was not a separator, so the characters consumed
										// while testing are put back in order.
										sScriptBlock += cTemp;
										sScriptBlock += cTemp2;
										sScriptBlock += cRead;
									}
								}
								else
								{
									sScriptBlock += cTemp;
									sScriptBlock += cRead;
								}
							}
							else
							{
								bPossibleGO = false;
								sScriptBlock += cRead;
							}
						}
						else if((cRead == '\n') || (cRead == '\t') || (cRead == ' ') || (cRead == '\r'))
						{
							bPossibleGO = true;
							sScriptBlock += cRead;
						}
						else
						{
							bPossibleGO = false;
							sScriptBlock += cRead;
						}
					}

					// Run Last Query which should end with GO
					if(sScriptBlock.Length > 0)
						Execute(sScriptBlock);
				}
				else
				{
					sErr = "File Could not be opened.";
					return false;
				}
			}
			catch(Exception e)
			{
				// Batches that already ran are not undone. Only the error message reaches the
				// caller.
				sErr = e.Message;
				return false;
			}

			sErr = "";
			return true;
		}

		/// <summary>
		/// Splits a script into batches line by line. A line that is just GO ends the current
		/// batch. Otherwise, the first GO with whitespace on at least one side splits the line: the
		/// text before it joins the batch, and the rest is scanned again without reading a new
		/// line. For example, "SELECT 1" / "GO" / "SELECT 2" runs "SELECT 1" and then "SELECT 2".
		/// </summary>
		private bool RunScriptFromStreamReader(StreamReader sr, out string sErr)
		{
			int iLocalGo = 0;

			String sScriptBlock = "";
			try
			{
				if(sr != null)
				{
					string sLine = sr.ReadLine();

					while(sLine != null)
					{
						// Check for Simple GO At Start
						if(sLine.Trim().ToUpper() == "GO")
						{
							sLine = sr.ReadLine();
							// Setting this to 1 marks a GO as found, so the batch collected so far
							// runs below.
							iLocalGo = 1;
						}
						else
						{
							// Find GO Value
							string strReg = System.Text.RegularExpressions.Regex.Match(sLine, @"\s+GO\s+|GO\s+|\s+GO", RegexOptions.IgnoreCase).Value;
							int iHasGoIndex = System.Text.RegularExpressions.Regex.Match(sLine, @"GO", RegexOptions.IgnoreCase).Index;

							if(strReg.Length > 0)
								iLocalGo = sLine.IndexOf(strReg);
							else
								iLocalGo = -1;

							if(iLocalGo >= 0)
							{
								sScriptBlock += sLine.Substring(0, iLocalGo);
								sLine = sLine.Substring(iLocalGo+strReg.Length);
							}
							else
							{
								sScriptBlock += sLine;
								sLine = sr.ReadLine();
							}
						}

						// Running Scripts
						sScriptBlock = sScriptBlock.Trim();
						// A batch runs only when it is non-empty after trimming and a GO was
						// found. Otherwise a newline is added so the next line does not run into
						// this one.
						if(( sScriptBlock.Length > 0 ) && (iLocalGo >= 0))
						{
							Execute(sScriptBlock);
							sScriptBlock = "";
						}
						else
						{
							sScriptBlock += "\n";
						}
					}

					// Run Last Query which should end with GO
					if(sScriptBlock.Length > 0)
						Execute(sScriptBlock);
				}
				else
				{
					sErr = "File Could not be opened.";
					return false;
				}
			}
			catch(Exception e)
			{
				sErr = e.Message;
				return false;
			}

			sErr = "";
			return true;
		}

		private bool ConnectToServer(string sCompany, string sServer, string sUser, string sPassword)
		{
			// Builds a SQL Server login connection string from the four arguments.
			string sConnect = "Persist Security Info=False;Application Name=DG_PIP;User ID=" + sUser + ";Password=" + sPassword + ";database=" + sCompany + ";server=" + sServer;

			try
			{
				_con.ConnectionString = sConnect;
				// A failure is written to the event log and returned as false instead of being
				// thrown.
				_con.Open();
			}
			catch(Exception e)
			{
				Event(e.Message);
				return false;
			}

			return true;
		}

		private void Close()
		{
			try
			{
				_con.Close();
			}
			catch(Exception e)
			{
				Event(e.Message);
			}
		}

		/// <summary>
		/// Runs one batch as its own command. On failure, it writes the error and the batch text to
		/// the event log, then rethrows to the script runner or caller.
		/// </summary>
		private void Execute(string sScriptBlock)
		{
			SqlCommand objCommand = new SqlCommand();
			
			try
			{
				objCommand.CommandType = CommandType.Text;
				objCommand.CommandText = sScriptBlock;
				
				objCommand.Connection = Connection.InternalConnection();
				objCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				Event(e.Message + "\nScript:\n" + sScriptBlock);
				throw e;
			}
			finally
			{
				// Only the command is disposed. The shared connection from
				// Connection.InternalConnection() is left open for other batches.
				objCommand.Connection = null;
				objCommand.Dispose();
				objCommand = null;
			}
		}
		#endregion
		
		#region Misc. Helper Methods

		private void Event(string sEvent)
		{
			// Writes to the Windows event log under the source "PublicAPI".
			EventLog.WriteEntry("PublicAPI", sEvent);
		}
		#endregion
	}
	
	/// <summary>
	/// A directory node in the tree GetDir returns. Public fields let the web service serialize it.
	/// SubDirectories nests it recursively, and Files lists the files directly inside it.
	/// </summary>
	public class PIPDirectory
	{
		public string 			Name;
		public string			FilePath;
		public DateTime			CreationTimeUTC;
		public DateTime			LastWriteTimeUTC;
		
		public PIPDirectory[]	SubDirectories;
		public PIPFile[]		Files;
	}
	
	/// <summary>
	/// A file entry inside a PIPDirectory. The times are UTC, as read from FileInfo.
	/// </summary>
	public class PIPFile
	{
		public string			Name;
		public string			FilePath;
		public DateTime			CreationTimeUTC;
		public DateTime			LastWriteTimeUTC;
	}
}
