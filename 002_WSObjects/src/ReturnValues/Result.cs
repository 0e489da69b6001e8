/*
 * Collects the outcome of an operation: Result holds an overall flag plus an ordered list of
 * ResultDetail entries, each with a category, an optional code and a message. Adding a warning,
 * error or exception turns the flag false; adding information leaves it unchanged, and MarkSuccess
 * resets both.
 */
using System;

namespace ReturnValues
 {
  public class ResultDetail
   {
   public enum ResultTypeCategory 
         { 
         INFORMATION = -2, 
         WARNING = -1, 
         SUCCESS = 0, 
         FAILURE = 1, 
         FAIL_EXCEPTION = 2 
         }; 
   private ResultTypeCategory _type;
   /// <summary>
   /// Stays 0 unless set through AddWarningCode or AddErrorCode.
   /// </summary>
   private int _code;
   private string _message;

   public void SetType(ResultTypeCategory type)
    {
    _type = type;
    }
   public void SetCode(int code)
    {
    _code = code;
    }
   public void SetMessage(string message)
    {
    _message = message;
    }

   /// <summary>
   /// Converts the category to its underlying integer, so a WARNING detail reads as -1 and
   /// FAIL_EXCEPTION as 2.
   /// </summary>
   public int ResultType
    {
    get { return Convert.ToInt32(_type); }
    set { }
    }

   public int ResultCode
    {
    get { return _code; }
    set { }
    }

   public string ResultString
    {
    get { return _message; }
    set { }
    }
   }

 public class Result
  {
  /// <summary>
  /// Starts true, so a new Result with no details, or with only information entries, reports
  /// success.
  /// </summary>
  private bool _res = true;
  private System.Collections.ArrayList _details = new System.Collections.ArrayList();

  public bool ApiResult
   {
   get 
         { return _res; }
   set { }
   }

  /// <summary>
  /// Copies the list into a new typed array on each read, in insertion order.
  /// </summary>
  public ResultDetail[] Details
   {
   get { return (ResultDetail[])_details.ToArray(typeof(ResultDetail)); }
   set { }
   }

  public void MarkSuccess()
   {
   _res = true;
   _details.Clear();
   }

  public int AddException(string message)
   {
   ResultDetail resultDetail = new ResultDetail();
   resultDetail.SetType(ResultDetail.ResultTypeCategory.FAIL_EXCEPTION); resultDetail.SetMessage(message); 
   // Returns the new entry's zero-based index from ArrayList.Add, e.g. 0 for the first detail
   // after construction or MarkSuccess.
   _res = false; return _details.Add(resultDetail);
   }

  public int AddWarning(string message)
   {
   ResultDetail resultDetail = new ResultDetail();
   resultDetail.SetType(ResultDetail.ResultTypeCategory.WARNING); resultDetail.SetMessage(message); _res = false;
   return _details.Add(resultDetail);
   }

  public int AddInfo(string message)
   {
   ResultDetail resultDetail = new ResultDetail();
   // Information does not touch the flag, so a Result with only AddInfo calls still has ApiResult
   // true.
   resultDetail.SetType(ResultDetail.ResultTypeCategory.INFORMATION); resultDetail.SetMessage(message); return _details.Add(resultDetail);
   }

  public int AddError(string message)
   {
   ResultDetail resultDetail = new ResultDetail();
   resultDetail.SetType(ResultDetail.ResultTypeCategory.FAILURE); resultDetail.SetMessage(message); _res = false;
   return _details.Add(resultDetail);
   }

  public int AddWarningCode(int code, string message)
   {
   ResultDetail resultDetail = new ResultDetail();
   resultDetail.SetType(ResultDetail.ResultTypeCategory.WARNING); resultDetail.SetMessage(message); resultDetail.SetCode(code); _res = false;
   return _details.Add(resultDetail);
   }

  public int AddErrorCode(int code, string message)
   {
   ResultDetail resultDetail = new ResultDetail();
   resultDetail.SetType(ResultDetail.ResultTypeCategory.FAILURE); resultDetail.SetMessage(message); resultDetail.SetCode(code); _res = false;
   return _details.Add(resultDetail);
   }
  }
 }
