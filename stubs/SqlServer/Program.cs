// SQL Server stand-in (not SQL Server): command line.
//   SqlServerStandIn --port N --data DIR --user U --password P        serve TDS on 127.0.0.1:N
//   SqlServerStandIn --data DIR --run-script FILE --database NAME     run a T-SQL script (GO-separated batches) in-process
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!args[i].StartsWith("--")) return Usage("unexpected argument " + args[i]);
                opt[args[i].Substring(2)] = args[i + 1];
            }
            if (args.Length % 2 != 0) return Usage("missing value for " + args[args.Length - 1]);
            if (!opt.TryGetValue("data", out string data)) return Usage("--data is required");
            if (!opt.ContainsKey("run-script") && (!opt.ContainsKey("port") || !opt.ContainsKey("user") || !opt.ContainsKey("password")))
                return Usage("--port, --user and --password are required");
            opt.TryGetValue("user", out string user);
            opt.TryGetValue("password", out string password);

            Directory.CreateDirectory(data);
            if (opt.TryGetValue("run-script", out string script))
            {
                if (!opt.TryGetValue("database", out string database)) return Usage("--run-script needs --database");
                return RunScript(new Engine(data, user ?? "sa", password ?? ""), user ?? "sa", password ?? "", script, database);
            }
            new TdsServer(new Engine(data, user, password), int.Parse(opt["port"])).Run();
            return 0;
        }

        static int Usage(string problem)
        {
            Console.Error.WriteLine(problem);
            Console.Error.WriteLine("usage: SqlServerStandIn --port N --data DIR --user U --password P");
            Console.Error.WriteLine("       SqlServerStandIn --data DIR --run-script FILE --database NAME");
            return 2;
        }

        /// <summary>Splits a script into batches on lines that are just GO; returns each batch with its first line number.</summary>
        public static List<KeyValuePair<int, string>> SplitBatches(string text)
        {
            var batches = new List<KeyValuePair<int, string>>();
            var current = new StringBuilder(); int start = 1, line = 0;
            foreach (var l in text.Replace("\r\n", "\n").Split('\n'))
            {
                line++;
                if (Regex.IsMatch(l, @"^\s*GO\s*$", RegexOptions.IgnoreCase))
                {
                    if (current.ToString().Trim().Length > 0) batches.Add(new KeyValuePair<int, string>(start, current.ToString()));
                    current.Clear(); start = line + 1;
                }
                else current.Append(l).Append('\n');
            }
            if (current.ToString().Trim().Length > 0) batches.Add(new KeyValuePair<int, string>(start, current.ToString()));
            return batches;
        }

        static int RunScript(IEngine engine, string user, string password, string file, string database)
        {
            Session session;
            try { session = engine.Login(user, password, database); }
            catch (SqlError e) when (e.Number == 4060)
            {
                // the database does not exist yet: create it from master, then open it
                var master = engine.Login(user, password, "master");
                var created = engine.ExecuteBatch(master, "CREATE DATABASE [" + database.Replace("]", "]]") + "]", new List<Parameter>());
                engine.Logout(master);
                foreach (var item in created.Items)
                    if (item is SqlError ce && ce.Severity > 10) return Fail(ce, file, 0);
                session = engine.Login(user, password, database);
            }
            catch (SqlError e) { return Fail(e, file, 0); }

            try
            {
                foreach (var batch in SplitBatches(File.ReadAllText(file)))
                {
                    Outcome outcome;
                    try { outcome = engine.ExecuteBatch(session, batch.Value, new List<Parameter>()); }
                    catch (SqlError e) { return Fail(e, file, batch.Key); }
                    foreach (var item in outcome.Items)
                        if (item is SqlError e)
                        {
                            if (e.Severity > 10) return Fail(e, file, batch.Key);
                            Console.WriteLine(e.Message);
                        }
                }
            }
            finally { engine.Logout(session); }
            return 0;
        }

        static int Fail(SqlError e, string file, int line)
        {
            Console.Error.WriteLine("Msg " + e.Number + ", Level " + e.Severity + ", State " + e.State + ": " + e.Message);
            Console.Error.WriteLine("  in " + file + (line > 0 ? ", batch starting at line " + line : ""));
            return 1;
        }
    }
}
