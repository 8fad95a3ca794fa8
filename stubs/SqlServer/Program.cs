// 替身：代替 Microsoft SQL Server（這台機器上沒有 SQL Server）。
// 以 TDS 7.4 協定回應 Mono 的 System.Data.SqlClient，把 SQL 交給 SQLite 執行，每個資料庫是資料夾裡的一個 SQLite 檔。
// 用法：SqlServer [埠號，預設 1433] [資料夾，預設 data]
using Microsoft.Data.Sqlite;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

int gPort = args.Length > 0 ? int.Parse(args[0]) : 1433;
string gDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
byte[] gCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
Directory.CreateDirectory(gDataPath);
var gListener = new TcpListener(IPAddress.Loopback, gPort);
gListener.Start();
Console.WriteLine("SQL Server 替身：127.0.0.1:{0}，資料夾 {1}", gPort, gDataPath);
while (true)
{
    var jClient = gListener.AcceptTcpClient();
    _ = Task.Run(() => Serve(jClient));
}

// 處理一條連線：每個要求訊息回一個表格式回應
void Serve(TcpClient pClient)
{
    using var jStream = pClient.GetStream();
    string jDbName = "master";
    try
    {
        while (true)
        {
            byte[] jData = ReadMessage(jStream, out byte jType);
            var jOut = new BinaryWriter(new MemoryStream());
            if (jType == 0x12) // PRELOGIN：不支援加密
                jOut.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2, 0, 0 });
            else if (jType == 0x10) // LOGIN7：只取資料庫名稱，帳號密碼一律接受
            {
                int jOffset = BitConverter.ToUInt16(jData, 68), jLength = BitConverter.ToUInt16(jData, 70);
                if (jLength > 0) jDbName = Encoding.Unicode.GetString(jData, jOffset, jLength * 2);
                Token(jOut, 0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(w, "Microsoft SQL Server"); w.Write(new byte[] { 15, 0, 0, 0 }); });
                Token(jOut, 0xE3, w => { w.Write((byte)1); BVarChar(w, jDbName); BVarChar(w, ""); });
                Token(jOut, 0xE3, w => { w.Write((byte)7); w.Write((byte)5); w.Write(gCollation); w.Write((byte)0); });
                Done(jOut, 0, 0);
            }
            else
            {
                try
                {
                    int jHeadersLength = BitConverter.ToInt32(jData, 0);
                    if (jType == 0x01) // SQL Batch
                        Execute(jOut, jDbName, Encoding.Unicode.GetString(jData, jHeadersLength, jData.Length - jHeadersLength), new());
                    else if (jType == 0x03) // RPC：sp_executesql
                    {
                        var jValues = ReadRpcParameters(jData);
                        Execute(jOut, jDbName, jValues[0].Value, jValues.Skip(2).ToList());
                    }
                    else throw new NotSupportedException("不支援的封包類型 " + jType);
                }
                catch (Exception ex)
                {
                    // Every failure is reported as error number 50000 with severity 16. SQL Server
                    // instead gives each error its own number.
                    Token(jOut, 0xAA, w => { w.Write(50000); w.Write((byte)1); w.Write((byte)16); w.Write((ushort)ex.Message.Length); w.Write(Encoding.Unicode.GetBytes(ex.Message)); BVarChar(w, Dns.GetHostName()); BVarChar(w, ""); w.Write(1); });
                    Done(jOut, 0x02, 0);
                }
            }
            Send(jStream, ((MemoryStream)jOut.BaseStream).ToArray());
        }
    }
    catch (EndOfStreamException) { }
    catch (IOException) { }
}

// 讀取一個完整訊息（可能分成多個封包）
byte[] ReadMessage(Stream pStream, out byte pType)
{
    var jMessage = new MemoryStream();
    byte[] jHeader = new byte[8];
    do
    {
        pStream.ReadExactly(jHeader);
        byte[] jPayload = new byte[(jHeader[2] << 8 | jHeader[3]) - 8];
        pStream.ReadExactly(jPayload);
        jMessage.Write(jPayload);
    } while ((jHeader[1] & 0x01) == 0);
    pType = jHeader[0];
    return jMessage.ToArray();
}

// 把回應切成 4096 位元組以內的封包送出
void Send(Stream pStream, byte[] pData)
{
    for (int jIndex = 0, jPacketId = 1; jIndex < pData.Length; jIndex += 4088, jPacketId++)
    {
        int jSize = Math.Min(4088, pData.Length - jIndex);
        bool jIsLast = jIndex + jSize == pData.Length;
        pStream.Write(new byte[] { 0x04, (byte)(jIsLast ? 1 : 0), (byte)((jSize + 8) >> 8), (byte)(jSize + 8), 0, 0, (byte)jPacketId, 0 });
        pStream.Write(pData, jIndex, jSize);
    }
}

// 讀取 sp_executesql 的參數：第一個是 SQL，第二個是參數宣告，其後是參數值（NVARCHAR）
List<KeyValuePair<string, string>> ReadRpcParameters(byte[] pData)
{
    int i = BitConverter.ToInt32(pData, 0);
    int jNameLength = BitConverter.ToUInt16(pData, i);
    i += jNameLength == 0xFFFF ? 4 : 2 + jNameLength * 2;
    i += 2;
    var jValues = new List<KeyValuePair<string, string>>();
    while (i < pData.Length)
    {
        string jName = Encoding.Unicode.GetString(pData, i + 1, pData[i] * 2);
        i += 1 + pData[i] * 2 + 1;
        if (pData[i] != 0xE7) throw new NotSupportedException("只支援 NVARCHAR 參數：" + jName);
        bool jIsPlp = BitConverter.ToUInt16(pData, i + 1) == 0xFFFF;
        i += 8;
        var jValue = new MemoryStream();
        bool jIsNull;
        if (jIsPlp)
        {
            jIsNull = BitConverter.ToUInt64(pData, i) == ulong.MaxValue;
            i += 8;
            if (!jIsNull)
            {
                for (int jChunk; (jChunk = BitConverter.ToInt32(pData, i)) > 0; i += 4 + jChunk) jValue.Write(pData, i + 4, jChunk);
                i += 4;
            }
        }
        else
        {
            int jLength = BitConverter.ToUInt16(pData, i);
            jIsNull = jLength == 0xFFFF;
            if (!jIsNull) jValue.Write(pData, i + 2, jLength);
            i += 2 + (jIsNull ? 0 : jLength);
        }
        jValues.Add(new(jName, jIsNull ? null : Encoding.Unicode.GetString(jValue.ToArray())));
    }
    return jValues;
}

// 開啟資料庫，並加上 SQL Server 的 SERVERPROPERTY 函式
SqliteConnection Open(string pDbName)
{
    var jCn = new SqliteConnection("Data Source=" + Path.Combine(gDataPath, pDbName + ".db"));
    jCn.Open();
    // SERVERPROPERTY here knows only MachineName and returns null for any other name. SQL Server's
    // version answers many property names.
    jCn.CreateFunction("SERVERPROPERTY", (string pName) => pName == "MachineName" ? Dns.GetHostName() : null);
    return jCn;
}

// 執行 SQL，把結果寫成 COLMETADATA、ROW、DONE
void Execute(BinaryWriter pOut, string pDbName, string pSql, List<KeyValuePair<string, string>> pParameters)
{
    var jBackup = Regex.Match(pSql, @"^\s*BACKUP\s+DATABASE\s+\[((?:[^\]]|\]\])*)\]\s+TO\s+DISK\s*=\s*(@\w+)", RegexOptions.IgnoreCase);
    if (jBackup.Success)
    {
        // BACKUP DATABASE [名稱] TO DISK = @路徑 WITH INIT：以 VACUUM INTO 寫出資料庫的複本，覆寫舊檔
        string jPath = pParameters.First(x => x.Key == jBackup.Groups[2].Value).Value;
        File.Delete(jPath);
        using var jBackupCn = Open(jBackup.Groups[1].Value.Replace("]]", "]"));
        using var jBackupCmd = jBackupCn.CreateCommand();
        jBackupCmd.CommandText = "VACUUM INTO $path";
        jBackupCmd.Parameters.AddWithValue("$path", jPath);
        jBackupCmd.ExecuteNonQuery();
        Done(pOut, 0, 0);
        return;
    }

    using var jCn = Open(pDbName);
    using var jCmd = jCn.CreateCommand();
    jCmd.CommandText = pSql;
    foreach (var jParameter in pParameters) jCmd.Parameters.AddWithValue(jParameter.Key, (object)jParameter.Value ?? DBNull.Value);
    using var jReader = jCmd.ExecuteReader();
    do
    {
        if (jReader.FieldCount == 0) continue;
        var jRows = new List<object[]>();
        while (jReader.Read())
        {
            var jRow = new object[jReader.FieldCount];
            jReader.GetValues(jRow);
            jRows.Add(jRow);
        }
        // 欄位型別：全是整數為 BIGINT，全是數字為 FLOAT，其餘為 NVARCHAR(MAX)
        var jTypes = Enumerable.Range(0, jReader.FieldCount).Select(c =>
            jRows.All(r => r[c] is long or DBNull) ? 0x26 : jRows.All(r => r[c] is long or double or DBNull) ? 0x6D : 0xE7).ToArray();
        // Column types are inferred from the returned values, not from declared column types as
        // SQL Server reports them. An empty result, or a column that is all null, is therefore
        // sent as BIGINT.
        pOut.Write((byte)0x81);
        pOut.Write((ushort)jTypes.Length);
        for (int c = 0; c < jTypes.Length; c++)
        {
            pOut.Write(0);
            pOut.Write((ushort)1);
            pOut.Write((byte)jTypes[c]);
            if (jTypes[c] == 0xE7) { pOut.Write((ushort)0xFFFF); pOut.Write(gCollation); }
            else pOut.Write((byte)8);
            BVarChar(pOut, jReader.GetName(c));
        }
        foreach (var jRow in jRows)
        {
            pOut.Write((byte)0xD1);
            for (int c = 0; c < jTypes.Length; c++)
            {
                object jValue = jRow[c];
                if (jTypes[c] != 0xE7)
                {
                    pOut.Write((byte)(jValue is DBNull ? 0 : 8));
                    if (jValue is long jLong && jTypes[c] == 0x26) pOut.Write(jLong);
                    else if (jValue is not DBNull) pOut.Write(Convert.ToDouble(jValue));
                }
                else if (jValue is DBNull) pOut.Write(ulong.MaxValue);
                else
                {
                    // PLP：總長度、一個區塊、結尾
                    byte[] jText = Encoding.Unicode.GetBytes(Convert.ToString(jValue, System.Globalization.CultureInfo.InvariantCulture));
                    pOut.Write((ulong)jText.Length);
                    if (jText.Length > 0) { pOut.Write(jText.Length); pOut.Write(jText); }
                    pOut.Write(0);
                }
            }
        }
        Done(pOut, 0x11, jRows.Count);
    } while (jReader.NextResult());
    Done(pOut, jReader.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(0, jReader.RecordsAffected));
}

void Token(BinaryWriter pOut, byte pType, Action<BinaryWriter> pBody)
{
    var jBody = new MemoryStream();
    pBody(new BinaryWriter(jBody));
    pOut.Write(pType);
    pOut.Write((ushort)jBody.Length);
    pOut.Write(jBody.ToArray());
}

void BVarChar(BinaryWriter pOut, string pText)
{
    pOut.Write((byte)pText.Length);
    pOut.Write(Encoding.Unicode.GetBytes(pText));
}

void Done(BinaryWriter pOut, int pStatus, long pCount)
{
    pOut.Write((byte)0xFD);
    pOut.Write((ushort)pStatus);
    pOut.Write((ushort)0);
    pOut.Write(pCount);
}
