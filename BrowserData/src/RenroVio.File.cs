/*
 * Provides the base reader that takes fixed-size integers, doubles and strings from binary data,
 * either from the public Buffer array at MemoryPosition or from BaseStream, as chosen once by
 * IsInMemory. Every read goes through ReadBytes. Multi-byte values are reversed by ReverseIfNeeded
 * only when the data is marked big-endian and the host is little-endian, before BitConverter turns
 * them into numbers. Seek and CurrentPosition make the same in-memory or stream choice, and
 * EncodeInt builds byte arrays in the same byte order for writing.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using BrowserData.Kernel32;

namespace BrowserData
{
    /// <summary>
    /// バイナリ読み出しのベースクラス
    /// </summary>
    public abstract class BinaryRecordReader
    {
        /// <summary>
        /// バイトオーダーを反転するか
        /// </summary>
        protected readonly bool IsBigEndian;
        /// <summary>
        /// メモリ上の配列から読みだすか
        /// </summary>
        protected readonly bool IsInMemory;
        /// <summary>
        /// 読みだしストリーム
        /// </summary>
        protected Stream BaseStream;
        /// <summary>
        /// メモリ読みだし配列
        /// </summary>
        public byte[] Buffer;
        /// <summary>
        /// メモリ読みだし位置
        /// </summary>
        protected long MemoryPosition;

        /// <summary>
        /// パース元パス
        /// </summary>
        protected string SourcePath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="useMainMemory"></param>
        /// <param name="useByteOrder"></param>
        protected BinaryRecordReader(bool useByteOrder, bool useMainMemory)
        {
            // The one-argument constructor passes true for useMainMemory, so readers built that
            // way use Buffer and MemoryPosition, and Buffer must be filled before the first read.
            this.IsBigEndian = useByteOrder;
            this.IsInMemory = useMainMemory;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="useByteOrder"></param>
        protected BinaryRecordReader(bool useByteOrder)
            : this(useByteOrder, true)
        {
     
        }


        /// <summary>
        /// リソースの開放
        /// </summary>
        public virtual void Close()
        {
            // Errors while closing are logged, not thrown, and BaseStream keeps its reference
            // afterwards.
            try
            {
                if (BaseStream != null)
                {
                    BaseStream.Close();
                }
            }
            catch (Exception e)
            {
                FileHelper.Exception(e);
            }
        }

        /// <summary>
        /// 現在の当たり判定位置を取得
        /// </summary>
        /// <returns></returns>
        protected long CurrentPosition()
        {
            // In stream mode the position is the stream's own, so it moves with every read, write
            // and seek on BaseStream.
            return IsInMemory ? MemoryPosition : BaseStream.Position;
        }

        /// <summary>
        /// 可変BITサイズの上位と下位を入れ替えてuint型に変換  変換サイズは4byte
        /// </summary>
        /// <param name="sizeofUint">変換BITサイズ(2～4) </param>
        /// <returns>Big-Endian値</returns>
        /// <exception cref="ArgumentException">BiteIntegerLength不正</exception>
        public uint ReadUIntOfSize(int sizeofUint)
        {
            // For example, a size of 3 reads three bytes through ReadUInt24. Any size outside 1 to
            // 4 throws ArgumentException before anything is read, so the position does not move.
            switch (sizeofUint)
            {
                case 3:
                    return ReadUInt24();
                case 1:
                    return ReadByte();
                case 2:
                    return ReadUInt16();
                case 4:
                    return ReadUInt32();
                default:
                    throw new ArgumentException(ErrorMessages.Get("Int_Value_Invalid", sizeofUint));
            }
        }

        /// <summary>
        /// 値の上位と下位を入れ替えてuint型に変換  変換サイズは4byte
        /// </summary>
        /// <returns>Big-Endian値</returns>
        public uint ReadUInt32()
        {
            // For example, with IsBigEndian set on a little-endian host, the bytes 00 00 01 02 are
            // reversed to 02 01 00 00, which gives 0x102, that is 258.
            var bytes = ReadBytes(4, true);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// 値の上位と下位を入れ替えてuint型に変換  変換サイズは3byte
        /// </summary>
        /// <returns>Big-Endian値</returns>
        public uint ReadUInt24()
        {
            // The three bytes go into positions 1 to 3, with position 0 left zero, unless the data
            // is read in native little-endian order, where they go into positions 0 to 2. For big-endian
            // data on a little-endian host, 01 02 03 becomes 00 01 02 03. That is reversed to 03
            // 02 01 00, which reads as 0x010203.
            var buffer = new byte[4]; 
            // ReadBytes is told not to reverse here, because the three bytes can only be reversed
            // correctly after being padded to four.
            ReadBytes(3,false).CopyTo(buffer, (IsBigEndian || !BitConverter.IsLittleEndian) ? 1 : 0);
            
            ReverseIfNeeded(buffer);
            return BitConverter.ToUInt32(buffer, 0);
        }

        /// <summary>
        /// 値の上位と下位を入れ替えてushort型に変換  変換サイズは2byte
        /// </summary>
        /// <returns>Big-Endian値</returns>
        public ushort ReadUInt16()
        {
            var bytes = ReadBytes(2, true);
            return BitConverter.ToUInt16(bytes, 0);
        }
        /// <summary>
        /// byte型に変換  変換サイズは1byte
        /// </summary>
        /// <returns>Big-Endian値</returns>
        public byte ReadByte()
        {
            // A single byte has no order, so it is never reversed.
            var bytes = ReadBytes(1,false);
            return bytes[0];
        }

        /// <summary>
        /// 値の上位と下位を入れ替えてdouble型に変換  変換サイズは8byte
        /// </summary>
        /// <returns>Big-Endian値</returns>
        public double ReadDouble()
        {
            var bytes = ReadBytes(8, true);
            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// 値の上位と下位を入れ替えてlong型に変換  変換サイズは8byte
        /// </summary>
        /// <returns>Big-Endian値</returns>
        public long ReadInt64()
        {
            var bytes = ReadBytes(8, true);
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// データをnullによって区切られた文字に変換
        /// </summary>
        /// <param name="length">文字列長</param>
        /// <param name="encoding">文字コード</param>
        /// <returns>文字列</returns>
        public string ReadEncodedString(long length, Encoding encoding)
        {
            // A length of zero or less reads nothing, returns an empty string and leaves the
            // position unchanged. The bytes are decoded as they are, so any zero bytes within the
            // length stay in the string.
            var buff = length > 0 ? ReadBytes((uint)length, false) : null;

            return buff != null ? encoding.GetString(buff) : "";
        }

        /// <summary>
        /// データをASCII文字配列に変換
        /// </summary>
        /// <param name="length">文字列長</param>
        /// <returns>文字列</returns>
        public string ReadAsciiString(long length)
        {
            return ReadEncodedString(length, Encoding.ASCII);
        }

        /// <summary>
        /// ストリームが現在位置から読みだす
        /// </summary>
        /// <param name="byteSize">読みだす長さ</param>
        /// <param name="shouldReverse">Little-Endianで格納されたデータを、Big-Endianの値に変更するのなら真</param>
        /// <returns>バイナリ</returns>
        public byte[] ReadBytes(uint byteSize, bool shouldReverse)
        {
            var bytes = new byte[byteSize];

            if (IsInMemory)
            {
                try
                {
                    // Array.Copy throws if the range runs past Buffer, or if Buffer is null, and
                    // both cases become EndOfStreamException. MemoryPosition advances only after a
                    // full copy, so a failed read leaves it unchanged.
                    Array.Copy(this.Buffer, MemoryPosition, bytes, 0, byteSize);
                    MemoryPosition += byteSize;
                }
                catch
                {
                    throw new EndOfStreamException(ErrorMessages.Get("End_Of_Stream_Error"));
                }
            }
            else
            {
                // Only one Read call is made, so getting fewer bytes than asked counts as the end
                // of data. The stream's position still moves by the bytes that Read did return.
                if (BaseStream.Read(bytes, 0, (int)byteSize) < byteSize)
                {
                    throw new EndOfStreamException(ErrorMessages.Get("End_Of_Stream_Error"));
                }
            }

            if (shouldReverse) ReverseIfNeeded(bytes);

            return bytes;
        }

        /// <summary>
        /// 値を反転する
        /// </summary>
        /// <param name="bytes">反転元配列</param>
        protected void ReverseIfNeeded(byte[] bytes)
        {
            // Bytes are reversed only when the data is big-endian and the host is little-endian;
            // in every other case they are left as read.
            if (bytes == null || !BitConverter.IsLittleEndian || !IsBigEndian) return;
                Array.Reverse(bytes);
        }



        /// <summary>
        /// 現在の当たり判定位置を変更
        /// </summary>
        /// <param name="value">新しい当たり判定位置</param>
        /// <param name="origin">アドレスを比較する元位置</param>
        /// <returns>新しい当たり判定位置</returns>
        public long Seek(long value, SeekOrigin origin)
        {
            if(this.IsInMemory)
            {
                switch (origin)
                {
                    case SeekOrigin.End:
                        // In memory, End counts from the last byte: with a 10-byte Buffer, Seek(0,
                        // SeekOrigin.End) gives 9 and Seek(-2, SeekOrigin.End) gives 7. No range
                        // check is made here; a position outside Buffer shows up at the next read
                        // as EndOfStreamException.
                        MemoryPosition = (Buffer.Length - 1) + value;
                        break;
                    case SeekOrigin.Begin:
                        MemoryPosition = value;
                        break;
                    case SeekOrigin.Current:
                        MemoryPosition += value;
                        break;
                }

                return MemoryPosition;
            }

            // In stream mode the seek is passed straight to the stream, with the stream's own
            // meaning for each origin.
            return this.BaseStream.Seek(value, origin);
        }

        /// <summary>
        /// 現在の当たり判定位置を変更
        /// </summary>
        /// <param name="value">新しい当たり判定位置</param>
        /// <returns>新しい当たり判定位置</returns>
        public long SeekFromStart(long value)
        {
            return Seek(value,SeekOrigin.Begin);
        }

        /// <summary>
        /// 指定配列を記入
        /// </summary>
        /// <param name="bytes">記入対象配列</param>
        public void WriteBytes(byte[] bytes)
        {
            // Writes always go to BaseStream at its current position, even when reads come from
            // Buffer.
            this.BaseStream.Write(bytes,0,bytes.Length);
        }

        /// <summary>
        /// 指定配列を記入
        /// </summary>
        /// <param name="text">配列化文字列</param>
        public void WriteString(string text)
        {
            // The text is written as UTF-8 bytes, with no length prefix and no terminator.
            this.WriteBytes(System.Text.Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// 指定した値の配列を作成
        /// </summary>
        /// <param name="value">変換する値</param>
        /// <param name="size">サイズ(byte)</param>
        protected byte[] EncodeInt(uint value, uint size)
        {
            // Values wider than size are cut to their low bytes: 0x1234 with size 1 gives 0x34.
            byte[] bytes;
            switch (size)
            {
                case 1:
                    bytes = new[] { (byte)value };
                    break;
                case 2:
                    bytes = BitConverter.GetBytes((ushort)value);
                    break;
                case 3:
                    // For size 3 the low three bytes are kept. On a little-endian host, 0x010203
                    // gives 03 02 01, which ReverseIfNeeded below turns into 01 02 03 for
                    // big-endian data. On a big-endian host, the copy instead skips the leading
                    // high byte of 00 01 02 03.
                    var temp = BitConverter.GetBytes(value);
                    bytes = new byte[3];
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Copy(temp,0 ,bytes,0 , 3);
                    }
                    else
                    {
                        Array.Copy(temp, 1, bytes, 0, 3);
                    }
                    break;
                case 4:
                    bytes = BitConverter.GetBytes(value);
                    break;
                default:
                    throw new ArgumentException(ErrorMessages.Get("Int_Value_Invalid", size));
            }
            // The same reversal rule as for reading applies, so a value that fits in size comes
            // back unchanged when read with ReadUIntOfSize of the same size.
            ReverseIfNeeded(bytes);
            return bytes;
        }
    }
}
