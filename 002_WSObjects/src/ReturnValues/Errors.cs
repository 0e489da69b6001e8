/*
 * Keeps one Result per thread in a static Hashtable keyed by the current thread's hash code, so
 * static calls such as AddWarning add to that thread's Result without passing it around. The entry
 * is created on first access and stays until ClearInstance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;

namespace ReturnValues
 {
 public class Errors
  {
  private Errors() { }

  private static System.Collections.Hashtable _ThreadLocalResults = new Hashtable();
  private static Result _Result
   {
   get
    {
    Result results;
    lock (_ThreadLocalResults)
     {
     results = (Result)_ThreadLocalResults[System.Threading.Thread.CurrentThread.GetHashCode()];
     if (results == null)
      {
      results = new Result(); lock (_ThreadLocalResults) { _ThreadLocalResults.Add(System.Threading.Thread.CurrentThread.GetHashCode(), results);
       }
      }
     }
    return results;
    }
   }

  /// <summary>
  /// Reads the Result first, creating an empty one if none exists, then removes the entry so the
  /// next call on this thread starts a new Result.
  /// </summary>
  public static Result ClearInstance()
   {
   Result results = _Result;
   lock (_ThreadLocalResults)
    {
    _ThreadLocalResults.Remove(System.Threading.Thread.CurrentThread.GetHashCode()); }
   return results;
   }

  public static int AddWarning(string message)
   {
   return _Result.AddWarning(message);
   }
  public static int AddInfo(string message)
   {
   return _Result.AddInfo(message);
   }
  public static void MarkSuccess()
   {
   _Result.MarkSuccess();
   }
  public static int AddWarningCode(int code, string message)
   {
   return _Result.AddWarningCode(code, message);
   }
  } // Errors
 }
