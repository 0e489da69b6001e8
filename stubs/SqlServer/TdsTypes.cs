// SQL Server stand-in (not SQL Server): TDS data types — TYPE_INFO and values read from RPC parameters
// and written in COLMETADATA/ROW/RETURNVALUE tokens, mapped to and from the CLR values of Contract.cs.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>One TDS TYPE_INFO.</summary>
    public sealed class TdsType
    {
        public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTim4 = 0x3A, Flt4 = 0x3B,
            Money = 0x3C, DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F, Guid = 0x24, IntN = 0x26, BitN = 0x68,
            DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F, DateN = 0x28, TimeN = 0x29,
            DateTime2N = 0x2A, DateTimeOffsetN = 0x2B, BigVarBin = 0xA5, BigVarChr = 0xA7, BigBinary = 0xAD, BigChar = 0xAF,
            NVarChar = 0xE7, NChar = 0xEF, Text = 0x23, NText = 0x63, Image = 0x22, Xml = 0xF1;

        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        public byte Type; public int Length; public byte Precision, Scale; public byte[] Collation;

        public bool IsPlp => Type == Xml || Length == 0xFFFF && (Type == BigVarBin || Type == BigVarChr || Type == NVarChar);
        bool IsChar => Type == BigVarChr || Type == BigChar || Type == NVarChar || Type == NChar || Type == Text || Type == NText || Type == Xml;
        bool IsUnicode => Type == NVarChar || Type == NChar || Type == NText || Type == Xml;
        bool IsBinary => Type == BigVarBin || Type == BigBinary || Type == Image;

        static readonly System.DateTime Base1900 = new System.DateTime(1900, 1, 1);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The type SQL Server would send for a result column of this CLR type, sized for the values.</summary>
        public static TdsType ForColumn(Type clr, System.Collections.Generic.IEnumerable<object> values)
        {
            if (clr == typeof(int)) return new TdsType { Type = IntN, Length = 4 };
            if (clr == typeof(long)) return new TdsType { Type = IntN, Length = 8 };
            if (clr == typeof(short)) return new TdsType { Type = IntN, Length = 2 };
            if (clr == typeof(byte)) return new TdsType { Type = IntN, Length = 1 };
            if (clr == typeof(bool)) return new TdsType { Type = BitN, Length = 1 };
            if (clr == typeof(double) || clr == typeof(float)) return new TdsType { Type = FltN, Length = 8 };
            if (clr == typeof(System.DateTime)) return new TdsType { Type = DateTimN, Length = 8 };
            if (clr == typeof(System.Guid)) return new TdsType { Type = Guid, Length = 16 };
            if (clr == typeof(decimal))
            {
                // decimal(38, s): s is the largest scale among the values, kept small enough that every value still fits System.Decimal
                int scale = 0, digits = 1;
                foreach (var v in values)
                    if (v != null && !(v is DBNull))
                        try
                        {
                            decimal d = Convert.ToDecimal(v, Inv);
                            scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                            digits = Math.Max(digits, Math.Truncate(Math.Abs(d)).ToString(Inv).Length);
                        }
                        catch (Exception) { }
                return new TdsType { Type = DecimalN, Length = 17, Precision = 38, Scale = (byte)Math.Min(scale, Math.Max(0, 28 - digits)) };
            }
            if (clr == typeof(byte[]))
            {
                bool big = false;
                foreach (var v in values) if (v is byte[] b && b.Length > 8000) big = true;
                return new TdsType { Type = BigVarBin, Length = big ? 0xFFFF : 8000 };
            }
            bool max = false;
            foreach (var v in values) if (v != null && !(v is DBNull) && AsString(v).Length > 4000) max = true;
            return new TdsType { Type = NVarChar, Length = max ? 0xFFFF : 8000, Collation = DefaultCollation };
        }

        /// <summary>The type a value of a given CLR type gets when no client type is known.</summary>
        public static TdsType ForValue(Type clr, object value) => ForColumn(clr ?? (value == null || value is DBNull ? typeof(string) : value.GetType()), new[] { value });

        public Type ClrType
        {
            get
            {
                switch (Type)
                {
                    case Int1: return typeof(byte);
                    case Int2: return typeof(short);
                    case Int4: return typeof(int);
                    case Int8: return typeof(long);
                    case IntN: return Length == 1 ? typeof(byte) : Length == 2 ? typeof(short) : Length == 8 ? typeof(long) : typeof(int);
                    case Bit: case BitN: return typeof(bool);
                    case Flt4: case Flt8: case FltN: return typeof(double);
                    case Money: case Money4: case MoneyN: case DecimalN: case NumericN: return typeof(decimal);
                    case DateTim4: case DateTime: case DateTimN: case DateN: case DateTime2N: case DateTimeOffsetN: return typeof(System.DateTime);
                    case BigVarBin: case BigBinary: case Image: return typeof(byte[]);
                    default: return typeof(string);
                }
            }
        }

        // ---------------------------------------------------------------- reading (client → server)

        public static TdsType Read(byte[] b, ref int p)
        {
            var t = new TdsType { Type = b[p++] };
            switch (t.Type)
            {
                case Null: t.Length = 0; break;
                case Int1: case Bit: t.Length = 1; break;
                case Int2: t.Length = 2; break;
                case Int4: case DateTim4: case Flt4: case Money4: t.Length = 4; break;
                case Money: case DateTime: case Flt8: case Int8: t.Length = 8; break;
                case Guid: case IntN: case BitN: case FltN: case MoneyN: case DateTimN: t.Length = b[p++]; break;
                case DecimalN: case NumericN: case 0x37: case 0x3F: t.Length = b[p++]; t.Precision = b[p++]; t.Scale = b[p++]; t.Type = DecimalN; break;
                case DateN: t.Length = 3; break;
                case TimeN: case DateTime2N: case DateTimeOffsetN: t.Scale = b[p++]; break;
                case BigVarBin: case BigBinary: t.Length = U16(b, ref p); break;
                case BigVarChr: case BigChar: case NVarChar: case NChar:
                    t.Length = U16(b, ref p); t.Collation = new byte[5]; Array.Copy(b, p, t.Collation, 0, 5); p += 5; break;
                case Text: case NText:
                    t.Length = BitConverter.ToInt32(b, p); p += 4; t.Collation = new byte[5]; Array.Copy(b, p, t.Collation, 0, 5); p += 5; break;
                case Image: t.Length = BitConverter.ToInt32(b, p); p += 4; break;
                case Xml:
                    if (b[p++] != 0) { p += 1 + b[p] * 2; p += 1 + b[p] * 2; p += 2 + BitConverter.ToUInt16(b, p) * 2; }
                    break;
                default: throw new SqlError(8009, "The stand-in does not support TDS type 0x" + t.Type.ToString("X2") + " in an RPC parameter.");
            }
            return t;
        }

        public object ReadValue(byte[] b, ref int p)
        {
            if (Type == Null) return DBNull.Value;
            if (IsPlp)
            {
                ulong total = BitConverter.ToUInt64(b, p); p += 8;
                if (total == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                for (int n; (n = BitConverter.ToInt32(b, p)) != 0; p += n) { p += 4; ms.Write(b, p, n); }
                p += 4;
                return Bytes(ms.ToArray());
            }
            if (IsChar || IsBinary)
            {
                int n;
                if (Type == Text || Type == NText || Type == Image) { n = BitConverter.ToInt32(b, p); p += 4; }
                else { n = U16(b, ref p); if (n == 0xFFFF) n = -1; }
                if (n < 0) return DBNull.Value;
                var data = new byte[n]; Array.Copy(b, p, data, 0, n); p += n;
                return Bytes(data);
            }
            int len = Length;
            if (Type == IntN || Type == BitN || Type == FltN || Type == MoneyN || Type == DateTimN || Type == Guid || Type == DecimalN
                || Type == DateN || Type == TimeN || Type == DateTime2N || Type == DateTimeOffsetN)
                len = b[p++];
            if (len == 0) return DBNull.Value;
            int s = p; p += len;
            switch (Type)
            {
                case Int1: case Int2: case Int4: case Int8: case IntN:
                    return len == 1 ? b[s] : len == 2 ? BitConverter.ToInt16(b, s) : len == 4 ? BitConverter.ToInt32(b, s) : (object)BitConverter.ToInt64(b, s);
                case Bit: case BitN: return b[s] != 0;
                case Flt4: case Flt8: case FltN: return len == 4 ? BitConverter.ToSingle(b, s) : BitConverter.ToDouble(b, s);
                case Money: case Money4: case MoneyN:
                    return len == 4 ? BitConverter.ToInt32(b, s) / 10000m : (((long)BitConverter.ToInt32(b, s) << 32) | BitConverter.ToUInt32(b, s + 4)) / 10000m;
                case DateTim4: case DateTime: case DateTimN:
                    if (len == 4) return Base1900.AddDays(BitConverter.ToUInt16(b, s)).AddMinutes(BitConverter.ToUInt16(b, s + 2));
                    return Base1900.AddDays(BitConverter.ToInt32(b, s)).AddTicks((BitConverter.ToUInt32(b, s + 4) * 100000L + 1) / 3);
                case Guid: { var g = new byte[16]; Array.Copy(b, s, g, 0, 16); return new System.Guid(g).ToString().ToUpperInvariant(); }
                case DecimalN:
                    {
                        var mag = new byte[len]; Array.Copy(b, s + 1, mag, 0, len - 1); // trailing 0 keeps it positive
                        var v = new BigInteger(mag);
                        if (v.GetBitLength() > 96) throw new SqlError(8115, "Arithmetic overflow error converting numeric to data type decimal.");
                        var m = v.ToByteArray(); Array.Resize(ref m, 12);
                        return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[s] == 0, Scale);
                    }
                case DateN: return new System.DateTime(0).AddDays(U24(b, s));
                case TimeN: return new TimeSpan(Time(b, s, len)).ToString("c", Inv);
                case DateTime2N: { int tl = len - 3; return new System.DateTime(0).AddDays(U24(b, s + tl)).AddTicks(Time(b, s, tl)); }
                case DateTimeOffsetN:
                    { int tl = len - 5; var utc = new System.DateTime(0).AddDays(U24(b, s + tl)).AddTicks(Time(b, s, tl)); return utc.AddMinutes(BitConverter.ToInt16(b, s + len - 2)); }
            }
            throw new SqlError(8009, "Unsupported TDS type 0x" + Type.ToString("X2"));
        }

        object Bytes(byte[] data)
        {
            if (IsBinary) return data;
            return IsUnicode ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
        }

        long Time(byte[] b, int s, int n)
        {
            long v = 0;
            for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[s + i];
            for (int i = Scale; i < 7; i++) v *= 10;
            return v;
        }

        static int U16(byte[] b, ref int p) { int v = BitConverter.ToUInt16(b, p); p += 2; return v; }
        static int U24(byte[] b, int s) => b[s] | b[s + 1] << 8 | b[s + 2] << 16;

        // ---------------------------------------------------------------- writing (server → client)

        public void WriteInfo(BinaryWriter w)
        {
            w.Write(Type);
            switch (Type)
            {
                case Guid: case IntN: case BitN: case FltN: case MoneyN: case DateTimN: w.Write((byte)Length); break;
                case DecimalN: case NumericN: w.Write((byte)Length); w.Write(Precision); w.Write(Scale); break;
                case TimeN: case DateTime2N: case DateTimeOffsetN: w.Write(Scale); break;
                case BigVarBin: case BigBinary: w.Write((ushort)Length); break;
                case BigVarChr: case BigChar: case NVarChar: case NChar: w.Write((ushort)Length); w.Write(Collation ?? DefaultCollation); break;
                case Xml: w.Write((byte)0); break;
            }
        }

        /// <summary>Whether WriteValue can write this type (what the client may send us back as an output parameter).</summary>
        public bool Writable => Type != Text && Type != NText && Type != Image;

        public void WriteValue(BinaryWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (IsPlp)
            {
                if (isNull) { w.Write(ulong.MaxValue); return; }
                var data = ToBytes(v);
                w.Write((ulong)data.Length);
                if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                w.Write(0);
                return;
            }
            if (IsChar || IsBinary)
            {
                if (isNull) { w.Write((ushort)0xFFFF); return; }
                var data = ToBytes(v);
                w.Write((ushort)data.Length); w.Write(data);
                return;
            }
            bool nullable = Type == IntN || Type == BitN || Type == FltN || Type == MoneyN || Type == DateTimN || Type == Guid
                || Type == DecimalN || Type == NumericN || Type == DateN || Type == TimeN || Type == DateTime2N || Type == DateTimeOffsetN;
            if (isNull)
            {
                if (!nullable) throw new InvalidOperationException("NULL in a fixed-length TDS type");
                w.Write((byte)0); return;
            }
            int len = Length;
            switch (Type)
            {
                case DecimalN: case NumericN:
                    len = Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17; break;
                case DateN: len = 3; break;
                case TimeN: len = TimeLen; break;
                case DateTime2N: len = TimeLen + 3; break;
                case DateTimeOffsetN: len = TimeLen + 5; break;
            }
            if (nullable) w.Write((byte)len);
            switch (Type)
            {
                case Int1: case Int2: case Int4: case Int8: case IntN:
                    long l = ToLong(v);
                    if (len == 1) w.Write((byte)l); else if (len == 2) w.Write((short)l); else if (len == 4) w.Write((int)l); else w.Write(l);
                    break;
                case Bit: case BitN:
                    w.Write((byte)(v is bool bo ? (bo ? 1 : 0) : v is string bs ? (bs == "1" || bs.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : ToLong(v) != 0 ? 1 : 0));
                    break;
                case Flt4: case Flt8: case FltN:
                    double d = Convert.ToDouble(v, Inv);
                    if (len == 4) w.Write((float)d); else w.Write(d);
                    break;
                case Money: case Money4: case MoneyN:
                    long m = (long)Math.Round(Convert.ToDecimal(v, Inv) * 10000m);
                    if (len == 4) w.Write((int)m); else { w.Write((int)(m >> 32)); w.Write((uint)m); }
                    break;
                case DateTim4: case DateTime: case DateTimN:
                    {
                        var dt = ToDateTime(v);
                        int days = (int)(dt.Date - Base1900).TotalDays;
                        if (len == 4) { int min = (int)Math.Round(dt.TimeOfDay.TotalMinutes); w.Write((ushort)days); w.Write((ushort)min); break; }
                        long t300 = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000;
                        if (t300 >= 300L * 86400) { days++; t300 = 0; }
                        w.Write(days); w.Write((uint)t300);
                        break;
                    }
                case Guid: w.Write(v is System.Guid g ? g.ToByteArray() : v is byte[] gb ? gb : System.Guid.Parse(AsString(v)).ToByteArray()); break;
                case DecimalN: case NumericN:
                    {
                        decimal dec = Convert.ToDecimal(v, Inv);
                        if (Scale <= 28) dec = Math.Round(dec, Scale, MidpointRounding.AwayFromZero);
                        int[] bits = decimal.GetBits(dec);
                        var mant = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        int sc = (bits[3] >> 16) & 0xFF;
                        mant *= BigInteger.Pow(10, Scale - sc);
                        w.Write((byte)(bits[3] < 0 ? 0 : 1));
                        var mb = mant.ToByteArray(); Array.Resize(ref mb, len - 1);
                        w.Write(mb);
                        break;
                    }
                case DateN: WriteDate(w, ToDateTime(v)); break;
                case TimeN: WriteTime(w, v is TimeSpan ts ? ts.Ticks : v is string tstr ? TimeSpan.Parse(tstr, Inv).Ticks : ToDateTime(v).TimeOfDay.Ticks); break;
                case DateTime2N: { var dt = ToDateTime(v); WriteTime(w, dt.TimeOfDay.Ticks); WriteDate(w, dt); break; }
                case DateTimeOffsetN: { var dt = ToDateTime(v); WriteTime(w, dt.TimeOfDay.Ticks); WriteDate(w, dt); w.Write((short)0); break; }
                default: throw new InvalidOperationException("Cannot write TDS type 0x" + Type.ToString("X2"));
            }
        }

        int TimeLen => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;

        void WriteTime(BinaryWriter w, long ticks)
        {
            for (int i = Scale; i < 7; i++) ticks /= 10;
            for (int i = 0; i < TimeLen; i++) { w.Write((byte)ticks); ticks >>= 8; }
        }

        static void WriteDate(BinaryWriter w, System.DateTime dt)
        {
            int days = (int)(dt.Ticks / TimeSpan.TicksPerDay);
            w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16));
        }

        byte[] ToBytes(object v)
        {
            if (IsBinary) return v is byte[] bytes ? bytes : v is System.Guid g ? g.ToByteArray() : Encoding.UTF8.GetBytes(AsString(v));
            string s = AsString(v);
            return IsUnicode ? Encoding.Unicode.GetBytes(s) : Encoding.Latin1.GetBytes(s);
        }

        static long ToLong(object v)
        {
            if (v is bool b) return b ? 1 : 0;
            if (v is string s) return long.Parse(s.Trim(), NumberStyles.Integer, Inv);
            if (v is decimal || v is double || v is float) return (long)Math.Truncate(Convert.ToDecimal(v, Inv));
            return Convert.ToInt64(v, Inv);
        }

        static System.DateTime ToDateTime(object v)
        {
            if (v is System.DateTime dt) return dt;
            if (v is DateTimeOffset dto) return dto.DateTime;
            return System.DateTime.Parse(AsString(v), Inv);
        }

        public static string AsString(object v)
        {
            switch (v)
            {
                case string s: return s;
                case System.DateTime dt: return dt.ToString(dt.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", Inv);
                case bool b: return b ? "1" : "0";
                case byte[] bytes: return "0x" + Convert.ToHexString(bytes);
                case System.Guid g: return g.ToString().ToUpperInvariant();
                case double d: return d.ToString("R", Inv);
                default: return Convert.ToString(v, Inv);
            }
        }
    }
}
