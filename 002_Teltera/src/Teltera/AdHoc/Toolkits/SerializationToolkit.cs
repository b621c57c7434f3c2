/*
 * Converts an IDbCommand to a Base64 string and back, so a query and its parameters can travel as
 * text. The format written by BinaryWriter is: the command text, the parameter count, then for
 * each parameter its name, its DbType as an int, a has-value flag, and a payload that depends on
 * the type. DeserializeIDbCommand reads exactly this sequence, so any change to one switch needs
 * the same change in the other. Text that starts with BUILDREPORT or the serialized-query header
 * passes through both methods as plain text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// Function pack to do serialization & deserialization.
    /// </summary>
    internal static class SerializationToolkit
    {
        /// <summary>
        /// Command text that begins with this header counts as already serialized and is never
        /// Base64-encoded again.
        /// </summary>
        internal const string SerializedSqlCommandHeader = "SERIALIZEDNATIVESQLQUERY";

        /// <summary>
        /// Serialize IDbCommand (with parameters) to string (if it's SQL query), or BUILDREPORT command to string
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        internal static string SerializeIDbCommand(IDbCommand cmd)
        {
            // Pass-through commands are returned as their text, with no parameters encoded.
            if (cmd.CommandText.StartsWith("BUILDREPORT") || cmd.CommandText.StartsWith(SerializedSqlCommandHeader)) return cmd.CommandText;
            string result;
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    bw.Write(cmd.CommandText);
                    bw.Write(cmd.Parameters.Count);
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        var p = (IDataParameter)cmd.Parameters[i];
                        bw.Write(p.ParameterName);
                        bw.Write((int)p.DbType);
                        // Null and DBNull both write only a false flag. On reading, both come back
                        // as a plain null value.
                        if (p.Value == null || Convert.IsDBNull(p.Value))
                        {
                            bw.Write(false);
                            continue;
                        }
                        bw.Write(true);
                        // Each cast unboxes to the exact type that matches the DbType. A value of
                        // a different runtime type, such as a long under DbType.Int32, throws
                        // InvalidCastException.
                        switch (p.DbType)
                        {
                            case DbType.Binary:
                                // The byte count comes first, so the reader knows how many bytes
                                // to take.
                                bw.Write(((byte[])p.Value).Length);
                                bw.Write((byte[])p.Value);
                                break;
                            case DbType.Boolean:
                                bw.Write((bool)p.Value);
                                break;
                            case DbType.Byte:
                                bw.Write((byte)p.Value);
                                break;
                            case DbType.Currency:
                            case DbType.Decimal:
                            case DbType.VarNumeric:
                                bw.Write((decimal)p.Value);
                                break;
                            case DbType.Date:
                            case DbType.DateTime:
                            case DbType.Time:
                            case DbType.DateTime2:
                                // ToBinary keeps the DateTime Kind, which FromBinary restores on
                                // the other side.
                                bw.Write(((DateTime)p.Value).ToBinary());
                                break;
                            case DbType.DateTimeOffset:
                                // Stored as two Int64 values, the clock ticks and the offset
                                // ticks, which the reader passes back to the DateTimeOffset
                                // constructor.
                                bw.Write(((DateTimeOffset)p.Value).Ticks);
                                bw.Write(((DateTimeOffset)p.Value).Offset.Ticks);
                                break;
                            case DbType.Double:
                                //special case for decimals, people are using decimal (6,4) in order to save space in MySql and then running into issue
                                bool isDecimal = p.Value is decimal;
                                // The extra flag lets a decimal stored under DbType.Double come
                                // back as a decimal rather than a double.
                                bw.Write(isDecimal);
                                if (isDecimal)
                                {
                                    bw.Write((decimal)p.Value);
                                }
                                else
                                    bw.Write((double)p.Value);
                                break;
                            case DbType.Int16:
                                bw.Write((short)p.Value);
                                break;
                            case DbType.Int32:
                                bool isUShort = p.Value is ushort;
                                // The flag records a ushort stored under Int32, so the reader
                                // knows to read two bytes instead of four.
                                bw.Write(isUShort);
                                if (isUShort)
                                {
                                    bw.Write((ushort)p.Value);
                                }
                                else
                                    bw.Write((Int32)p.Value);
                                break;
                            case DbType.Int64:
                                if (p.Value is UInt32)
                                {
                                    // Type code 0 means UInt32 and 1 means UInt64; the reader
                                    // treats any other code as Int64.
                                    bw.Write((byte)0);
                                    bw.Write((UInt32)p.Value);
                                }
                                else if (p.Value is UInt64)
                                {
                                    bw.Write((byte)1);
                                    bw.Write((UInt64)p.Value);
                                }
                                else
                                {
                                    bw.Write((byte)2);
                                    bw.Write((Int64)p.Value);
                                }
                                break;
                            case DbType.Single:
                                bw.Write((float)p.Value);
                                break;
                            case DbType.UInt16:
                                bw.Write((UInt16)p.Value);
                                break;
                            case DbType.UInt32:
                                bw.Write((UInt32)p.Value);
                                break;
                            case DbType.UInt64:
                                bw.Write((UInt64)p.Value);
                                break;
                            default:
                                // Other types, such as strings or Guids, are written as ToString()
                                // text and come back as strings.
                                bw.Write(p.Value.ToString());
                                break;
                        }
                    }
                }
                // ToArray is called after the writer's using block ends, so the writer has been
                // flushed and all written data is included.
                result =  Convert.ToBase64String(ms.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Deserialize a sql query (with parameters) that is serialized by Base64, or the BUILDREPORT command
        /// </summary>
        /// <param name="serialized"></param>
        /// <param name="driver"></param>
        /// <returns></returns>
        internal static IDbCommand DeserializeIDbCommand(string serialized, Teltera.AdHoc.Database.Driver driver)
        {
            // Pass-through text is handed straight to the driver as a command, with no parameters.
            if (serialized.StartsWith("BUILDREPORT") || serialized.StartsWith(SerializedSqlCommandHeader)) return driver.CreateCommand(serialized);
            IDbCommand result;
            using (var ms = new MemoryStream(Convert.FromBase64String(serialized)))
            {
                using (var br = new BinaryReader(ms))
                {
                    string commandText = br.ReadString();
                    // For a fusion driver, connections are picked by matching commandText; the
                    // default one is preferred, otherwise the first. From then on, both
                    // CreateCommand and CreateParameter use that connection's underlying driver.
                    // If nothing matches, the original driver stays.
                    if (driver is Teltera.Fusion.IFusionDriverInternal)
                    {
                        //detect connection based on commandText
                        var possibleFusionConnections = ((Teltera.Fusion.IFusionDriverInternal)driver).PickupConnectionsByEntityNamePart(commandText);
                        if(possibleFusionConnections.Count > 0)
                        {
                            var wantedFusionConnection = possibleFusionConnections.FirstOrDefault(fc => fc.IsDefault) ?? possibleFusionConnections[0];
                            driver = wantedFusionConnection.UnderlyingDriver;
                        }
                    }
                    result = driver.CreateCommand(commandText);
                    // The count is read right after the text, in the same order the writer used.
                    int paramCount = br.ReadInt32();
                    for (int i = 0; i < paramCount; i++)
                    {
                        string name = br.ReadString();
                        object value = null;
                        // The name is read first and the DbType second, matching the writer. The
                        // DbType then decides how the payload is read.
                        var dbType = (DbType)br.ReadInt32();
                        if (br.ReadBoolean())
                        {
                            switch (dbType)
                            {
                                case DbType.Binary:
                                    int length = br.ReadInt32();
                                    value = br.ReadBytes(length);
                                    break;
                                case DbType.Boolean:
                                    value = br.ReadBoolean();
                                    break;
                                case DbType.Byte:
                                    value = br.ReadByte();
                                    break;
                                case DbType.Currency:
                                case DbType.Decimal:
                                case DbType.VarNumeric:
                                    value = br.ReadDecimal();
                                    break;
                                case DbType.Date:
                                case DbType.DateTime:
                                case DbType.Time:
                                case DbType.DateTime2:
                                    value = DateTime.FromBinary(br.ReadInt64());
                                    break;
                                case DbType.DateTimeOffset:
                                    var ticks = br.ReadInt64();
                                    var offSetTicks = br.ReadInt64();
                                    value = new DateTimeOffset(ticks, new TimeSpan(offSetTicks));
                                    break;
                                case DbType.Double:
                                    //special case for decimals, people are using decimal (6,4) in order to save space in MySql and then running into issue
                                     if (!br.ReadBoolean())
                                    value = br.ReadDouble();
                                     else
                                         value = br.ReadDecimal();
                                    break;
                                case DbType.Int16:
                                    value = br.ReadInt16();
                                    break;
                                case DbType.Int32:
                                    if (!br.ReadBoolean())
                                        value = br.ReadInt32();
                                    else
                                        value = br.ReadUInt16();
                                   
                                    break;
                                case DbType.Int64:
                                    // Codes 0 and 1 pick UInt32 and UInt64; any other byte reads a
                                    // signed Int64.
                                    var code = br.ReadByte();
                                    if (code == 0)
                                        value = br.ReadUInt32();
                                    else if (code == 1)
                                        value = br.ReadUInt64();
                                    else
                                        value = br.ReadInt64();
                                    break;
                                case DbType.Single:
                                    value = br.ReadSingle();
                                    break;
                                case DbType.UInt16:
                                    value = br.ReadUInt16();
                                    break;
                                case DbType.UInt32:
                                    value = br.ReadUInt32();
                                    break;
                                case DbType.UInt64:
                                    value = br.ReadUInt64();
                                    break;
                                default:
                                    value = br.ReadString();
                                    break;
                            }

                        }
                        
                        // A parameter is added even when its value is null, so the parameter count
                        // matches what was written.
                        result.Parameters.Add(driver.CreateParameter(name, value, dbType));
                    }
                }
            }
            return result;
        }
    }
}
