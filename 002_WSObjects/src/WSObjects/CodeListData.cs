/*
 * Holds a timestamped list of code entries, each with a number, an active flag and a description.
 * The entries sit in a private ArrayList that stays null until addDetail or a non-null assignment
 * to Details. Details returns null in that state, and otherwise a new copied array.
 */
using System.Collections;
using WSObjects.WSTypes;

namespace WSObjects
{
    // Class represents a list of code details.
    public class  CodeListData
    {
        public  string  TimeStamp;
        ArrayList _details;

        public  void  clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }
        /// <summary>
        /// Returns the entry's zero-based index; after clearDetails the numbering restarts at 0.
        /// </summary>
        public  int addDetail(CodeListDetail dt)
        {
            if (_details == null) _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }
        public  CodeListDetail[] Details
        {
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (CodeListDetail s in value)
                    {
                        _details.Add(s);
                    }
                }
            }
            get
            {
                if (_details != null)
                {
                    return (CodeListDetail[])_details.ToArray(typeof(CodeListDetail));
                }
                return null;
            }
        }
    }
    public class CodeListDetail
    {
        public eaCodeType Number;
        public Bool_ex Active;
        public String_ex Description;
    }
}
