// SQL Server stand-in (not SQL Server): writes the TDS response tokens (MS-TDS 2.2.7) into a buffer
// that TdsConnection then sends as packets of the negotiated size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TokenWriter
    {
        public const ushort DoneFinal = 0, DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;

        public readonly MemoryStream Buffer = new MemoryStream();
        readonly BinaryWriter w;
        public string ServerName = "SQLSTANDIN";

        public TokenWriter() { w = new BinaryWriter(Buffer, Encoding.Unicode); }

        static void BVarChar(BinaryWriter b, string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }
        static void USVarChar(BinaryWriter b, string s) { s = s ?? ""; if (s.Length > 32767) s = s.Substring(0, 32767); b.Write((ushort)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token with a USHORT length: the body is built in a scratch writer, then written with its length.</summary>
        void Sized(byte token, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream(); var b = new BinaryWriter(ms);
            body(b); b.Flush();
            w.Write(token); w.Write((ushort)ms.Length); w.Write(ms.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue) => Sized(0xE3, b => { b.Write(type); BVarChar(b, newValue); BVarChar(b, oldValue); });

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue) => Sized(0xE3, b =>
        {
            b.Write(type); b.Write((byte)newValue.Length); b.Write(newValue); b.Write((byte)oldValue.Length); b.Write(oldValue);
        });

        /// <summary>ERROR (severity above 10) or INFO.</summary>
        public void Message(int number, byte state, byte severity, string text, string proc = "", int line = 1) => Sized(severity > 10 ? (byte)0xAA : (byte)0xAB, b =>
        {
            b.Write(number); b.Write(state); b.Write(severity); USVarChar(b, text); BVarChar(b, ServerName); BVarChar(b, proc); b.Write(line);
        });

        public void Message(SqlError e) => Message(e.Number, e.State, e.Severity, e.Message);

        public void LoginAck(string progName, uint tdsVersion) => Sized(0xAD, b =>
        {
            b.Write((byte)1); // SQL_TSQL
            b.Write((byte)(tdsVersion >> 24)); b.Write((byte)(tdsVersion >> 16)); b.Write((byte)(tdsVersion >> 8)); b.Write((byte)tdsVersion);
            BVarChar(b, progName);
            b.Write(new byte[] { 16, 0, 0x10, 0x00 }); // 16.0.4096
        });

        public void DoneToken(byte token, ushort status, ushort curCmd, long count)
        {
            w.Write(token); w.Write(status); w.Write(curCmd); w.Write(count);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        public void ColMetadata(IList<Column> cols, TdsType[] types)
        {
            w.Write((byte)0x81); w.Write((ushort)cols.Count);
            for (int i = 0; i < cols.Count; i++)
            {
                w.Write(0);            // UserType
                w.Write((ushort)0x09); // fNullable, updateable unknown
                types[i].WriteInfo(w);
                string name = cols[i].Name ?? "";
                BVarChar(w, name.Length > 128 ? name.Substring(0, 128) : name);
            }
        }

        public void Row(object[] values, TdsType[] types)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < types.Length; i++) types[i].WriteValue(w, i < values.Length ? values[i] : DBNull.Value);
        }

        public void ReturnValue(int ordinal, string name, TdsType type, object value)
        {
            w.Write((byte)0xAC); w.Write((ushort)ordinal); BVarChar(w, name); w.Write((byte)1);
            w.Write(0); w.Write((ushort)0x01);
            type.WriteInfo(w); type.WriteValue(w, value);
        }

        public void Raw(byte[] data) => w.Write(data);

        public byte[] ToArray() { w.Flush(); return Buffer.ToArray(); }
        public void Clear() { w.Flush(); Buffer.SetLength(0); }
    }
}
