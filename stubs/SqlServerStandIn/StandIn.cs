// Stand-in for SQL Server, for development and tests only: it speaks the part of TDS 7.4 that
// System.Data.SqlClient uses, on 127.0.0.1, and hands every statement to one in-memory SQLite
// database, after turning the T-SQL forms that SQLite lacks into its own.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>Stand-in for SQL Server</summary>
public static class StandIn
{
    const RegexOptions I = RegexOptions.IgnoreCase;
    static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
    static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    static readonly Regex Keyword = new Regex(@"\G(?<![\w@])(ELSE|IF|DECLARE|SET\s+@|UPDATE|INSERT|DELETE)\b", I);
    static readonly BinaryWriter Discard = new BinaryWriter(Stream.Null);
    /// <summary>
    /// One semaphore serves the whole server. A connection that begins a transaction holds it until
    /// commit or rollback, so every other connection's requests wait. SQL Server instead runs
    /// transactions side by side and locks only the data they touch.
    /// </summary>
    static readonly SemaphoreSlim Gate = new SemaphoreSlim(1);
    static readonly byte[] Collation = { 9, 4, 0xD0, 0, 0x34 }, Descriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 };

    static void Main(string[] args)
    {
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{Start(int.Parse(args[0]), args[1])}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Runs the schema script once, then listens on the port (0: any free one) and returns it</summary>
    public static int Start(int port, string scriptPath)
    {
        lock (Db)
        {
            if (Db.State != ConnectionState.Open)
            {
                Db.Open();
                foreach (var batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | I))
                {
                    var procedure = Regex.Match(batch, @"^\s*CREATE\s+PROC(EDURE)?\s+(\w+)\s+AS\s", I);
                    if (procedure.Success) Procedures[procedure.Groups[2].Value] = batch.Substring(procedure.Length);
                    else Run(batch, new Dictionary<string, object>(), Discard);
                }
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Serve(TcpClient client)
    {
        bool inTransaction = false;
        try
        {
            var stream = client.GetStream();
            while (true)
            {
                var (type, data) = Receive(stream);
                var r = new BinaryReader(new MemoryStream(data));
                var body = new MemoryStream();
                var w = new BinaryWriter(body);
                if (type == 0x12)
                {
                    // pre-login: version 15.0.2000, encryption not supported
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2 });
                }
                else if (type == 0x10)
                {
                    // login: collation, LOGINACK for TDS 7.4, packet size
                    EnvChange(w, 7, [5, .. Collation], [0]);
                    // The login message is never read, so any user name and password are accepted;
                    // SQL Server checks the login and refuses a wrong one.
                    w.Write(new byte[] { 0xAD, 24, 0, 1, 0x74, 0, 0, 4, 7 });
                    w.Write(Encoding.Unicode.GetBytes("StandIn"));
                    w.Write(new byte[] { 15, 0, 7, 0xD0 });
                    EnvChange(w, 4, VarChar("4096"), VarChar("4096"));
                }
                else if (type == 0x0E)
                {
                    // transaction manager: begin (5), commit (7), rollback (8)
                    r.BaseStream.Position = r.ReadInt32();
                    int request = r.ReadUInt16();
                    if (request == 5) Gate.Wait();
                    Run(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", null, Discard);
                    if (request != 5) Gate.Release();
                    inTransaction = request == 5;
                    EnvChange(w, request == 5 ? 8 : request == 7 ? 9 : 10, inTransaction ? Descriptor : [0], inTransaction ? [0] : Descriptor);
                }
                else
                {
                    bool owned = inTransaction;
                    if (!owned) Gate.Wait();
                    Request(type, r, w);
                    if (!owned) Gate.Release();
                }
                if (type == 0x10 || type == 0x0E) Done(w, 0xFD, 0, 0, 0);
                Send(stream, body.ToArray());
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            if (inTransaction)
            {
                Run("ROLLBACK", null, Discard);
                Gate.Release();
            }
            client.Dispose();
        }
    }

    // SQL batch (1) or RPC (3): a procedure by name, or sp_executesql (id 10) whose first parameter is the statement
    static void Request(int type, BinaryReader r, BinaryWriter w)
    {
        int status = 0;
        try
        {
            var variables = new Dictionary<string, object>();
            var stream = r.BaseStream;
            stream.Position = r.ReadInt32();
            string sql;
            if (type == 1) sql = Encoding.Unicode.GetString(r.ReadBytes((int)(stream.Length - stream.Position)));
            else
            {
                int length = r.ReadUInt16();
                string name = length == 0xFFFF ? r.ReadUInt16().ToString() : Text(r, length);
                r.ReadUInt16();
                var values = new List<object>();
                while (stream.Position < stream.Length)
                {
                    string parameter = Text(r, r.ReadByte()).ToLowerInvariant();
                    r.ReadByte();
                    // Only NVARCHAR, MONEYN and integer parameters are understood here, and any
                    // other type is read as a 4- or 8-byte integer, while SQL Server accepts every
                    // parameter type.
                    int valueType = r.ReadByte();
                    r.ReadBytes(valueType == 0xE7 ? 7 : 1);
                    int size = valueType == 0xE7 ? r.ReadUInt16() : r.ReadByte();
                    values.Add(size == 0 || size == 0xFFFF ? null
                        : valueType == 0xE7 ? Encoding.Unicode.GetString(r.ReadBytes(size))
                        : valueType == 0x6E ? ((long)r.ReadInt32() << 32 | r.ReadUInt32()) / 10000.0
                        : size == 4 ? r.ReadInt32() : r.ReadInt64());
                    if (parameter != "") variables[parameter] = values[^1];
                }
                sql = name == "10" ? (string)values[0] : Procedures[name];
            }
            Run(sql, variables, w);
        }
        catch (Exception ex)
        {
            // ERROR token, class 16
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + 2 * ex.Message.Length));
            // Every failure is reported with one fixed error number and class 16, whatever its
            // cause, and carries the exception's own message; SQL Server gives each error its own
            // number and severity.
            w.Write(new byte[] { 0x50, 0xC3, 0, 0, 1, 16 });
            w.Write((ushort)ex.Message.Length);
            w.Write(Encoding.Unicode.GetBytes(ex.Message));
            w.Write(new byte[6]);
            status = 2;
        }
        Done(w, type == 1 ? 0xFD : 0xFE, status, 0, 0);
    }

    // A T-SQL batch: DECLARE, SET @variable = ..., IF EXISTS (...) ... ELSE ... and plain statements
    static void Run(string sql, Dictionary<string, object> variables, BinaryWriter w)
    {
        sql = Regex.Replace(sql, @"@\w+", m => m.Value.ToLowerInvariant());
        for (int i = 0; i < sql.Length;) i = Statement(sql, i, variables, w, true);
    }

    // Runs, or skips where run is false, the statement at i; returns its end
    static int Statement(string sql, int i, Dictionary<string, object> variables, BinaryWriter w, bool run)
    {
        while (i < sql.Length && (char.IsWhiteSpace(sql[i]) || sql[i] == ';')) i++;
        if (i == sql.Length) return i;
        // Apart from DECLARE, SET @variable =, IF EXISTS and ELSE, T-SQL forms such as WHILE or
        // BEGIN...END go to SQLite as written, with only ISNULL and TOP rewritten.
        var m = Regex.Match(sql.Substring(i), @"^(DECLARE\s+(@\w+)|SET\s+(@\w+)\s*=|IF\s+EXISTS\s*)", I);
        int end = m.Groups[3].Success ? End(sql, i + m.Length) : End(sql, i + 1);
        if (m.Groups[2].Success)
        {
            if (run) variables[m.Groups[2].Value] = null;
        }
        else if (m.Groups[3].Success)
        {
            if (run) variables[m.Groups[3].Value] = Scalar("SELECT " + sql[(i + m.Length)..end], variables);
        }
        else if (m.Success)
        {
            int open = i + m.Length, depth = 0;
            for (end = open; end == open || depth > 0; end++) depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
            bool exists = run && (long)Scalar("SELECT EXISTS" + sql[open..end], variables) == 1;
            end = Statement(sql, end, variables, w, exists);
            var otherwise = Regex.Match(sql.Substring(end), @"^\s*ELSE\b", I);
            if (otherwise.Success) end = Statement(sql, end + otherwise.Length, variables, w, run && !exists);
        }
        else if (run) Execute(sql[i..end], variables, w);
        return end;
    }

    // End of the statement that goes on at i: a ';' or the next statement's keyword, outside parentheses and quotes
    static int End(string sql, int i)
    {
        for (int depth = 0; i < sql.Length; i++)
        {
            if (sql[i] == '\'')
            {
                i = sql.IndexOf('\'', i + 1);
                if (i < 0) return sql.Length;
            }
            else if (sql[i] == '(' || sql[i] == ')') depth += sql[i] == '(' ? 1 : -1;
            else if (depth == 0 && (sql[i] == ';' || Keyword.IsMatch(sql, i))) break;
        }
        return i;
    }

    // The statement in SQLite's words (ISNULL, TOP n), its variables bound by name
    static SqliteCommand Command(string sql, Dictionary<string, object> variables)
    {
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", I);
        for (Match top; (top = Regex.Match(sql, @"\bTOP\s+(\d+)\s", I)).Success;)
        {
            int end = top.Index, depth = 0;
            for (; end < sql.Length && depth >= 0; end++) depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
            if (depth < 0) end--;
            sql = sql[..top.Index] + sql[(top.Index + top.Length)..end] + " LIMIT " + top.Groups[1].Value + " " + sql[end..];
        }
        var command = Db.CreateCommand();
        command.CommandText = sql;
        foreach (var variable in variables ?? new Dictionary<string, object>())
            command.Parameters.AddWithValue(variable.Key, variable.Value ?? DBNull.Value);
        return command;
    }

    static object Scalar(string sql, Dictionary<string, object> variables)
    {
        using var command = Command(sql, variables);
        return command.ExecuteScalar();
    }

    // One statement: its rows, each column INTN, MONEYN or NVARCHAR by its declared type or values, or the rows it changed
    static void Execute(string sql, Dictionary<string, object> variables, BinaryWriter w)
    {
        using var command = Command(sql, variables);
        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        var types = new string[reader.FieldCount];
        while (types.Length > 0 && reader.Read())
        {
            rows.Add(new object[types.Length]);
            reader.GetValues(rows[^1]);
            for (int c = 0; c < types.Length; c++) types[c] ??= reader.IsDBNull(c) ? null : reader.GetDataTypeName(c).ToUpperInvariant();
        }
        if (types.Length > 0) w.Write(new byte[] { 0x81, (byte)types.Length, 0 });
        var kinds = new int[types.Length];
        for (int c = 0; c < types.Length; c++)
        {
            // 0 NVARCHAR, 1 MONEY, 4 INT, 8 BIGINT
            string t = types[c] ?? "TEXT";
            // Result columns come back only as NVARCHAR, MONEY, INT or BIGINT. Any other type,
            // decimal included, is sent as money with four decimal places, whereas SQL Server
            // keeps each column's declared type.
            kinds[c] = t.Contains("CHAR") || t == "TEXT" ? 0 : t == "INT" ? 4 : t.Contains("INT") ? 8 : 1;
            w.Write(new byte[] { 0, 0, 0, 0, 1, 0 });
            w.Write(kinds[c] == 0 ? [0xE7, 0x40, 0x1F, .. Collation] : new byte[] { (byte)(kinds[c] == 1 ? 0x6E : 0x26), (byte)(kinds[c] == 1 ? 8 : kinds[c]) });
            w.Write(VarChar(reader.GetName(c)));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < kinds.Length; c++)
            {
                long money = kinds[c] == 1 && row[c] is not DBNull ? (long)Math.Round(Convert.ToDecimal(row[c]) * 10000) : 0;
                byte[] value = row[c] is DBNull ? null
                    : kinds[c] == 0 ? Encoding.Unicode.GetBytes(Convert.ToString(row[c], CultureInfo.InvariantCulture))
                    : kinds[c] == 4 ? BitConverter.GetBytes(Convert.ToInt32(row[c]))
                    : BitConverter.GetBytes(kinds[c] == 8 ? Convert.ToInt64(row[c]) : money << 32 | (long)((ulong)money >> 32));
                if (kinds[c] == 0) w.Write((ushort)(value?.Length ?? 0xFFFF));
                else w.Write((byte)(value?.Length ?? 0));
                w.Write(value ?? Array.Empty<byte>());
            }
        }
        Done(w, 0xFF, 0x11, types.Length > 0 ? 0xC1 : 0, types.Length > 0 ? rows.Count : reader.RecordsAffected);
    }

    static void Done(BinaryWriter w, int token, int status, int command, long count)
    {
        w.Write((byte)token);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(count);
    }

    static void EnvChange(BinaryWriter w, int type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write((byte)type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static byte[] VarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];

    static string Text(BinaryReader r, int length) => Encoding.Unicode.GetString(r.ReadBytes(2 * length));

    // One message: its packets' payloads up to the one marked last
    static (int, byte[]) Receive(Stream stream)
    {
        var data = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(payload);
            data.Write(payload);
        } while ((header[1] & 1) == 0);
        return (header[0], data.ToArray());
    }

    // A tabular result in packets of 4096 bytes at the most
    static void Send(Stream stream, byte[] data)
    {
        for (int i = 0, id = 1; ; i += 4088, id++)
        {
            int length = Math.Min(4088, data.Length - i);
            bool last = i + length == data.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id, 0 });
            stream.Write(data, i, length);
            if (last) return;
        }
    }
}
