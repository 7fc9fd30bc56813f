/*
 * Loads a whole file into a MemoryStream, reads it through the stream path of BinaryRecordReader
 * and writes the bytes back with Save. The file is read with NativeFileWriter.ReadMapped,
 * optionally after checking that no other process holds it. Save hands the current buffer to a
 * FileWriter unless the object was opened for reading.
 */
using System.IO;
using BrowserData.Kernel32;

namespace BrowserData
{
    /// <summary>
    /// バイナリを扱うクラス
    /// </summary>
    public abstract class CacheFileStream : BinaryRecordReader
    {

        /// <summary>
        /// MemoryStream用のコンストラクタ
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="mode">アクセス権</param>
        /// <param name="useByteOrder">バイトオーダーを反転するか</param>
        protected CacheFileStream(string path, FileAccess mode, bool useByteOrder)
            : this(path,mode,useByteOrder,false)
        {
        }

        /// <summary>
        /// MemoryStream用のコンストラクタ
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="mode">アクセス権</param>
        /// <param name="useByteOrder">バイトオーダーを反転するか</param>
        /// <param name="useMainMemory">ファイルが開かれていないか確認するか</param>
        protected CacheFileStream(string path, FileAccess mode, bool useByteOrder, bool useMainMemory)
            : base(useByteOrder, false)
        {
            // Here useMainMemory only turns on the lock check. The base constructor is given
            // false, so reads go through BaseStream rather than Buffer.
            if (useMainMemory)
            {
                if (FileHelper.IsFileLocked(path))
                {
                    throw new IOException(ErrorMessages.Get("File_Opened",path));
                }
            }

            var d = NativeFileWriter.ReadMapped(path);
            // A null result (open or mapping failure) and an empty file are both reported as an
            // empty file.
            if (d == null || d.Length == 0)
            {
                throw new IOException(ErrorMessages.Get("File_Empty",path));
            }

            // A MemoryStream built over an existing array cannot grow, so writes must stay within
            // the file's length, and Save writes back exactly that many bytes.
            BaseStream = new MemoryStream(d);

            SourcePath = path;
            IsReadOnly = mode == FileAccess.Read;
        }

        /// <summary>
        /// 読み取り専用か
        /// </summary>
        protected bool IsReadOnly;

        /// <summary>
        /// 変更を書き戻して閉じる
        /// </summary>
        /// <param name="writer">書き込み先</param>
        public virtual void Save(FileWriter writer)
        {
            // IsReadOnly is set after writing so that a second Save does not write again; the
            // stream is closed in either case.
            if (!IsReadOnly && BaseStream != null)
            {
                writer.WriteAllBytes(SourcePath, ((MemoryStream)BaseStream).ToArray());
                IsReadOnly = true;
            }
            base.Close();
        }
    }
}
