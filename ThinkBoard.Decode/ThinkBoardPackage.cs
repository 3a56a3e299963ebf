/*
 * Unpacks a package archive through the native unlha32 library into a subfolder named after the
 * archive. ReadPackage checks the DLL, the file, the extension and the target folder in that
 * order, then calls PackageDecomp. Each failed check shows an error message and returns false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace ThinkBoard.Decode
{
    public class ThinkBoardPackage : ThinkBoardData
    {
        [DllImport("unlha32")]
        private static extern ushort UnlhaGetVersion();
        [DllImport("unlha32")]
        private static extern bool UnlhaGetRunning();
        [DllImport("unlha32")]
        private static extern bool UnlhaCheckArchive(string szFileName, int iMode);
        [DllImport("unlha32")]
        private static extern int Unlha(int hwnd, string szCmdLine, string szOutput, int dwSize);



        public ThinkBoardPackage() { }
        public bool ReadPackage(string packpath, string decomppath)
        {
            if (!PackageDLLCheck())
            {
                MessageBox.Show(ThinkBoardError.Message(53));
                return false;
            }

            if (string.IsNullOrEmpty(packpath)||!File.Exists(packpath))
            {
                MessageBox.Show(ThinkBoardError.Message(1));
                return false;
            }

            bool packext=false;
            foreach(string ext in ThinkBoardData.TB_PACKEXT)
            {
                // The path is upper-cased before matching, so "a.mwb" becomes "A.MWB" and matches
                // ".MWB".
                if (packpath.ToUpper().EndsWith(ext)) { packext = true; break; }
            }
            if (packext == false) { MessageBox.Show(ThinkBoardError.Message(2)); return false; }

            // A missing or nonexistent target folder is replaced by the package's own folder
            // rather than treated as an error.
            if(string.IsNullOrEmpty(decomppath)||!Directory.Exists(decomppath))
            {
                //展開先が指定されていない場合はパッケージが有るディレクトリを利用
                decomppath = Path.GetDirectoryName(packpath);
            }

            if (!PackageDecomp(packpath, decomppath)) { MessageBox.Show(ThinkBoardError.Message(55)); return false; }

            return true;
        }

        protected internal bool PackageDLLCheck()
        {
            try
            {
                //テスト起動しても動かない場合はエラー的処理
                UnlhaGetVersion();
            }
            catch
            {
                //DLLが利用できない場合はエラー
                return false;
            }

            //他のプロセスが動作している場合はエラー
            if (UnlhaGetRunning()) return false;

            return true;
        }

        protected internal bool PackageDecomp(string packpath,string decomppath)
        {
            if (!UnlhaCheckArchive(packpath, 0)) { return false; }

            // For example, "C:\d\pack.mwb" with target "C:\out" gives "C:\out\pack\".
            decomppath = Path.Combine(decomppath, Path.GetFileNameWithoutExtension(packpath)) + @"\";

            //空白文字があったらパスをさらにダブルクォートで囲む
            if (packpath.IndexOf(' ') > 0) packpath = "\"" + packpath + "\"";
            if (decomppath.IndexOf(' ') > 0) decomppath = "\"" + decomppath + "\"";

            //$解凍コマンド x <書庫ファイル名> <展開先パス> <ファイル名指定子> [, ...] （解凍の場合）
            int ret=Unlha(0, String.Format("x {0} {1} *.* -jx{2}", packpath, decomppath, @".\$"), null, 0);

            // Only a return code of 0 counts as success.
            if (ret == 0) return true;

            return false;
        }
    }
}
