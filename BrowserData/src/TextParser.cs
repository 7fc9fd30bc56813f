using System.Text;
using System.IO;
using System.Security.Cryptography;
using BrowserData.Wininet;

namespace BrowserData
{
    /// <summary>
    /// ファイルのパースの共通クラス
    /// </summary>
    public abstract class TextParser
    {
        ///<summary>
        /// タブ
        ///</summary>
        protected const char Tab = '\t';

        /// <summary>
        /// パース位置
        /// </summary>
        protected int Position;

        /// <summary>
        /// パース用文字配列
        /// </summary>
        protected char[] Source;

        /// <summary>
        /// パース用文字配列数
        /// </summary>
        protected int Length;

        /// <summary>
        /// 行数
        /// </summary>
        protected int Line;

        /// <summary>
        /// 列カウンター
        /// </summary>
        protected int Column;

        /// <summary>
        /// パース結果
        /// </summary>
        public object Result;

        /// <summary>
        /// 解析
        /// </summary>
        /// <returns></returns>
        protected abstract object ParseValue();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="source">解析対象文字列</param>
        protected TextParser(string source)
        {
            this.Position = 0;
            // A null source fails here with NullReferenceException.
            this.Source = source.ToCharArray();
            this.Length = this.Source.Length;
            this.Line = 1;
            this.Column = 1;

            // ParseValue is virtual and runs from this constructor, before any derived constructor
            // body, so it may rely only on the fields set above. A null result, as for empty or
            // whitespace-only text or a top-level null, throws IOException.
            Result = ParseValue();
            if (Result == null)
            {
                throw new IOException(ErrorMessages.Get("Parser_Source_Invalid"));
            }
        }

        /// <summary>
        /// 整形付き文字列変換
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="en"></param>
        /// <param name="tabCount"></param>
        protected void AppendIndented(StringBuilder builder, object en, int tabCount)
        {
            // A zero or negative tabCount adds no tabs.
            while (tabCount > 0)
            {
                builder.Append(Tab);
                tabCount--;
            }
            builder.Append(en);
        }

        /// <summary>
        /// エラー情報文字列の生成
        /// </summary>
        /// <param name="code"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        protected string FormatError(string code, params object[] args)
        {
            // Line and Column start at 1 and are advanced by the subclass as it reads.
            return ErrorMessages.Get(code, Line, Column, args);
        }
    }
}
