using System;
using System.Data.SqlTypes;

namespace WSObjects.WSTypes {
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct Int_ex {
		private int _value;
		private bool _valid;
		public int Value {
			get {
				if (!_valid) return 0;
				else return _value;
			}
			set {
				_value = value;
				_valid = true;
			}
		}
		public bool Valid {
			get {
				return _valid;
			}
			set {
				_valid = value;
				if (!value)
					_value = 0;
			}
		}

		public static implicit operator int (Int_ex me) {
			if (me.Valid)
				return me._value;
			else
				return 0;
		}
		public static implicit operator Int_ex (int you) {
			Int_ex retval = new Int_ex();
			retval._value = you;
			retval._valid = true;
			return retval;
		}
		public void setValue(int val) {
			_value = val;
			_valid = true;
		}
		public void clearValue() {
			_value = 0;
			_valid = false;
		}
	}
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct String_ex {
		private string _value;
		private bool _valid;
		public string Value {
			get {
				if (!_valid) return "";
				else return _value;
			}
			set {
				_value = value;
				_valid = true;
			}
		}
		public bool Valid {
			get {
				return _valid;
			}
			set {
				_valid = value;
				if (!value)
					_value = "";
			}
		}

		public static implicit operator string (String_ex me) {
			if (me.Valid)
				return me._value;
			else
				return "";
		}
		public static implicit operator String_ex (string you) {
			String_ex retval = new String_ex();
			retval._value = you;
			retval._valid = true;
			return retval;
		}
		public void setValue(string val) {
			_value = val;
			_valid = true;
		}
		public void clearValue() {
			_value = "";
			_valid = false;
		}
	}
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct Double_ex {
		private double _value;
		private bool _valid;
		public double Value {
			get {
				if (!_valid) return 0d;
				else return _value;
			}
			set {
				_value = value;
				_valid = true;
			}
		}
		public bool Valid {
			get {
				return _valid;
			}
			set {
				_valid = value;
				if (!value)
					_value = 0d;
			}
		}

		public static implicit operator double (Double_ex me) {
			if (me._valid)
				return me._value;
			else
				return 0d;
		}
		public static implicit operator Double_ex (double you) {
			Double_ex retval = new Double_ex();
			retval._value = you;
			retval._valid = true;
			return retval;
		}
		public void setValue(double val) {
			_value = val;
			_valid = true;
		}
		public void clearValue() {
			_value = 0d;
			_valid = false;
		}
	}
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct Decimal_ex {
		private decimal _value;
		private bool _valid;
		public decimal Value {
			get {
				if (!_valid) return 0.0M;
				else return _value;
			}
			set {
				_value = value;
				_valid = true;
			}
		}
		public bool Valid {
			get {
				return _valid;
			}
			set {
				_valid = value;
				if (!value)
					_value = 0.0M;
			}
		}

		public static implicit operator decimal (Decimal_ex me) {
			if (me.Valid)
				return me._value;
			else
				return 0.0M;
		}
		public static implicit operator Decimal_ex (decimal you) {
			Decimal_ex retval = new Decimal_ex();
			retval._value = you;
			retval._valid = true;
			return retval;
		}
		public void setValue(decimal val) {
			_value = val;
			_valid = true;
		}
		public void clearValue() {
			_value = 0.0M;
			_valid = false;
		}
	}
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct Bool_ex {
		private bool _value;
		private bool _valid;
		public bool Value {
			get {
				if (!_valid) return false;
				else return _value;
			}
			set {
				_value = value;
				_valid = true;
			}
		}
		public bool Valid {
			get {
				return _valid;
			}
			set {
				_valid = value;
				if (!value)
					_value = false;
			}
		}

		public static implicit operator bool (Bool_ex me) {
			if (me.Valid)
				return me._value;
			else
				return false;
		}
		public static implicit operator Bool_ex (bool you) {
			Bool_ex retval = new Bool_ex();
			retval._value = you;
			retval._valid = true;
			return retval;
		}
		public void setValue(bool val) {
			_value = val;
			_valid = true;
		}
		public void clearValue() {
			_value = false;
			_valid = false;
		}
	}
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct DateTime_ex {
		private String_ex _valueString;
		private DateTime _value;
		private bool _valid;
		public DateTime Value {
			get {
				if (!_valid) return SqlDateTime.MinValue.Value;
				else return _value;
			}
			set {
				if (!_valueString.Valid) {
					if (value <= SqlDateTime.MinValue.Value) {
						_valid = false;
						_value = SqlDateTime.MinValue.Value;
					}
					else {
						_value = value;
						_valid = true;
					}
				}
			}
		}
		public String_ex ValueAsString {
			get {
				String_ex retval = new String_ex();
				retval.setValue(Value.ToString("yyyy-MM-ddTHH:mm:ss.fff" + (TimeZone.CurrentTimeZone.GetUtcOffset(Value).Ticks < 0 ? "" : "+") + TimeZone.CurrentTimeZone.GetUtcOffset(Value).ToString().Substring (0, TimeZone.CurrentTimeZone.GetUtcOffset(Value).ToString().Length -3)));
				return retval;
			}
			set {
				if (value.Valid) {
					_valid = true;
					_valueString.clearValue();
					// oddly enough, even though we're jacking with binary data, we have to declare it ToLocalTime()
					// otherwise it will be recorded with a fractional second value, which apparently Jet truncates when inserting records
					// even though we specify the .fff
					Value = DateTime.Parse(value.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal).ToLocalTime();
				}
				_valueString = value;
			}
		}
		public bool Valid {
			get {
				return _valid;
			}
			set {
				if (!_valueString.Valid) {
					_valid = value;
					if (!value)
						_value = SqlDateTime.MinValue.Value;
				}
			}
		}

		public static implicit operator DateTime (DateTime_ex me) {
			if (me.Valid)
				return me._value;
			else
				return SqlDateTime.MinValue.Value;
		}
		public static implicit operator DateTime_ex (DateTime you) {
			DateTime_ex retval = new DateTime_ex();
			retval._value = you;
			if (retval._value <= SqlDateTime.MinValue.Value) retval._valid = false;
			else retval._valid = true;
			return retval;
		}
		public void setValue(DateTime val) {
			_value = val;
			_valid = true;
		}
		public void clearValue() {
			_value = SqlDateTime.MinValue.Value;
			_valid = false;
		}
	}
	// this class has to be ... well ... bare, because it gets jacked with by the web services infrastructure
	public struct eaCodeType {
		public Int_ex ID;
		public String_ex Code;
		public eaCodeType(string code) {
			Code = new String_ex();
			ID = new Int_ex();
			Code.Value = code;
			Code.Valid = true;
			ID.Value = 0;
			ID.Valid = false;
		}
		public eaCodeType(int id) {
			Code = new String_ex();
			ID = new Int_ex();
			Code.Value = "";
			Code.Valid = false;
			ID.Valid = true;
			ID.Value = id;
		}
		public eaCodeType(string code, int id) {
			Code = new String_ex();
			ID = new Int_ex();
			Code.Valid = true;
			Code.Value = code;
			ID.Valid = true;
			ID.Value = id;
		}
		public bool Valid {
			get { return ID.Valid || Code.Valid; }
		}
		public void clearValue() {
			ID.clearValue();
			Code.clearValue();
		}
	}
	// a SKU's text fields (coverage SKU and its description), read straight from a string
	public class eaSkuType {
		public struct eaStringType {
			public string Value;
			public static explicit operator eaStringType (string you) {
				eaStringType retval = new eaStringType();
				retval.Value = you;
				return retval;
			}
		}
	}
}
