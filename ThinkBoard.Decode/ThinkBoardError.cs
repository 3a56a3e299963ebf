/*
 * Maps numeric error codes from package handling to Japanese user messages, so callers can show
 * text for a failure code. Codes not listed here return an empty string.
 */
namespace ThinkBoard.Decode
{
    /// <summary>
    /// エラーコードに対応するメッセージ
    /// </summary>
    public static class ThinkBoardError
    {
        /// <summary>
        /// エラーコードからメッセージを取得する
        /// </summary>
        /// <param name="code">エラーコード</param>
        /// <returns>エラーメッセージ</returns>
        public static string Message(int code)
        {
            switch (code)
            {
                case 1:
                    return "パッケージファイルが見つかりません。";
                case 2:
                    // The message lists every entry of ThinkBoardData.TB_PACKEXT, joined with
                    // commas, so it follows that array's contents.
                    return "パッケージファイル（" + string.Join(", ", ThinkBoardData.TB_PACKEXT) + "）ではありません。";
                case 53:
                    return "UNLHA32.DLL が利用できないか、他の処理で使用中です。";
                case 55:
                    return "パッケージファイルを展開できませんでした。";
                default:
                    return string.Empty;
            }
        }
    }
}
