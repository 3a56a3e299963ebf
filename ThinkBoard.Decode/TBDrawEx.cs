/*
 * Holds one decoded handwriting point with its drawing instruction value, which is zero in a
 * default instance. The Point property builds a new System.Windows.Point from x and y each time it
 * is read.
 */
using System.Windows;

namespace ThinkBoard.Decode
{
    /// <summary>
    /// 描画指示値に変換した手書きデータ（既定値は「描画なし」）
    /// </summary>
    public struct TBDrawEx
    {
        /// <summary>X座標</summary>
        public int x;
        /// <summary>Y座標</summary>
        public int y;
        /// <summary>描画指示値（動作 0xFF、色 0xF00、太さ 0xF0000、カーソル種別 0xF000000）</summary>
        public uint type;

        public TBDrawEx(int x, int y, uint type)
        {
            this.x = x;
            this.y = y;
            this.type = type;
        }

        /// <summary>座標</summary>
        public Point Point { get { return new Point(x, y); } }
    }
}
