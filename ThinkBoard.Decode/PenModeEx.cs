/*
 * Pairs a handwriting code with its drawing instruction value; the constructor sets both fields
 * together.
 */
using System;

namespace ThinkBoard.Decode
{
    /// <summary>
    /// 手書きコードと描画指示値の組
    /// </summary>
    public struct PenModeEx
    {
        /// <summary>手書きコード</summary>
        public Int16 code;
        /// <summary>描画指示値</summary>
        public uint data;

        public PenModeEx(Int16 code, uint data)
        {
            this.code = code;
            this.data = data;
        }
    }
}
