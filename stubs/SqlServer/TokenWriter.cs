// Part of the SQL Server stand-in: writes the TDS tokens of a reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// The wire types a result column is sent as.
    /// </summary>
    public enum WireType { Bit, Int, BigInt, Float, Decimal, NVarChar }

    public class ResultColumn
    {
        public string Name;
        public WireType Type;
        public byte Precision = 18;
        public byte Scale;
    }

    public class TokenWriter
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream _out = new MemoryStream();

        public byte[] ToArray()
        {
            return _out.ToArray();
        }

        public void Byte(byte b)
        {
            _out.WriteByte(b);
        }

        public void Bytes(byte[] bytes)
        {
            _out.Write(bytes, 0, bytes.Length);
        }

        public void UInt16BigEndian(int value)
        {
            Byte((byte)(value >> 8));
            Byte((byte)value);
        }

        private void UInt16(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public static byte[] BVarChar(string value)
        {
            byte[] chars = Encoding.Unicode.GetBytes(value);
            byte[] result = new byte[chars.Length + 1];
            result[0] = (byte)value.Length;
            Buffer.BlockCopy(chars, 0, result, 1, chars.Length);
            return result;
        }

        public static byte[] BVarByte(byte[] value)
        {
            byte[] result = new byte[value.Length + 1];
            result[0] = (byte)value.Length;
            Buffer.BlockCopy(value, 0, result, 1, value.Length);
            return result;
        }

        /// <summary>
        /// An environment change; both values come with their length prefix.
        /// </summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UInt16(1 + newValue.Length + oldValue.Length);
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        public void LoginAck()
        {
            byte[] name = BVarChar("Microsoft SQL Server");
            Byte(0xAD);
            UInt16(1 + 4 + name.Length + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            Bytes(name);
            Bytes(new byte[] { 16, 0, 0, 0 });
        }

        public void Error(int number, byte severity, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            byte[] server = BVarChar("JALDETIA-STANDIN");
            Byte(0xAA);
            UInt16(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
            Bytes(BitConverter.GetBytes(number));
            Byte(1);
            Byte(severity);
            UInt16(message.Length);
            Bytes(text);
            Bytes(server);
            Byte(0);
            Bytes(BitConverter.GetBytes(1));
        }

        /// <summary>
        /// DONE: status 0x01 more results follow, 0x02 error, 0x10 the count is valid.
        /// </summary>
        public void Done(int status, int command, long rowCount)
        {
            Byte(0xFD);
            UInt16(status);
            UInt16(command);
            Bytes(BitConverter.GetBytes(rowCount));
        }

        public void ColumnMetadata(IList<ResultColumn> columns)
        {
            Byte(0x81);
            UInt16(columns.Count);
            foreach (ResultColumn column in columns)
            {
                Bytes(BitConverter.GetBytes(0));
                UInt16(0x0001);
                switch (column.Type)
                {
                    case WireType.Bit:
                        Byte(0x68);
                        Byte(1);
                        break;
                    case WireType.Int:
                        Byte(0x26);
                        Byte(4);
                        break;
                    case WireType.BigInt:
                        Byte(0x26);
                        Byte(8);
                        break;
                    case WireType.Float:
                        Byte(0x6D);
                        Byte(8);
                        break;
                    case WireType.Decimal:
                        Byte(0x6A);
                        Byte(17);
                        Byte(column.Precision);
                        Byte(column.Scale);
                        break;
                    default:
                        // nvarchar(max): values go as partially length-prefixed chunks.
                        Byte(0xE7);
                        UInt16(0xFFFF);
                        Bytes(Collation);
                        break;
                }
                Bytes(BVarChar(column.Name));
            }
        }

        public void Row(IList<ResultColumn> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                Value(columns[i], values[i]);
            }
        }

        private void Value(ResultColumn column, object value)
        {
            if (value == null || value is DBNull)
            {
                if (column.Type == WireType.NVarChar)
                {
                    Bytes(BitConverter.GetBytes(ulong.MaxValue));
                }
                else
                {
                    Byte(0);
                }
                return;
            }
            switch (column.Type)
            {
                case WireType.Bit:
                    Byte(1);
                    Byte(Convert.ToInt64(value) != 0 ? (byte)1 : (byte)0);
                    break;
                case WireType.Int:
                    Byte(4);
                    Bytes(BitConverter.GetBytes(Convert.ToInt32(value)));
                    break;
                case WireType.BigInt:
                    Byte(8);
                    Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
                    break;
                case WireType.Float:
                    Byte(8);
                    Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                case WireType.Decimal:
                    decimal d = Math.Round(Convert.ToDecimal(value), column.Scale);
                    decimal scaled = Math.Abs(d);
                    for (int s = 0; s < column.Scale; s++)
                    {
                        scaled *= 10;
                    }
                    int[] bits = decimal.GetBits(decimal.Truncate(scaled));
                    Byte(17);
                    Byte(d < 0 ? (byte)0 : (byte)1);
                    Bytes(BitConverter.GetBytes(bits[0]));
                    Bytes(BitConverter.GetBytes(bits[1]));
                    Bytes(BitConverter.GetBytes(bits[2]));
                    Bytes(BitConverter.GetBytes(0));
                    break;
                default:
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((ulong)text.Length));
                    if (text.Length > 0)
                    {
                        Bytes(BitConverter.GetBytes(text.Length));
                        Bytes(text);
                    }
                    Bytes(BitConverter.GetBytes(0));
                    break;
            }
        }
    }
}
