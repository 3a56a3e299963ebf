using System.Windows;

namespace ThinkBoard.Decode
{
    /// <summary>
    /// ThinkBoardシリーズのデータを扱う為の各オブジェクトの基底クラス
    /// </summary>
    public class ThinkBoardData
    {
        #region ThinkBoard媒体の基本制限値

        /// <summary>ページ（スライド）の最大幅</summary>
        public static int TB_INFO_FOCUS_PAGE_MAX_WIDTH = 1365;
        /// <summary>ページ（スライド）の最大高さ</summary>
        public static int TB_INFO_FOCUS_PAGE_MAX_HEIGHT = 765;
        /// <summary>ページ（スライド）の最大ページ数</summary>
        public static int TB_INFO_FOCUS_MAX_PAGE_NUMBER = 1024;
        /// <summary>ページ（スライド）が持つストローク数の最大値</summary>
        public static int TB_INFO_FOCUS_MAX_STROKE_NUMBER = 2048;
        /// <summary>最大ポイント数</summary>
        public static int TB_INFO_FOCUS_MAX_STROKE_POINT = 100;
        /// <summary>デフォルトのペンの太さ</summary>
        public static float TB_INFO_DEFAULT_PEN_WIDTH = 0.1f;
        /// <summary>手書きコードの最小値</summary>
        public static int PMD_MIN = -1030;

        #endregion

        #region ThinkBoard媒体の区切記号

        /// <summary>テキストファイル用の区切り文字</summary>
        public static string TB_INFO_FOCUS_TEXT_BOUNDARY = "\t";

        /// <summary>テキストファイルの備考記号</summary>
        public static string TB_INFO_FOCUS_TEXT_NOTE = "//";

        #endregion

        #region ThinkBoard媒体の為の汎用値

        /// <summary>パッケージファイルの拡張子</summary>
        public static string[] TB_PACKEXT = { ".MWB", ".LZH" };

        #endregion
    }
}
