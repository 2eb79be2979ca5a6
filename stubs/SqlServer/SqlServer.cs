// Stand-in for SQL Server, which can't be had on these machines. It listens on 127.0.0.1:1433 and
// speaks only the part of TDS that SqlClient sends for the web parts: PRELOGIN, LOGIN7 (any login is
// accepted), SQL batches and RPC calls to sp_executesql. Each statement runs unchanged, with its
// parameters bound as parameters, in an in-memory SQLite database loaded from the SQL script given
// as the only argument.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

/// <summary>
/// Each accepted connection is served on its own background thread, and all of them share one
/// SQLite connection, locked for each statement.
/// </summary>
class SqlServer
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const byte IntN = 0x26, FltN = 0x6D, NVarChar = 0xE7;
    static SqliteConnection database;

    static void Main(string[] args)
    {
        database = new SqliteConnection("Data Source=:memory:");
        database.Open();
        using (var load = new SqliteCommand(File.ReadAllText(args[0]), database))
            load.ExecuteNonQuery();
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:1433 serving " + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                byte type;
                byte[] request;
                while ((request = ReadMessage(stream, out type)) != null)
                {
                    var answer = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    if (type == 0x12) // PRELOGIN: version 11.0, encryption not supported
                        answer.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2 });
                    else if (type == 0x10)
                        Login(answer);
                    else if (type == 1 || type == 3)
                        Query(answer, request, type == 3);
                    else
                        continue;
                    Send(stream, ((MemoryStream)answer.BaseStream).ToArray());
                }
            }
            catch (Exception e)
            {
                // A failing statement ends the whole connection here, where SQL Server would send
                // an error token and keep the session open.
                Console.WriteLine(e.Message);
            }
        }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(stream, header))
                return null;
            type = header[0];
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(stream, payload))
                return null;
            message.Write(payload, 0, payload.Length);
        } while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    static bool ReadFully(Stream stream, byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                return false;
        return true;
    }

    static void Send(Stream stream, byte[] message)
    {
        int offset = 0;
        do
        {
            int length = Math.Min(4088, message.Length - offset);
            byte last = (byte)(offset + length == message.Length ? 1 : 0);
            stream.Write(new byte[] { 4, last, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(message, offset, length);
            offset += length;
        } while (offset < message.Length);
    }

    static void Login(BinaryWriter answer)
    {
        answer.Write((byte)0xE3); // ENVCHANGE: SQL collation
        answer.Write((short)8);
        answer.Write(new byte[] { 7, 5 });
        answer.Write(Collation);
        answer.Write((byte)0);
        const string name = "SQL Server stand-in";
        answer.Write((byte)0xAD); // LOGINACK: TDS 7.4, server version 11.0
        answer.Write((short)(10 + 2 * name.Length));
        answer.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)name.Length });
        answer.Write(name.ToCharArray());
        answer.Write(new byte[] { 11, 0, 0, 0 });
        Done(answer, 0xFD, 0, 0);
    }

    static void Query(BinaryWriter answer, byte[] request, bool rpc)
    {
        var reader = new BinaryReader(new MemoryStream(request), Encoding.Unicode);
        reader.ReadBytes(reader.ReadInt32() - 4); // ALL_HEADERS
        var command = new SqliteCommand(database);
        string name;
        if (!rpc)
            command.CommandText = Encoding.Unicode.GetString(reader.ReadBytes(request.Length - (int)reader.BaseStream.Position));
        else
        {
            // The procedure ID is skipped unchecked, so every RPC is read as sp_executesql, where
            // SQL Server would run the procedure it names.
            reader.ReadBytes(6); // ProcID 10 (sp_executesql) and option flags
            command.CommandText = (string)ReadParameter(reader, out name); // @stmt
            ReadParameter(reader, out name); // @params, the parameters' declarations
            while (reader.BaseStream.Position < request.Length)
            {
                object value = ReadParameter(reader, out name);
                command.Parameters.AddWithValue(name, value);
            }
        }
        lock (database)
            using (command)
            using (SqliteDataReader rows = command.ExecuteReader())
            {
                var types = new byte[rows.FieldCount];
                answer.Write((byte)0x81); // COLMETADATA
                answer.Write((short)types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    // Columns go out only as 8-byte integers, 8-byte floats or nvarchar text, so
                    // SqlClient yields long, double or string where SQL Server would report the
                    // column's own type, such as int, decimal or datetime.
                    TypeCode code = Type.GetTypeCode(rows.GetFieldType(i));
                    types[i] = code >= TypeCode.Single && code <= TypeCode.Decimal ? FltN
                        : code >= TypeCode.SByte && code <= TypeCode.UInt64 ? IntN : NVarChar;
                    answer.Write(0); // user type
                    answer.Write((short)1); // nullable
                    answer.Write(types[i]);
                    if (types[i] == NVarChar)
                    {
                        answer.Write((short)8000);
                        answer.Write(Collation);
                    }
                    else
                        answer.Write((byte)8);
                    answer.Write((byte)rows.GetName(i).Length);
                    answer.Write(rows.GetName(i).ToCharArray());
                }
                long count = 0;
                for (; rows.Read(); count++)
                {
                    answer.Write((byte)0xD1); // ROW
                    for (int i = 0; i < types.Length; i++)
                    {
                        object value = rows.GetValue(i);
                        if (value is DBNull)
                            answer.Write(types[i] == NVarChar ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                        else if (types[i] == NVarChar)
                        {
                            string text = Convert.ToString(value);
                            answer.Write((short)(text.Length * 2));
                            answer.Write(text.ToCharArray());
                        }
                        else
                        {
                            answer.Write((byte)8);
                            if (types[i] == IntN)
                                answer.Write(Convert.ToInt64(value));
                            else
                                answer.Write(Convert.ToDouble(value));
                        }
                    }
                }
                Done(answer, (byte)(rpc ? 0xFE : 0xFD), 0x10, count);
            }
    }

    // An RPC parameter of type INTN or NVARCHAR, the types that SqlClient sends for these queries.
    static object ReadParameter(BinaryReader reader, out string name)
    {
        name = new string(reader.ReadChars(reader.ReadByte()));
        reader.ReadByte(); // status flags
        if (reader.ReadByte() == IntN)
        {
            reader.ReadByte();
            switch (reader.ReadByte())
            {
                case 0: return DBNull.Value;
                case 1: return reader.ReadByte();
                case 2: return reader.ReadInt16();
                case 4: return reader.ReadInt32();
                default: return reader.ReadInt64();
            }
        }
        reader.ReadBytes(2 + Collation.Length); // maximum length and collation
        int length = reader.ReadUInt16();
        return length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(length));
    }

    static void Done(BinaryWriter answer, byte token, short status, long count)
    {
        answer.Write(token);
        answer.Write(status);
        answer.Write((short)0xC1);
        answer.Write(count);
    }
}
