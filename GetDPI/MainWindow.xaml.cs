/*
 * Deletes two language-specific Start Menu shortcuts from a product's Programs subfolder, then
 * writes the window's horizontal DPI to a Shift-JIS text file beside the executable, all during
 * construction. Deletion always runs before the DPI is saved, and the window closes once both are
 * done.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Drawing;
using System.Globalization;
using System.Windows.Interop;

namespace GetDPI
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ShortCurDelete("Office");
            DpiValueSave(AppDomain.CurrentDomain.BaseDirectory + "DPI.TBD");

            this.Close();
        }

        private void ShortCurDelete(string editionName)
        {
            // スタートメニューフォルダを取得
            string STARTpath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            // The existence test below checks the parent of this path, which is the Programs
            // folder, not the edition folder itself.
            STARTpath = STARTpath + "/Programs/ThinkBoard " + editionName;

            // ディレクトリオブジェクトを作成
            FileInfo ff = new FileInfo(STARTpath);

            // ディレクトリの存在を確認し、カルチャー名と比較する
            if (ff.Directory.Exists == true)
            {
                // Only the exact culture name "ja-JP" selects the Japanese shortcut names; any
                // other culture uses the English ones.
                if (CultureInfo.CurrentCulture.ToString().Equals("ja-JP"))
                {
                    try
                    {
                        // システム管理者権限が必要
                        File.Delete(STARTpath + "/画面解像度設定ツール.lnk");
                        // If the first delete throws, this second delete is skipped and the error
                        // is swallowed by the catch below.
                        File.Delete(STARTpath + "/会員ID初期化ツール[G].lnk");
                    }
                    catch (Exception e)
                    {
                        // 例外はキャッチするだけで処理なし
                    }
                }
                else
                {
                    try
                    {
                        // システム管理者権限が必要
                        File.Delete(STARTpath + "/Screen resolution settings tool.lnk");
                        File.Delete(STARTpath + "/Member ID initialization tool[G].lnk");
                    }
                    catch (Exception e)
                    {
                        // 例外はキャッチするだけで処理なし
                    }
                }
            }

            return;
        }

        private void DpiValueSave(string fileName)
        {
            WindowInteropHelper wih = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
            IntPtr hWnd = wih.Handle;
            Graphics g = Graphics.FromHwnd(hWnd);

            StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("shift_jis"));
            // DpiX is written as plain text, for example 96 at 100% scaling or 144 at 150%, and
            // the false argument overwrites any earlier file.
            sw.Write(g.DpiX);
            sw.Close();
            g.Dispose();
        }

    }
}
