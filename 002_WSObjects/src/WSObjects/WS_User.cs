/*
 * Loads user data through SQL queries on CoUsers joined to ShAgents: getList returns every active
 * user, and getUser returns one user's details. Each method that runs a query closes its result
 * set whether or not the query succeeded.
 */
using System;
using System.Linq;
using DG.DB;
using ReturnValues;
using WSObjects;

namespace WSObjects
{
  public class WS_User
  {
    public UserListData getList(string lastTimeStamp)
    {
      UserListData retVal = new UserListData();
      SQLString sql = new SQLString();
      // ISNULL falls back to the user name when the user has no agent row or no preferred name;
      // the user ID is returned under the UserName alias.
      sql.Append("SELECT u.UserID AS UserName, ISNULL(a.PrefFullName, u.UserName) AS PrefName " +
                  "FROM CoUsers u LEFT JOIN ShAgents a ON u.UserID=a.UserID WHERE u.Active=1 ORDER BY u.UserID");
      Results rs;
      if (Connection.ExecuteSQLStringWithRs(sql, out rs))
      {
        while (rs.HasMoreRecords())
        {
          UserListDetail userData = new UserListDetail();
          userData.UserName = rs.NZFieldValueString("UserName");
          userData.Name = rs.NZFieldValueString("PrefName");
          retVal.addDetail(userData);
          rs.MoveNext();
        }
      }
      Connection.CloseResults(rs);

      // The stamp is taken from the current time after the query, whatever the query returned.
      retVal.TimeStamp = WS_Utils.StampFromTime(DateTime.Now);
      return retVal;
    }
    public UserData getUser(WSTypes.eaCodeType userName)
    {
      UserData retVal = new UserData();

      // With an invalid code no query runs and every field of the returned UserData stays null.
      if (userName.Code.Valid)
      {
        SQLString sql = new SQLString("SELECT u.UserID AS UserName, a.FirstName, a.LastName, a.PrefFullName AS PrefName, a.Email, u.Active " +
                "FROM CoUsers u LEFT JOIN ShAgents a ON u.UserID=a.UserID " +
                "WHERE u.UserID=[@UserID]", userName.Code.Value);
        Results rs;
        if (Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          retVal.Username = rs.NZFieldValueString("UserName");
          retVal.FirstName = rs.NZFieldValueString("FirstName");
          retVal.LastName = rs.NZFieldValueString("LastName");
          retVal.PreferredName = rs.NZFieldValueString("PrefName");
          retVal.EmailAddress = rs.NZFieldValueString("Email");
          retVal.Active = rs.NZFieldValueBool("Active");
        }
        Connection.CloseResults(rs);
      }//end if userName valid
      return retVal;
    }
  }
}
