// Stand-in for SQL Server: one client connection speaking TDS 7.x as System.Data.SqlClient does. Served:
// pre-login (answers that encryption is not supported), LOGIN7 with a SQL login (wrong login: error 18456; unknown
// database: error 4060), SQL batches, RPC requests for sp_executesql (parameters of int, bit, float and character
// types) and sp_reset_connection, the reset-connection flag of pooled connections, and attention. Answers are
// COLMETADATA/ROW/DONE result sets and ERROR tokens. Not served: TLS, Windows (SSPI) or federated login, MARS,
// transactions (transaction-manager requests), other RPCs, bulk load and every parameter type not named above.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Serves the TDS requests of one client connection.</summary>
    internal sealed class TdsSession
    {
        private const string ServerName = "SqlServerStandIn";
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409 with its comparison flags, sort id 52.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly StandInServer server;
        private readonly Stream stream;
        private int packetSize = 4096;
        private byte packetId;

        public TdsSession(StandInServer server, Stream stream)
        {
            this.server = server;
            this.stream = stream;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = Receive(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12:
                            PreLogin();
                            break;
                        case 0x10:
                            if (!Login(message))
                                return;
                            break;
                        case 0x01:
                            int skip = AllHeadersLength(message);
                            Answer(Encoding.Unicode.GetString(message, skip, message.Length - skip), null, false);
                            break;
                        case 0x03:
                            Rpc(message);
                            break;
                        case 0x06:
                            Send(w => Done(w, 0xFD, DoneAttention, 0, 0));
                            break;
                        default:
                            Send(w =>
                            {
                                Error(w, 0xAA, new QueryException(50000, string.Format("SqlServerStandIn does not serve TDS requests of type 0x{0:X2}.", type)));
                                Done(w, 0xFD, DoneError, 0, 0);
                            });
                            break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Reads one request (all its packets); null at the end of the stream.
        /// The reset-connection flag of the first packet needs no work: a session keeps no state to reset.</summary>
        private byte[] Receive(out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, 8))
                    return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var payload = new byte[Math.Max(0, length - 8)];
                if (!ReadFully(payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>Sends the tokens written by <paramref name="write"/> as a tabular result, split into packets.</summary>
        private void Send(Action<BinaryWriter> write, byte type = 0x04)
        {
            var body = new MemoryStream();
            using (var w = new BinaryWriter(body, Encoding.Unicode, true))
                write(w);
            var data = body.ToArray();
            int chunk = packetSize - 8, offset = 0;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[5] = 51; // SPID
                packet[6] = ++packetId;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            }
            while (offset < data.Length);
            stream.Flush();
        }

        private void PreLogin()
        {
            // Options: VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT (instance matched), THREADID (empty), MARS (off).
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            Send(w =>
            {
                int offset = options.Length * 5 + 1;
                for (int i = 0; i < options.Length; i++)
                {
                    w.Write((byte)i);
                    WriteBigEndian(w, (ushort)offset);
                    WriteBigEndian(w, (ushort)options[i].Length);
                    offset += options[i].Length;
                }
                w.Write((byte)0xFF);
                foreach (var option in options)
                    w.Write(option);
            });
        }

        private bool Login(byte[] m)
        {
            uint tdsVersion = BitConverter.ToUInt32(m, 4);
            int requestedPacketSize = BitConverter.ToInt32(m, 8);
            string user = LoginString(m, 40);
            var password = new StringBuilder();
            var passwordBytes = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < passwordBytes.Length; i++)
            {
                // LOGIN7 passwords: each byte has its nibbles swapped, then is XORed with 0xA5.
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                passwordBytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string database = LoginString(m, 68);

            QueryException failure = null;
            if (!user.Equals(server.User, StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(passwordBytes) != server.Password)
                failure = new QueryException(18456, string.Format("Login failed for user '{0}'.", user), 14);
            else if (database.Length > 0 && !database.Equals(server.Database, StringComparison.OrdinalIgnoreCase))
                failure = new QueryException(4060, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database), 11);
            if (failure != null)
            {
                Send(w =>
                {
                    Error(w, 0xAA, failure);
                    if (failure.Number != 18456)
                        Error(w, 0xAA, new QueryException(18456, string.Format("Login failed for user '{0}'.", user), 14));
                    Done(w, 0xFD, DoneError, 0, 0);
                });
                return false;
            }

            int newPacketSize = requestedPacketSize == 0 ? 4096 : Math.Max(512, Math.Min(32767, requestedPacketSize));
            Send(w =>
            {
                EnvChange(w, 1, server.Database, "master");
                w.Write((byte)0xE3);
                w.Write((ushort)(1 + 1 + Collation.Length + 1));
                w.Write((byte)7);
                w.Write((byte)Collation.Length);
                w.Write(Collation);
                w.Write((byte)0);
                EnvChange(w, 2, "us_english", "");
                var programName = Encoding.Unicode.GetBytes("Microsoft SQL Server");
                w.Write((byte)0xAD);
                w.Write((ushort)(1 + 4 + 1 + programName.Length + 4));
                w.Write((byte)1);
                WriteBigEndian(w, (ushort)(tdsVersion >> 16));
                WriteBigEndian(w, (ushort)tdsVersion);
                w.Write((byte)(programName.Length / 2));
                w.Write(programName);
                // This always reports the same fixed version bytes as the pre-login answer, while
                // SQL Server reports the build that is actually running.
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                EnvChange(w, 4, newPacketSize.ToString(), packetSize.ToString());
                Done(w, 0xFD, 0, 0, 0);
            });
            packetSize = newPacketSize;
            return true;
        }

        private static string LoginString(byte[] m, int at)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        }

        /// <summary>Length of the ALL_HEADERS block that starts SQL batch and RPC requests (TDS 7.2 on).</summary>
        private static int AllHeadersLength(byte[] m)
        {
            int length = m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
            return length >= 4 && length <= m.Length ? length : 0;
        }

        private void Rpc(byte[] m)
        {
            int pos = AllHeadersLength(m);
            ushort nameLength = BitConverter.ToUInt16(m, pos);
            pos += 2;
            string name;
            if (nameLength == 0xFFFF)
            {
                ushort procId = BitConverter.ToUInt16(m, pos);
                name = procId == 10 ? "sp_executesql" : "procedure id " + procId;
                pos += 2;
            }
            else
            {
                name = Encoding.Unicode.GetString(m, pos, nameLength * 2);
                pos += nameLength * 2;
            }
            pos += 2; // option flags

            var values = new List<KeyValuePair<string, object>>();
            try
            {
                // Parameters up to the end or to the separator of a following RPC (only the first RPC is answered).
                while (pos < m.Length && m[pos] != 0xFF && m[pos] != 0xFE && m[pos] != 0x80)
                {
                    string parameter = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
                    // The status byte of each parameter is skipped, so output parameters never get
                    // a RETURNVALUE token back and keep their input value on the client side,
                    // unlike SQL Server, which returns one RETURNVALUE token for each output
                    // parameter.
                    pos += 1 + m[pos] * 2 + 1;
                    values.Add(new KeyValuePair<string, object>(parameter, ReadValue(m, ref pos)));
                }
            }
            catch (QueryException e)
            {
                Send(w => RpcError(w, e));
                return;
            }

            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && values.Count > 0 && values[0].Value is string sql)
            {
                var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // Only the statement text and the parameters after the second value are used; the
                // parameter declaration list is never checked against the values sent, whereas SQL
                // Server types the parameters from it and rejects a parameter that it does not
                // declare.
                foreach (var value in values.Skip(2))
                    parameters[value.Key] = value.Value;
                Answer(sql, parameters, true);
            }
            else if (name.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase))
                Send(w =>
                {
                    w.Write((byte)0x79);
                    w.Write(0);
                    Done(w, 0xFE, 0, 0xE0, 0);
                });
            else
                Send(w => RpcError(w, new QueryException(2812, string.Format("Could not find stored procedure '{0}'.", name))));
        }

        private static void RpcError(BinaryWriter w, QueryException e)
        {
            Error(w, 0xAA, e);
            Done(w, 0xFE, DoneError, 0xE0, 0);
        }

        /// <summary>Reads an RPC parameter value (TYPE_INFO then the value).</summary>
        private static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                {
                    int length = m[pos + 1];
                    int at = pos + 2;
                    pos = at + length;
                    if (length == 0)
                        return null;
                    if (type == 0x68)
                        return m[at] != 0;
                    if (type == 0x6D)
                        return length == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                    return length == 8 ? (object)BitConverter.ToInt64(m, at)
                        : length == 4 ? BitConverter.ToInt32(m, at) : length == 2 ? BitConverter.ToInt16(m, at) : (int)m[at];
                }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                {
                    bool max = BitConverter.ToUInt16(m, pos) == 0xFFFF;
                    // The collation sent with a character parameter is skipped here and never used
                    // when the bytes are decoded.
                    pos += 2 + Collation.Length;
                    byte[] bytes;
                    if (max)
                        bytes = ReadPlp(m, ref pos);
                    else
                    {
                        ushort length = BitConverter.ToUInt16(m, pos);
                        pos += 2;
                        bytes = length == 0xFFFF ? null : m.Skip(pos).Take(length).ToArray();
                        pos += length == 0xFFFF ? 0 : length;
                    }
                    return Text(type == 0xE7 || type == 0xEF, bytes);
                }
                case 0x63: // NTEXT
                case 0x23: // TEXT
                {
                    pos += 4 + Collation.Length;
                    int length = BitConverter.ToInt32(m, pos);
                    pos += 4;
                    if (length < 0)
                        return null;
                    pos += length;
                    return Text(type == 0x63, m.Skip(pos - length).Take(length).ToArray());
                }
            }
            throw new QueryException(8016, string.Format("SqlServerStandIn does not serve parameters of TDS type 0x{0:X2}.", type));
        }

        private static string Text(bool unicode, byte[] bytes)
        {
            if (bytes == null)
                return null;
            // Non-Unicode text is always decoded with code page 1252, whatever collation the
            // client sent, while SQL Server decodes it with the code page of the collation that
            // came with the value.
            return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.GetEncoding(1252).GetString(bytes);
        }

        private static byte[] ReadPlp(byte[] m, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(m, pos);
            pos += 8;
            if (total == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(m, pos);
                pos += 4;
                if (chunk == 0)
                    return data.ToArray();
                data.Write(m, pos, chunk);
                pos += chunk;
            }
        }

        /// <summary>Runs a batch and sends its results; in an RPC the statements end with DONEINPROC and the call with DONEPROC.</summary>
        private void Answer(string sql, IDictionary<string, object> parameters, bool rpc)
        {
            var results = new List<ResultSet>();
            QueryException error = null;
            try
            {
                new QueryEvaluator(server.Catalogue, parameters).Run(sql, results);
            }
            catch (QueryException e)
            {
                error = e;
            }
            Send(w =>
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var result = results[i];
                    bool more = rpc || error != null || i < results.Count - 1;
                    if (result.Columns.Count > 0)
                        WriteResult(w, result);
                    // The DONE_COUNT flag and a row count are sent only for results that have
                    // columns, so a statement without columns always reports no affected rows,
                    // whereas SQL Server reports the rows affected by data changes unless NOCOUNT
                    // is on.
                    Done(w, rpc ? (byte)0xFF : (byte)0xFD, (ushort)((more ? DoneMore : 0) | (result.Columns.Count > 0 ? DoneCount : 0)),
                        (ushort)(result.Columns.Count > 0 ? 0xC1 : 0), result.Rows.Count);
                }
                if (error != null)
                    Error(w, 0xAA, error);
                if (rpc)
                {
                    // The return status is 1 after an error and 0 otherwise, a fixed pair rather
                    // than the value SQL Server gives back for the procedure.
                    w.Write((byte)0x79);
                    w.Write(error == null ? 0 : 1);
                    Done(w, 0xFE, error == null ? (ushort)0 : DoneError, 0xE0, 0);
                }
                else if (error != null || results.Count == 0)
                    Done(w, 0xFD, error == null ? (ushort)0 : DoneError, 0, 0);
            });
        }

        private static void WriteResult(BinaryWriter w, ResultSet result)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.Columns.Count);
            foreach (var column in result.Columns)
            {
                w.Write(0); // user type
                w.Write((ushort)0x0001); // nullable
                switch (column.Kind)
                {
                    case ColumnKind.Int:
                    case ColumnKind.BigInt:
                        w.Write((byte)0x26);
                        w.Write((byte)(column.Kind == ColumnKind.Int ? 4 : 8));
                        break;
                    case ColumnKind.Bit:
                        w.Write((byte)0x68);
                        w.Write((byte)1);
                        break;
                    case ColumnKind.Float:
                        w.Write((byte)0x6D);
                        w.Write((byte)8);
                        break;
                    default:
                        w.Write((byte)(column.Kind == ColumnKind.NChar ? 0xEF : 0xE7));
                        w.Write((ushort)(column.Kind == ColumnKind.NVarCharMax ? 0xFFFF : column.Length * 2));
                        w.Write(Collation);
                        break;
                }
                BVarChar(w, column.Name);
            }
            foreach (var row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                    WriteValue(w, result.Columns[i], row[i]);
            }
        }

        private static void WriteValue(BinaryWriter w, Column column, object value)
        {
            if (value == null && column.Kind == ColumnKind.NVarCharMax)
                w.Write(ulong.MaxValue);
            else if (value == null && (column.Kind == ColumnKind.NVarChar || column.Kind == ColumnKind.NChar))
                w.Write((ushort)0xFFFF);
            else if (value == null)
                w.Write((byte)0);
            else
            {
                switch (column.Kind)
                {
                    case ColumnKind.Int:
                        w.Write((byte)4);
                        w.Write(Convert.ToInt32(value));
                        break;
                    case ColumnKind.BigInt:
                        w.Write((byte)8);
                        w.Write(Convert.ToInt64(value));
                        break;
                    case ColumnKind.Bit:
                        w.Write((byte)1);
                        w.Write((byte)(Convert.ToBoolean(value) ? 1 : 0));
                        break;
                    case ColumnKind.Float:
                        w.Write((byte)8);
                        w.Write(Convert.ToDouble(value));
                        break;
                    default:
                        var text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                        if (column.Kind == ColumnKind.NChar)
                            text = text.PadRight(column.Length);
                        var bytes = Encoding.Unicode.GetBytes(text);
                        if (column.Kind != ColumnKind.NVarCharMax)
                        {
                            w.Write((ushort)bytes.Length);
                            w.Write(bytes);
                            break;
                        }
                        w.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Write(bytes.Length);
                            w.Write(bytes);
                        }
                        w.Write(0);
                        break;
                }
            }
        }

        private static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            w.Write(type);
            BVarChar(w, newValue);
            BVarChar(w, oldValue);
        }

        private static void Error(BinaryWriter w, byte token, QueryException e)
        {
            w.Write(token);
            w.Write((ushort)(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + ServerName.Length * 2 + 1 + 4));
            w.Write(e.Number);
            // The error state is always 1 here, whereas SQL Server sends a state that depends on
            // the error.
            w.Write((byte)1); // state
            w.Write(e.Severity);
            w.Write((ushort)e.Message.Length);
            w.Write(Encoding.Unicode.GetBytes(e.Message));
            BVarChar(w, ServerName);
            BVarChar(w, "");
            w.Write(e.Line);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void WriteBigEndian(BinaryWriter w, ushort value)
        {
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }
    }
}
