// Stand-in for Microsoft SQL Server: speaks TDS 7.4 to SqlClient on 127.0.0.1:1433 and hands each
// batch on to SQLite on the file it is given. Run: mono stubs/SqlServer.exe DATABASE-FILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

class SqlServer
{
    static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client, args[0])).Start();
        }
    }

    static void Serve(TcpClient client, string file)
    {
        using (client)
        using (SqliteConnection db = new SqliteConnection("Data Source=" + file))
        {
            db.Open();
            // This syscolumns has only id and name, with id holding the table name, unlike SQL
            // Server's, whose id is a numeric object id; Run turns object_id('x') into 'x' to
            // match.
            new SqliteCommand("create temp view syscolumns as select m.name id, p.name from main.sqlite_master m, pragma_table_info(m.name) p", db).ExecuteNonQuery();
            Stream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream);
            while (true)
            {
                MemoryStream message = new MemoryStream();
                byte[] header;
                do
                {
                    header = reader.ReadBytes(8);
                    if (header.Length < 8)
                    {
                        return;
                    }
                    byte[] part = reader.ReadBytes((header[2] << 8 | header[3]) - 8);
                    message.Write(part, 0, part.Length);
                }
                while ((header[1] & 1) == 0);
                MemoryStream answer = new MemoryStream();
                BinaryWriter w = new BinaryWriter(answer);
                if (header[0] == 0x12)
                {
                    // PRELOGIN: no encryption
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 0, 0, 0, 0, 0, 0, 2 });
                }
                else if (header[0] == 0x10)
                {
                    // LOGINACK: TDS 7.4, "SQLS"
                    w.Write(new byte[] { 0xAD, 18, 0, 1, 0x74, 0, 0, 4, 4, 0x53, 0, 0x51, 0, 0x4C, 0, 0x53, 0, 0, 0, 0, 0 });
                    // Any login is acknowledged without checking user or password, unlike SQL
                    // Server, which rejects bad credentials.
                    Done(w, 0, 0);
                }
                else if (header[0] == 1)
                {
                    byte[] batch = message.ToArray();
                    int skip = BitConverter.ToInt32(batch, 0);
                    Run(Encoding.Unicode.GetString(batch, skip, batch.Length - skip), db, w);
                }
                int length = (int)answer.Length + 8;
                stream.Write(new byte[] { 4, 1, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
                answer.WriteTo(stream);
            }
        }
    }

    static void Run(string sql, SqliteConnection db, BinaryWriter w)
    {
        sql = Regex.Replace(sql, @"object_id\('(\w+)'\)", "'$1'");
        sql = Regex.Replace(sql, @"select top (\d+) ([^;]*)", "select $2 limit $1");
        // SQLite keeps no sizes: fail where the column is missing.
        sql = Regex.Replace(sql, @"(?i)alter table (\w+) alter column (\w+)[^;]*", "select $2 from $1 limit 0");
        try
        {
            using (SqliteDataReader r = new SqliteCommand(sql, db).ExecuteReader())
            {
                do
                {
                    if (r.FieldCount == 0)
                    {
                        continue;
                    }
                    w.Write((byte)0x81);
                    w.Write((short)r.FieldCount);
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        w.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34, (byte)r.GetName(i).Length });
                        w.Write(Encoding.Unicode.GetBytes(r.GetName(i)));
                    }
                    int rows = 0;
                    for (; r.Read(); rows++)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            // Every value goes out as the Unicode text of its string form,
                            // whatever its type, where SQL Server sends each column in its own
                            // type.
                            byte[] value = Encoding.Unicode.GetBytes(r.GetValue(i).ToString());
                            w.Write((short)(r.IsDBNull(i) ? -1 : value.Length));
                            w.Write(r.IsDBNull(i) ? new byte[0] : value);
                        }
                    }
                    Done(w, 0x11, rows);
                }
                while (r.NextResult());
                Done(w, 0x10, r.RecordsAffected);
            }
        }
        catch (SqliteException e)
        {
            w.Write((byte)0xAA);
            w.Write((short)(14 + 2 * e.Message.Length));
            w.Write(new byte[] { 0x50, 0xC3, 0, 0, 1, 16 });
            w.Write((short)e.Message.Length);
            w.Write(Encoding.Unicode.GetBytes(e.Message));
            w.Write(new byte[6]);
            Done(w, 2, 0);
        }
    }

    static void Done(BinaryWriter w, int status, long rows)
    {
        w.Write((byte)0xFD);
        w.Write((short)status);
        w.Write((short)0);
        w.Write(rows);
    }
}
