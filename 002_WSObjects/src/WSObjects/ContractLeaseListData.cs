/*
 * Holds a timestamp and a lazily created list of lease list entries, read and written as a typed
 * array; addDetail creates the list on first use and clearDetails sets it back to null.
 */
using System;
using System.Collections;

namespace WSObjects {
	public class ContractLeaseListData {

		#region public variables

		public string TimeStamp;

		#endregion

		#region private variables

		/// <summary>
		/// Array of Details
		/// </summary>
		private ArrayList _details;

		#endregion

		#region Clear an array
		/// <summary>
		/// "Clears" all the arrays in this class, by destroying the arrays and setting
		/// to null.
		/// </summary>
		public void clearDetails() {
			if (_details != null) {
				_details.Clear();
			}
			_details = null;
		}

		#endregion

		#region Methods to add an element to an array

		public int addDetail(ContractLeaseListDetail dt) {

			if (_details == null) {
				_details = new ArrayList();
			}
			// Returns the new element's index, for example 0 for the first add after a clear.
			return _details.Add(dt);
		}

		#endregion

		#region get/set Methods

		public ContractLeaseListDetail[] Details {
			get {
				// Stays null until a detail is added or a non-null array is assigned; each read
				// builds a new array.
				if (_details != null) {
					return (ContractLeaseListDetail[])_details.ToArray
						(typeof(ContractLeaseListDetail));
				} else {
					return null;
				}
			}
			set {
				clearDetails();
				if (value != null) {
					_details = new ArrayList();
					foreach (ContractLeaseListDetail i in value) {
						_details.Add(i);
					}
				}
			}
		}

		#endregion
	}
}
