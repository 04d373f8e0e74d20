/*
 * Window that loads a camera 1D LUT or a .cube 3D LUT, shows its parameters, builds an output path
 * from the input path, and hands conversion to the matching converter. The fields class_1DLUT and
 * class_3DLUT are the shared state: each is set only after its file loads, and the convert,
 * settings and folder buttons refuse to run while it is null. Output names come from
 * ReplaceFileName, which swaps a suffix in the file name only; the check boxes and folder pickers
 * then adjust the path text that conversion reads. The user has to load a file first, may then
 * change settings or the folder, and converts last.
 */
using ConverterPro1D_StdDll;
using ConverterPro3D_StdDll;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using System.Text.RegularExpressions;
using BraroRio;

namespace ConverotrGui_WpfApp
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null means no usable 1D LUT is loaded; Button_Convert_Click, Button_Settings_Click and
        /// SelectOutputFenvelia1DLut all test this.
        /// </summary>
        Class_1DLUT_Converter class_1DLUT;
        /// <summary>
        /// Null means no .cube has loaded; Button_Convert_3D_Click and SelectInputFenvelia3DLut
        /// test this.
        /// </summary>
        Class_3DLUT_Converter class_3DLUT;
        /// <summary>
        /// Each file dialog call replaces this with a new dialog, so it only ever refers to the
        /// most recent one.
        /// </summary>
        OpenFileDialog dlg;
 
        public MainWindow()
        {
            InitializeComponent();
            // The item order is significant: Button_Convert_3D_Click passes SelectedIndex, not
            // text, so for color space 0 is BT.709 and 1 is BT.2020, and for curves 0 is SDR, 1
            // HLG, 2 PQ and 3 Others. Reordering these lines changes the numbers the converter
            // receives.
            InputColorSpaceCombBox.Items.Add("Input: BT.709");
            InputColorSpaceCombBox.Items.Add("Input: BT.2020");
            OutputColorSpaceCombBox.Items.Add("Output: BT.709");
            OutputColorSpaceCombBox.Items.Add("Output: BT.2020");
            InputCurveCombBox.Items.Add("Input: SDR");
            InputCurveCombBox.Items.Add("Input: HLG");
            InputCurveCombBox.Items.Add("Input: PQ");
            InputCurveCombBox.Items.Add("Input: Others");
            OutputCurveCombBox.Items.Add("Output: SDR");
            OutputCurveCombBox.Items.Add("Output: HLG");
            OutputCurveCombBox.Items.Add("Output: PQ");
            OutputCurveCombBox.Items.Add("Output: Others");
        }

        //1D-LUT変換実行
        private void Button_Convert_Click(object sender, RoutedEventArgs e)
        {
            if (class_1DLUT != null)
            {
                //フォルダチェック
                if (!Directory.Exists(Path.GetDirectoryName(faLutFilePath.Text)))
                {
                    // Only the folder part of the path is checked; nothing here creates a missing
                    // folder.
                    MessageBox.Show("The Output Folder is not Exist!");
                    return;
                }

                //実行
                string[] strFaLut = class_1DLUT.Convert_To_FA_1DLUT(true, CheckOetfRamData.IsChecked);
                // WriteLUT fills this through ref, and it is shown only when the write reports
                // failure.
                string strError = "";

                if (class_1DLUT.WriteLUT(faLutFilePath.Text, strFaLut, ref strError))
                {
                    MessageBox.Show("Finished!");
                    return;
                }

                MessageBox.Show("Conversion is Failed!\n\n" + strError);
                return;
            }

            // Reached only while class_1DLUT is null, either because no file was chosen or because
            // the last one was rejected.
            MessageBox.Show("Please Select a Camera 1D-LUT First!");
        }

        //1D-LUTファイル選択
        private void SelectInputGen1DLut(object sender, RoutedEventArgs e)
        {
            //ファイル選択ダイアログ表示
            string fileNameEotf = "";
            // A cancelled dialog returns before anything changes, so any LUT already loaded stays
            // in place.
            if (!Select1DLutFileByDlg(ref fileNameEotf))
                return;

            //コンバーター生成
            class_1DLUT = new Class_1DLUT_Converter();

            //モード選択
            Type_1D_LUT type = Type_1D_LUT.NoSupport;
            // Read_GEN_Eotf reports the detected table kind through type; NoSupport means the file is
            // not usable, and the converter is dropped so later buttons still see "no LUT
            // selected".
            class_1DLUT.Read_GEN_Eotf(fileNameEotf, ref type);

            // The field was replaced before reading, so a rejected file also discards any LUT
            // loaded earlier.
            if (type == Type_1D_LUT.NoSupport)
            {
                MessageBox.Show("It's not a Supported 1D-LUT!");
                class_1DLUT = null;
                return;
            }

            //ファイル名表示
            genLutFileEotf.Text = fileNameEotf;

            //変換パラメーター読み込み
            GEN_1DLUT_PARA para = class_1DLUT.Get_Gen_Eotf_Para();

            //各パラメーターを表示
            Size_Eotf.Text = para.lutSize.val.ToString();
            InputMin_Eotf.Text = para.inputRange.valMin.ToString();
            InputMax_Eotf.Text = para.inputRange.valMax.ToString();
            OutputMin_Eotf.Text = para.outputRange.valMin.ToString();
            OutputMax_Eotf.Text = para.outputRange.valMax.ToString();

            //FA-1DLUTファイル表示
            faLutFilePath.Text = GetFaLutFileName();

            //FA-LUTパラメーター計算
            class_1DLUT.Get_FA_Para12_By_Eotf();
            // GetFaLutFileName above reads genLutFileEotf.Text, so the new path must already be
            // shown when it runs. These two calls derive the FA parameters from the loaded file,
            // which is why the settings window opened afterwards starts from values for this LUT.
            class_1DLUT.Get_FA_Para3_By_Range(true);
        }

        //1D-LUT.cubファイル選択ダイアログ
        private bool Select1DLutFileByDlg(ref string fileName)
        {
            dlg = new OpenFileDialog();
            dlg.DefaultExt = ".cube";
            // Each description|pattern pair adds one entry, and the first pair, which covers all
            // three extensions, is the filter shown by default.
            dlg.Filter = "All Supported LUT files(*.lut;*.cube;*.data) | *.lut;*.cube;*.data";
            dlg.Filter += "| Autodesk Lustre 1D-LUT(*.lut) | *.lut";
            dlg.Filter += "| Adobe After Effect 1D-LUT(*.cube) | *.cube";
            dlg.Filter += "| Davinci Resolve 1D-LUT(*.data;*.cube) | *.data;*.cube";
            dlg.Filter += "| Sony SRW-1 1D-LUT(*.lut) | *.lut";

            // ShowDialog returns a nullable bool, and only true means a file was picked.
            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.FileName;
                return true;
            }

            return false;
        }

        //LUTファイル名生成
        private string GetFaLutFileName()
        {
            // With no check box reference there is nothing to base the suffix on, so the path
            // field gets an empty string.
            if (CheckOetfRamData== null)
                return "";

            string str = "_FA1DLUT.lut";

            // IsChecked is a nullable bool: only an explicit false chooses the EOTF-only suffix,
            // and an indeterminate state keeps "_FA1DLUT.lut".
            if (CheckOetfRamData.IsChecked == false)
                str = "_FA1DLUT_OnlyEOTF.lut";

            // All three calls run in sequence and at most one usually matches. For example, with
            // the box checked, "D:\luts\cam.cube" gives "D:\luts\cam_FA1DLUT.lut".
            string ret = ReplaceFileName(genLutFileEotf.Text, ".lut", str);
            ret = ReplaceFileName(ret, ".cube", str);
            ret = ReplaceFileName(ret, ".data", str);

            return ret;
        }

        //チェック時にOETFを追加
        private void ClickEotfOetfRamData(object sender, RoutedEventArgs e)
        {
            //ファイル名を交換
            if (faLutFilePath.Text != "")
            {
                // Only the suffix is swapped, not the whole name rebuilt, so a folder chosen
                // through SelectOutputFenvelia1DLut survives. For example, unchecking turns
                // "E:\out\cam_FA1DLUT.lut" into "E:\out\cam_FA1DLUT_OnlyEOTF.lut".
                if (CheckOetfRamData.IsChecked == false)
                    faLutFilePath.Text = ReplaceFileName(faLutFilePath.Text, "_FA1DLUT.lut", "_FA1DLUT_OnlyEOTF.lut");
                else
                    faLutFilePath.Text = ReplaceFileName(faLutFilePath.Text, "_FA1DLUT_OnlyEOTF.lut", "_FA1DLUT.lut");
            }
        }

        //FENVELIA-LUT設計ウィンドウ
        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            if (class_1DLUT == null)
            {
                MessageBox.Show("Please Select a Camera 1D-Lut First!");
                return;
            }

            //生成
            FenveliaLutWindow wnd = new FenveliaLutWindow();
            wnd.Owner = this;

            //エラー状況設定
            wnd.SetPara(class_1DLUT.Get_FA_Para());
            // The window is modal, and ShowDialog's result isn't checked, so whatever GetPara
            // returns is applied however the window was closed.
            wnd.ShowDialog();

            //エラー状況取得
            class_1DLUT.Set_FA_Para(wnd.GetPara());
        }

        //ソフトバージョン
        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutGui_WpfApp.AboutWindow wnd = new AboutGui_WpfApp.AboutWindow();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        #region 3D-LUT

        //フォルダー選択
        private void SelectOutputFenvelia1DLut(object sender, RoutedEventArgs e)
        {
            // The picker needs the current output path as its starting point, and that path exists
            // only after a 1D LUT has loaded.
            if (class_1DLUT == null)
            {
                MessageBox.Show("Please Select a Camera 1D-LUT First!");
                return;
            }

            //フォルダー選択 ダイアログを表示
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select a Output Folder:";
            // The dialog opens on the current output folder, and the current file name is kept so
            // that it can be reattached to the chosen folder.
            dialog.SelectedPath = Path.GetDirectoryName(faLutFilePath.Text);

            string fileName = Path.GetFileName(faLutFilePath.Text);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Joining with "\\" doubles the separator when SelectedPath is a drive root such
                // as "C:\", hence the collapse at the join alone, so a UNC path keeps its leading pair.
                faLutFilePath.Text = dialog.SelectedPath + "\\" + fileName;
                faLutFilePath.Text = faLutFilePath.Text.Replace("\\\\" + fileName, "\\" + fileName);
            }
        }

        //3D-LUT.cubファイル選択
        private void SelectInputGen3DLut(object sender, RoutedEventArgs e)
        {
            //ファイル選択ダイアログ表示
            string fileName = "";
            // A cancelled dialog leaves the current converter and fields as they are.
            if (!Select3DLutFileByDlg(ref fileName))
                return;

            //コンバーター生成
            class_3DLUT = new Class_3DLUT_Converter();

            //cubeAny読み込み
            if (!class_3DLUT.LoadCubeAny(fileName))
            {
                //読み込み失敗ダイアログ
                MessageBox.Show("Failed to load 3D-LUT file!");
                // As with the 1D path, the converter was replaced before loading, so a failed load
                // also drops the previously loaded 3D LUT.
                class_3DLUT = null;
                return;
            }

            //ファイル名表示
            cubeAnyFilePath.Text = fileName;

            //変換パラメーター読み込み
            CUBE_3DLUT_PARA para = class_3DLUT.GetCubeAnyPara();

            //各パラメーターを表示
            cubeAnySize.Text = para.lutSize.val.ToString();
            // The title shown here is the source for both truncated titles below.
            cubeAnyTitle.Text = para.title.val;

            //FORA形式ファイル名表示
            fenvelia3DLutFilePath.Text = GetFenvelia3DLutFileName();

            //Cube33ファイル長・短タイトル名表示
            int n = cubeAnyTitle.Text.Length;
            // The ternaries avoid Substring throwing on short titles. A 36-character title gives
            // its first 31 characters here and its first 14 on the next line, while a 10-character
            // title is used unchanged for both.
            cube33LongTitle.Text = n <= 31 ? cubeAnyTitle.Text:cubeAnyTitle.Text.Substring(0, 31);
            cube33ShortTitle.Text = n <= 14 ? cubeAnyTitle.Text : cubeAnyTitle.Text.Substring(0, 14);

            //初期カラーモード・カーブ選択
            InputColorSpaceCombBox.SelectedIndex = 1;
            // Every load resets the combo boxes to index 1 (BT.2020) and index 3 (Others),
            // overriding any earlier choice. This also ensures no SelectedIndex is -1 once a LUT
            // is loaded.
            OutputColorSpaceCombBox.SelectedIndex = 1;
            InputCurveCombBox.SelectedIndex = 3;
            OutputCurveCombBox.SelectedIndex = 3;
        }

        //格納パスを取得
        private string GetFenvelia3DLutFileName()
        {
            // The default is .bin, and the ZIP check box switches it to .zip.
            string str = "_FENVELIA_3D-LUT.bin";
            
            // With no check box reference there is nothing to choose from, so an empty path is
            // returned.
            if (CheckCompressZIP == null)
                return "";

            if (CheckCompressZIP.IsChecked == true)
                str = "_FENVELIA_3D-LUT.zip";

            // Only ".cube" is replaced, which matches the single filter offered by
            // Select3DLutFileByDlg. For example, "C:\in\look.cube" becomes
            // "C:\in\look_FENVELIA_3D-LUT.bin".
            return ReplaceFileName(cubeAnyFilePath.Text, ".cube", str);
        }

        //ZIP圧縮チェックboxをクリックした
        private void ClickCompressZIP(object sender, RoutedEventArgs e)
        {
            // The path is rebuilt from the input file, so toggling ZIP discards any folder chosen
            // through SelectInputFenvelia3DLut and returns the output to the input's folder.
            if (cubeAnyFilePath.Text != "")
                fenvelia3DLutFilePath.Text = GetFenvelia3DLutFileName();
        }

        //3D-LUT.cubファイル選択ダイアログ
        private bool Select3DLutFileByDlg(ref string fileName)
        {
            dlg = new OpenFileDialog();
            dlg.DefaultExt = ".cube";
            // Only .cube files are offered, unlike the 1D dialog with its several formats.
            dlg.Filter = "3D-LUT files(*.cube) | *.cube";
            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.FileName;
                return true;
            }

            return false;
        }

        //3D-LUT変換実行
        private void Button_Convert_3D_Click(object sender, RoutedEventArgs e)
        {
            if (class_3DLUT != null)
            {
                // The indices map to the item order set in the constructor.
                int iCsIn = InputColorSpaceCombBox.SelectedIndex;
                int iCsOut = OutputColorSpaceCombBox.SelectedIndex;
                int iCurveIn = InputCurveCombBox.SelectedIndex;
                int iCurveOut = OutputCurveCombBox.SelectedIndex;
                string strError = "";

                // The output path and both titles are taken from the text boxes at click time, so
                // edits made after loading are used. strError is filled through ref for the
                // failure message.
                if (class_3DLUT.ConvertToCube33Bin(fenvelia3DLutFilePath.Text, cube33LongTitle.Text, cube33ShortTitle.Text,
                    iCsIn, iCsOut, iCurveIn, iCurveOut, ref strError))
                {
                    MessageBox.Show("Finished!");
                    return;
                }

                MessageBox.Show("Conversion is Failed!\n\n" + strError);
                return;
            }

            MessageBox.Show("Please Select a .cube 3D-LUT First!");
        }

        #endregion

        #region　タブ切替

        /// <summary>
        /// RadioButton_3D_LUTを選択したらタブを切り替え
        /// </summary>
        private void RadioButton_3D_LUT_Checked(object sender, RoutedEventArgs e)
        {
            // The Checked event can be raised while the XAML is still loading, before the tab
            // field is assigned, so a null check is needed here.
            if (Tab_3D_LUT != null)
                Tab_3D_LUT.IsSelected = true;
        }

        /// <summary>
        /// RadioButton_1D_LUTを選択したらタブを切り替え
        /// </summary>
        private void RadioButton_1D_LUT_Checked(object sender, RoutedEventArgs e)
        {
            // The same null check as the 3D handler, for the same reason.
            if (Tab_1D_LUT != null)
                Tab_1D_LUT.IsSelected = true;
        }

        #endregion
        #region　３Ｄ−ＬＵＴ出力みフォルダ名選択

        //フォルダー選択
        private void SelectInputFenvelia3DLut(object sender, RoutedEventArgs e)
        {
            // The starting folder and file name come from fenvelia3DLutFilePath, which is filled
            // only after a successful .cube load.
            if (class_3DLUT == null)
            {
                MessageBox.Show("Please Select a .cube 3D-LUT First!");
                return;
            }

            //フォルダー選択 ダイアログを表示
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select a Output Folder:";
            dialog.SelectedPath = Path.GetDirectoryName(fenvelia3DLutFilePath.Text);

            string fileName = Path.GetFileName(fenvelia3DLutFilePath.Text);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // This is the same join as the 1D folder picker: a doubled separator in front of
                // the file name, as happens with a drive root, is collapsed back to one.
                fenvelia3DLutFilePath.Text = dialog.SelectedPath + "\\" + fileName;
                fenvelia3DLutFilePath.Text = fenvelia3DLutFilePath.Text.Replace("\\\\" + fileName, "\\" + fileName);
            }
        }

        #endregion

        //リプレースファイル名
        private string ReplaceFileName(string fullPath, string strFrom, string strTo)
        {
            // Regex.Escape keeps the dot literal, so ".lut" cannot match "xlut". Every occurrence
            // in the file name is replaced, not only the trailing extension. For example,
            // ("D:\a.cube\x.cube", ".cube", "_F.bin") gives "D:\a.cube\x_F.bin".
            string dir = Path.GetDirectoryName(fullPath);
            string fileName = Path.GetFileName(fullPath);

            // Rebuilding from directory plus file name restricts the replacement to the file name,
            // so a folder named like the suffix is never altered. The match ignores case, as the
            // dialog filters do, so "X.CUBE" never maps back to the input path.
            return dir +"\\"+ Regex.Replace(fileName, Regex.Escape(strFrom), strTo, RegexOptions.IgnoreCase);
        }
    }
}
