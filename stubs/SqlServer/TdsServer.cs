// SQL Server stand-in (not SQL Server): the TDS listener and one connection's request loop — PRELOGIN,
// LOGIN7, SQLBatch, RPC, transaction-manager requests and attention — handing the SQL to an IEngine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        readonly IEngine engine; readonly int port;
        int nextSpid = 51;

        public TdsServer(IEngine engine, int port) { this.engine = engine; this.port = port; }

        public void Run()
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var conn = new TdsConnection(engine, client, (ushort)Interlocked.Increment(ref nextSpid));
                new Thread(conn.Run) { IsBackground = true }.Start();
            }
        }
    }

    public sealed class TdsConnection
    {
        const byte PktBatch = 1, PktRpc = 3, PktReply = 4, PktAttention = 6, PktTm = 14, PktLogin7 = 16, PktPrelogin = 18;

        readonly IEngine engine; readonly TcpClient client; readonly Stream stream; readonly ushort spid;
        int packetSize = 4096;
        Session session;
        string loginDatabase;
        long lastDescriptor, nextDescriptor = 1;

        public TdsConnection(IEngine engine, TcpClient client, ushort spid)
        {
            this.engine = engine; this.client = client; this.spid = spid; stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var msg = ReadMessage(out byte type, out byte reset);
                    if (msg == null) break;
                    if (session == null && type != PktPrelogin && type != PktLogin7) break;
                    if (reset != 0 && session != null) ResetSession((reset & 0x10) != 0);
                    switch (type)
                    {
                        case PktPrelogin: Send(Prelogin()); break;
                        case PktLogin7: if (!Login(msg)) return; break;
                        case PktBatch: Batch(msg); break;
                        case PktRpc: Rpc(msg); break;
                        case PktTm: TransactionManager(msg); break;
                        case PktAttention:
                            var tw = new TokenWriter(); tw.DoneToken(TokenWriter.Done, TokenWriter.DoneAttn, 0, 0); Send(tw.ToArray()); break;
                        default:
                            var ew = new TokenWriter(); ew.Message(50000, 1, 16, "The stand-in does not support TDS packet type " + type + ".");
                            ew.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0); Send(ew.ToArray()); break;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception e) { Console.Error.WriteLine("connection " + spid + ": " + e); }
            finally
            {
                if (session != null) try { engine.Logout(session); } catch (Exception e) { Console.Error.WriteLine("logout: " + e.Message); }
                client.Close();
            }
        }

        // ---------------------------------------------------------------- packets

        byte[] ReadMessage(out byte type, out byte reset)
        {
            var ms = new MemoryStream(); var hdr = new byte[8];
            type = 0; reset = 0;
            for (bool first = true; ; first = false)
            {
                if (!ReadExact(hdr, 8)) return null;
                type = hdr[0];
                if (first) reset = (byte)(hdr[1] & 0x18); // RESETCONNECTION 0x08 / RESETCONNECTIONSKIPTRAN 0x10
                int len = hdr[2] << 8 | hdr[3];
                var body = new byte[Math.Max(0, len - 8)];
                if (!ReadExact(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((hdr[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        bool ReadExact(byte[] buf, int count)
        {
            for (int got = 0, n; got < count; got += n)
                if ((n = stream.Read(buf, got, count - got)) <= 0) return false;
            return true;
        }

        void Send(byte[] data, byte type = PktReply)
        {
            int chunk = packetSize - 8, offset = 0; byte id = 1;
            var pkt = new byte[packetSize];
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                pkt[0] = type; pkt[1] = (byte)(last ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8);
                pkt[4] = (byte)(spid >> 8); pkt[5] = (byte)spid; pkt[6] = id++; pkt[7] = 0;
                Array.Copy(data, offset, pkt, 8, n);
                stream.Write(pkt, 0, n + 8);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        static int U16(byte[] b, int p) => BitConverter.ToUInt16(b, p);

        /// <summary>Skips ALL_HEADERS (transaction descriptor, outstanding requests, trace activity).</summary>
        static int SkipAllHeaders(byte[] msg)
        {
            if (msg.Length < 4) return 0;
            int total = BitConverter.ToInt32(msg, 0);
            return total >= 4 && total <= msg.Length ? total : 0;
        }

        // ---------------------------------------------------------------- PRELOGIN and LOGIN7

        static byte[] Prelogin()
        {
            // options: VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, THREADID (empty), MARS (off); then the data
            var ms = new MemoryStream();
            void Opt(byte token, int offset, int len) { ms.WriteByte(token); ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset); ms.WriteByte((byte)(len >> 8)); ms.WriteByte((byte)len); }
            int d = 5 * 5 + 1;
            Opt(0, d, 6); Opt(1, d + 6, 1); Opt(2, d + 7, 1); Opt(3, d + 8, 0); Opt(4, d + 8, 1);
            ms.WriteByte(0xFF);
            ms.Write(new byte[] { 16, 0, 0x10, 0x00, 0, 0 }); // 16.0.4096.0
            ms.WriteByte(2);   // ENCRYPT_NOT_SUP
            ms.WriteByte(0);   // instance OK
            ms.WriteByte(0);   // MARS off
            return ms.ToArray();
        }

        bool Login(byte[] m)
        {
            uint tdsVersion = BitConverter.ToUInt32(m, 4);
            int requestedPacket = BitConverter.ToInt32(m, 8);
            string Str(int at) => Encoding.Unicode.GetString(m, U16(m, at), U16(m, at + 2) * 2);
            string user = Str(40), app = Str(48), database = Str(68);
            var pw = new byte[U16(m, 46) * 2];
            for (int i = 0, off = U16(m, 44); i < pw.Length; i++) { int b = m[off + i] ^ 0xA5; pw[i] = (byte)((b >> 4) | (b << 4)); }
            string password = Encoding.Unicode.GetString(pw);

            var tw = new TokenWriter();
            try { session = engine.Login(user, password, database); }
            catch (Exception e)
            {
                var err = e as SqlError ?? new SqlError(18456, "Login failed for user '" + user + "'.", 14);
                tw.Message(err.Number, err.State, err.Severity, err.Message);
                tw.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
                Send(tw.ToArray());
                session = null;
                return false;
            }
            if (session.User == null) session.User = user;
            loginDatabase = session.Database;
            if (requestedPacket >= 512 && requestedPacket <= 32767) packetSize = requestedPacket;
            if (tdsVersion > 0x74000004 || tdsVersion < 0x72000000) tdsVersion = 0x74000004;

            tw.EnvChange(1, session.Database, "master");
            tw.Message(5701, 2, 0, "Changed database context to '" + session.Database + "'.");
            tw.EnvChangeBytes(7, TdsType.DefaultCollation, new byte[0]);
            tw.EnvChange(2, "us_english", "");
            tw.Message(5703, 1, 0, "Changed language setting to us_english.");
            tw.LoginAck("Microsoft SQL Server", tdsVersion);
            tw.EnvChange(4, packetSize.ToString(), "4096");
            tw.DoneToken(TokenWriter.Done, TokenWriter.DoneFinal, 0, 0);
            Send(tw.ToArray());
            Console.WriteLine("login " + spid + ": user " + user + ", database " + session.Database + (app.Length > 0 ? ", app " + app : ""));
            return true;
        }

        /// <summary>A pooled connection reused by the client: roll back and go back to the login database.</summary>
        void ResetSession(bool skipTran)
        {
            try
            {
                if (session.TranCount > 0 && !skipTran) engine.RollbackTransaction(session);
                if (!string.Equals(session.Database, loginDatabase, StringComparison.OrdinalIgnoreCase))
                    engine.ExecuteBatch(session, "USE [" + loginDatabase.Replace("]", "]]") + "]", new List<Parameter>());
            }
            catch (Exception e) { Console.Error.WriteLine("reset: " + e.Message); }
        }

        // ---------------------------------------------------------------- requests

        void Batch(byte[] msg)
        {
            int p = SkipAllHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, p, msg.Length - p);
            var tw = new TokenWriter();
            Execute(tw, () => engine.ExecuteBatch(session, sql, new List<Parameter>()), false, out _);
            Send(tw.ToArray());
        }

        sealed class RpcParam { public string Name; public byte Status; public TdsType Type; public object Value; }

        void Rpc(byte[] msg)
        {
            int p = SkipAllHeaders(msg);
            var tw = new TokenWriter();
            while (p < msg.Length)
            {
                string name = null; int procId = 0;
                var ps = new List<RpcParam>();
                bool more = false;
                try
                {
                    int nameLen = U16(msg, p); p += 2;
                    if (nameLen == 0xFFFF) { procId = U16(msg, p); p += 2; }
                    else { name = Encoding.Unicode.GetString(msg, p, nameLen * 2); p += nameLen * 2; }
                    p += 2; // option flags
                    while (p < msg.Length && msg[p] != 0xFF && msg[p] != 0xFE && msg[p] != 0x80)
                    {
                        var rp = new RpcParam();
                        int n = msg[p++]; rp.Name = Encoding.Unicode.GetString(msg, p, n * 2); p += n * 2;
                        rp.Status = msg[p++];
                        rp.Type = TdsType.Read(msg, ref p);
                        rp.Value = rp.Type.ReadValue(msg, ref p);
                        ps.Add(rp);
                    }
                    if (p < msg.Length) { p++; more = p < msg.Length; }
                }
                catch (Exception e)
                {
                    var err = e as SqlError ?? new SqlError(8009, "The incoming RPC request could not be decoded: " + e.Message);
                    tw.Message(err);
                    tw.DoneToken(TokenWriter.DoneProc, TokenWriter.DoneError, 0, 0);
                    break;
                }
                Procedure(tw, name, procId, ps, more);
            }
            Send(tw.ToArray());
        }

        void Procedure(TokenWriter tw, string name, int procId, List<RpcParam> ps, bool more)
        {
            string bare = (name ?? "").Trim().Replace("[", "").Replace("]", "");
            bool executeSql = procId == 10 || bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
                || bare.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase);
            var args = new List<Parameter>();
            for (int i = executeSql ? 2 : 0; i < ps.Count; i++)
                args.Add(new Parameter { Name = ps[i].Name, Value = ps[i].Value, ClrType = ps[i].Type.ClrType, IsOutput = (ps[i].Status & 1) != 0 });
            Func<Outcome> call;
            if (executeSql)
            {
                string stmt = ps.Count > 0 ? ps[0].Value as string : null;
                call = () => engine.ExecuteBatch(session, stmt ?? "", args);
            }
            else if (name == null) call = () => throw new SqlError(2812, "The stand-in does not support RPC procedure id " + procId + ".");
            else call = () => engine.ExecuteProcedure(session, name, args);

            var outcome = Execute(tw, call, true, out bool error);
            if (outcome != null)
            {
                tw.ReturnStatus(outcome.ReturnStatus ?? 0);
                for (int i = 0; i < ps.Count; i++)
                {
                    if ((ps[i].Status & 1) == 0) continue;
                    object value = ps[i].Value;
                    Type clr = null;
                    foreach (var op in outcome.OutputParameters)
                        if (string.Equals(op.Name, ps[i].Name, StringComparison.OrdinalIgnoreCase)) { value = op.Value; clr = op.ClrType; }
                    // the client's own TYPE_INFO, except for decimals (its scale may be 0 when it did not set one) and text/ntext/image
                    var pt = ps[i].Type;
                    var type = pt.Writable && pt.Type != TdsType.DecimalN && pt.Type != TdsType.NumericN ? pt : TdsType.ForValue(clr ?? pt.ClrType, value);
                    var mark = tw.Buffer.Length;
                    try { tw.ReturnValue(i, ps[i].Name, type, value); }
                    catch (Exception e)
                    {
                        tw.Buffer.SetLength(mark);
                        tw.Message(8114, 1, 16, "Error converting output parameter " + ps[i].Name + ": " + e.Message);
                        error = true;
                    }
                }
            }
            tw.DoneToken(TokenWriter.DoneProc, (ushort)((more ? TokenWriter.DoneMore : 0) | (error ? TokenWriter.DoneError : 0)), 0, 0);
        }

        void TransactionManager(byte[] msg)
        {
            int p = SkipAllHeaders(msg);
            int request = U16(msg, p); p += 2;
            string ReadName() { int n = msg[p++]; var s = Encoding.Unicode.GetString(msg, p, n); p += n; return s; } // length in bytes
            string Quote(string s) => "[" + s.Replace("]", "]]") + "]";
            Func<Outcome> call; byte end = 9;
            switch (request)
            {
                case 5: // TM_BEGIN_XACT: isolation level, name
                    p++; ReadName();
                    call = () => { engine.BeginTransaction(session); return new Outcome(); };
                    break;
                case 7: // TM_COMMIT_XACT: name, flags
                    call = () => { engine.CommitTransaction(session); return new Outcome(); };
                    break;
                case 8: // TM_ROLLBACK_XACT: name (a savepoint when given), flags
                    {
                        string savepoint = ReadName(); end = 10;
                        if (savepoint.Length > 0) call = () => engine.ExecuteBatch(session, "ROLLBACK TRANSACTION " + Quote(savepoint), new List<Parameter>());
                        else call = () => { engine.RollbackTransaction(session); return new Outcome(); };
                        break;
                    }
                case 9: // TM_SAVE_XACT: name
                    {
                        string savepoint = ReadName();
                        call = () => engine.ExecuteBatch(session, "SAVE TRANSACTION " + Quote(savepoint), new List<Parameter>());
                        break;
                    }
                default:
                    call = () => throw new SqlError(8522, "The stand-in does not support distributed transactions (transaction manager request " + request + ").");
                    break;
            }
            var tw = new TokenWriter();
            Execute(tw, call, false, out _, end);
            Send(tw.ToArray());
        }

        // ---------------------------------------------------------------- outcome → tokens

        /// <summary>Runs one engine call and writes its result sets, counts, messages and environment changes.
        /// In a batch the last DONE is final; inside an RPC every DONEINPROC has DONE_MORE (DONEPROC follows).</summary>
        Outcome Execute(TokenWriter tw, Func<Outcome> call, bool inProc, out bool error, byte txEnd = 0)
        {
            string db = session.Database; bool inTran = session.TranCount > 0;
            byte doneToken = inProc ? TokenWriter.DoneInProc : TokenWriter.Done;
            bool pending = false, failed = false; ushort pStatus = 0, pCmd = 0; long pCount = 0;
            void Flush(bool last)
            {
                if (!pending && !last) return;
                tw.DoneToken(doneToken, (ushort)(pStatus | (last ? 0 : TokenWriter.DoneMore)), pCmd, pCount);
                pending = false; pStatus = 0; pCmd = 0; pCount = 0;
            }
            void Error(SqlError e)
            {
                if (e.Severity <= 10) { tw.Message(e); return; }
                Flush(false); tw.Message(e);
                pending = true; pStatus = TokenWriter.DoneError;
                failed = true;
            }
            Outcome outcome = null;
            try { outcome = call() ?? new Outcome(); }
            catch (SqlError e) { Error(e); }
            catch (Exception e) { Console.Error.WriteLine("engine: " + e); Error(new SqlError(50000, "Stand-in engine failure: " + e.Message)); }

            if (outcome != null)
                foreach (var item in outcome.Items)
                {
                    if (item is SqlError se) Error(se);
                    else if (item is int n) { Flush(false); pending = true; pStatus = n >= 0 ? TokenWriter.DoneCount : (ushort)0; pCmd = TokenWriter.CmdInsert; pCount = Math.Max(n, 0); }
                    else if (item is ResultSet rs)
                    {
                        Flush(false);
                        long mark = tw.Buffer.Length;
                        try
                        {
                            var types = new TdsType[rs.Columns.Count];
                            for (int i = 0; i < types.Length; i++)
                            {
                                int col = i;
                                types[i] = TdsType.ForColumn(rs.Columns[i].ClrType, rs.Rows.ConvertAll(r => col < r.Length ? r[col] : null));
                            }
                            tw.ColMetadata(rs.Columns, types);
                            foreach (var row in rs.Rows) tw.Row(row, types);
                            pending = true; pStatus = TokenWriter.DoneCount; pCmd = TokenWriter.CmdSelect; pCount = rs.Rows.Count;
                        }
                        catch (Exception e)
                        {
                            tw.Buffer.SetLength(mark);
                            Error(new SqlError(245, "Conversion failed while sending a result set: " + e.Message));
                        }
                    }
                }

            if (!string.Equals(db, session.Database, StringComparison.Ordinal) || outcome?.NewDatabase != null)
            {
                string now = outcome?.NewDatabase ?? session.Database;
                tw.EnvChange(1, now, db);
                tw.Message(5701, 1, 0, "Changed database context to '" + now + "'.");
            }
            bool nowInTran = session.TranCount > 0;
            if (!inTran && nowInTran)
            {
                lastDescriptor = nextDescriptor++;
                tw.EnvChangeBytes(8, BitConverter.GetBytes(lastDescriptor), new byte[0]);
            }
            else if (inTran && !nowInTran)
                tw.EnvChangeBytes(txEnd != 0 ? txEnd : failed ? (byte)10 : (byte)9, new byte[0], BitConverter.GetBytes(lastDescriptor));

            Flush(!inProc);
            error = failed;
            return outcome;
        }
    }
}
