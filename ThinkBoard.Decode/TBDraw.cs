namespace ThinkBoard.Decode
{
    /// <summary>
    /// 変換済みの手書きデータ 1 件（座標と手書きコード）
    /// </summary>
    public struct TBDraw
    {
        /// <summary>X座標</summary>
        public int x;
        /// <summary>Y座標</summary>
        public int y;
        /// <summary>手書きコード（Ex_PenDrawTable の code、PMD_MIN～3202）</summary>
        public int type;
    }
}
