/*
 * Main window that collects paths, width, color mode and passwords, then runs bi.exe through
 * BIProgram for three actions: display, embed and extract. Each action handler reads the controls
 * on the UI thread and checks that an input path is given. It then disables its own button, shows
 * a processing label, and builds and executes the command on a thread-pool task. The button is
 * restored when the task finishes or bi.exe cannot start. The password fields are enabled only
 * when a current-user registry value holds data, and they are rechecked after a license key is
 * registered.
 */
using System.Threading.Tasks;
using System.Windows;

namespace bigui
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Label swapped onto an action button while bi.exe runs; the button's previous content is
        /// restored afterward.
        /// </summary>
        private string processing_text = "処理中 ...";

        public MainWindow()
        {
            InitializeComponent();

            // With only the first mode button checked, GetColorMode returns L, which adds no -m
            // option.
            rbtnMode1.IsChecked = true;
            InitializePasswordFunction();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtFile_PreviewDragOver(object sender, DragEventArgs e)
        {
            previewDragOver(sender, e);
        }

        private void txtFile_Drop(object sender, DragEventArgs e)
        {
            drop(sender, e, txtFile);
        }
        private void txtKeyFile_PreviewDragOver(object sender, DragEventArgs e)
        {
            previewDragOver(sender, e);
        }

        private void txtKeyFile_Drop(object sender, DragEventArgs e)
        {
            drop(sender, e, txtKeyFile);
        }
        private void txtFile2_PreviewDragOver(object sender, DragEventArgs e)
        {
            previewDragOver(sender, e);
        }

        private void txtFile2_Drop(object sender, DragEventArgs e)
        {
            drop(sender, e, txtFile2);
        }
        private void txtKeyFile2_PreviewDragOver(object sender, DragEventArgs e)
        {
            previewDragOver(sender, e);
        }

        private void txtKeyFile2_Drop(object sender, DragEventArgs e)
        {
            drop(sender, e, txtKeyFile2);
        }

        /// <summary>
        /// Shared by all four path boxes: the effect is always Copy, and the event is marked
        /// handled only when the dragged data contains files.
        /// </summary>
        private void previewDragOver(object sender, DragEventArgs e)
        {
            // ドロップ効果をコピー効果にする
            e.Effects = DragDropEffects.Copy;

            // ドロップされたデータがファイルかどうか
            e.Handled = e.Data.GetDataPresent(
                DataFormats.FileDrop
            );
        }
        private void drop(object sender, DragEventArgs e, System.Windows.Controls.TextBox txtBox)
        {
            // ドロップしたファイル名を配列で取得
            string[] dropFileName = e.Data.GetData(
                DataFormats.FileDrop
            ) as string[];

            if (dropFileName == null)
            {
                return;
            }

            // Only the first path is used, so dropping several files keeps the first one.
            txtBox.Text = dropFileName[0]; // 先頭の1つのみ対象
        }

        private string GetFileNameByDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "全てのファイル (*.*)|*.*"
            };

            var result = dialog.ShowDialog();

            if (result == true)
            {
                return dialog.FileName;
            }

            // A cancelled dialog returns an empty string, which the browse handlers write into
            // their box, clearing any earlier path.
            return "";
        }

        private void btnFile_Click(object sender, RoutedEventArgs e)
        {
            txtFile.Text = GetFileNameByDialog();
        }

        private void btnKeyFile_Click(object sender, RoutedEventArgs e)
        {
            txtKeyFile.Text = GetFileNameByDialog();
        }

        private void btnFile2_Click(object sender, RoutedEventArgs e)
        {
            txtFile2.Text = GetFileNameByDialog();
        }

        private void btnKeyFile2_Click(object sender, RoutedEventArgs e)
        {
            txtKeyFile2.Text = GetFileNameByDialog();
        }

        // 非同期で実行
        private async void btnDisplay_Click(object sender, RoutedEventArgs e)
        {
            // ファイルが選択されていない場合の処理を追加
            string infile = txtFile.Text;

            string keyfilename = txtKeyFile.Text;
            string password = pwPassword.Password;


            // Only an exactly empty path is rejected here; whitespace-only text is passed on.
            if (infile == "")
            {
                MessageBox.Show("入力ファイルを指定してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Disabling the button keeps a second run from starting while this one waits.
            btnDisplay.IsEnabled = false;
            string org_content = btnDisplay.Content.ToString();
            btnDisplay.Content = processing_text;

            // UIに依存する値はスレッド外で取得
            string width = txtWidth.Text;
            ColorMode mode = GetColorMode();

            try
            {
                // Execute blocks until bi.exe exits, so it runs on a thread-pool thread to keep
                // the window responsive. A start failure reaches this handler through the await as
                // a Win32Exception.
                await Task.Run(() =>
                {
                    var program = new BIProgram();

                    // No output file is given. For example, mode RGB, width "800", no key file or
                    // password, and input C:\a\p.png give the arguments -m RGB -w 800 "C:\a\p.png"
                    // followed by a trailing space.
                    program.Mode(mode).Width(width).KeyFile(keyfilename).Password(password).InputFile(infile).Execute();
                });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // bi.exe が見つからない、または起動できない
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on the UI thread after the await, whether the task succeeded or threw.
                btnDisplay.Content = org_content;
                btnDisplay.IsEnabled = true;
            }
        }


        private void txtWidth_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Matches any run of characters other than ASCII digits.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");   // 数値以外の正規表現

            string tbText = this.txtWidth.Text + e.Text;        // これからTextBoxに入力される全文字列
            // The box's current text plus the typed text is tested. With "12" in the box and "a"
            // typed, "12a" matches, so the input is marked handled and never reaches the box.
            // Typing "3" gives "123", which does not match, so the digit is accepted.
            e.Handled = regex.IsMatch(tbText);  // マッチする限りキー操作イベントは処理しない。つまりキー操作が無効になる
        }

        // 非同期で実行
        private async void btnEmbed_Click(object sender, RoutedEventArgs e)
        {
            // ファイルが選択されていない場合の処理を追加
            string infile = txtFile.Text;

            string keyfilename = txtKeyFile.Text;
            string password = pwPassword.Password;

            // Unlike the display and extract handlers, whitespace-only paths are rejected too.
            if (string.IsNullOrWhiteSpace(infile))
            {
                MessageBox.Show("入力ファイルを指定してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            btnEmbed.IsEnabled = false;
            string org_content = btnEmbed.Content.ToString();
            btnEmbed.Content = processing_text;

            // UIに依存する値はスレッド外で取得
            string width = txtWidth.Text;
            ColorMode mode = GetColorMode();

            // The output path is the input path plus the mode and .png, so input C:\a\photo.jpg
            // with RGB gives C:\a\photo.jpg.RGB.png.
            string outfile = infile + "." + mode.ToString() + ".png";


            try
            {
                await Task.Run(() =>
                {
                    var program = new BIProgram();
                    // Same options as display, with the output path appended after the input path.
                    program.Mode(mode).Width(width).KeyFile(keyfilename).Password(password).InputFile(infile).OutputFile(outfile).Execute();
                });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // bi.exe が見つからない、または起動できない
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnEmbed.Content = org_content;
                btnEmbed.IsEnabled = true;
            }
        }



        private async void btnExtract_Click(object sender, RoutedEventArgs e)
        {
            string infile = txtFile2.Text;
            string keyfile = txtKeyFile2.Text;
            string outfile = System.IO.Path.ChangeExtension(infile, null);

            string password = pwPassword2.Password;

            if (infile == "")
            {
                MessageBox.Show("入力ファイルを指定してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            btnExtract.IsEnabled = false;
            string org_content = btnExtract.Content.ToString();
            btnExtract.Content = processing_text;

            try
            {
                await Task.Run(() =>
                {
                    // Extraction passes -x, the key file, the password and the input path; no
                    // width, mode, output path or -y is added.
                    var program = new BIProgram();
                    // ウィンドウ側では上書きの必要性は無い

                    program.Extract().KeyFile(keyfile).Password(password).InputFile(infile).Execute();
                });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // bi.exe が見つからない、または起動できない
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnExtract.Content = org_content;
                btnExtract.IsEnabled = true;
            }
        }

        /// <summary>
        /// 埋め込みタブへ切り替える
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            TabItem1.IsSelected = true;
        }

        /// <summary>
        /// 取出しタブへ切り替える
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            TabItem2.IsSelected = true;
        }

        /// <summary>
        /// ライセンスキー登録
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // InputBox returns an empty string when cancelled, so nothing is run in that case.
            string licensekey = Microsoft.VisualBasic.Interaction.InputBox("ライセンスキーを貼り付けてください。", "ライセンスキーの登録");

            // CTRL+A で a がつくことあり
            if (licensekey != null && licensekey.Length > 0)
            {
                var program = new BIProgram();

                // Unlike the other actions, this runs on the UI thread and blocks the window until
                // bi.exe exits. Licensekey removes the characters ; " ' / from the key before
                // adding it.
                program.Licensekey(licensekey).Execute();

                // パスワード欄の表示有無を更新
                InitializePasswordFunction();
            }
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            AboutBox_Version abox = new AboutBox_Version();
            // Shown modally, so this handler returns only after the box is closed.
            abox.ShowDialog();
        }


        private void EnablePassword()
        {
            lblPassword.IsEnabled = true;
            lblPassword2.IsEnabled = true;
            pwPassword.IsEnabled = true;
            pwPassword2.IsEnabled = true;
        }
        private void DisablePassword()
        {
            lblPassword.IsEnabled = false;
            lblPassword2.IsEnabled = false;
            pwPassword.IsEnabled = false;
            pwPassword2.IsEnabled = false;
        }

        private void InitializePasswordFunction()
        {
            string registry = @"SOFTWARE\bi";

            // The key is opened read-only. OpenSubKey returns null when the key does not exist,
            // which disables the password fields.
            var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registry);

            if (key != null)
            {
                // Only a non-empty byte array in value "A" enables the password fields; a missing
                // value or an empty array disables them.
                byte[] license_hash = (byte[])key.GetValue("A");

                if (license_hash != null && license_hash.Length != 0)
                {
                    EnablePassword();
                }
                else
                {
                    DisablePassword();
                }
            }
            else
            {
                DisablePassword();
            }
        }

        // 色モードの取得
        private ColorMode GetColorMode()
        {
            // The checks run in order, so if both later buttons were checked RGBA would win; with
            // neither checked, the mode stays L.
            ColorMode mode = ColorMode.L;
            if (rbtnMode2.IsChecked == true)
            {
                mode = ColorMode.RGB;
            }
            if (rbtnMode3.IsChecked == true)
            {
                mode = ColorMode.RGBA;
            }
            return mode;
        }

        private void lblExplain_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicking the explanation label writes "0" into the width box, which
            // Width(string) then passes as -w 0.
            txtWidth.Text = "0";
        }
    }
}
