/*
 * Starts bi.exe with the argument string a subclass has built in _command, with its console hidden
 * and all three standard streams redirected. Each non-empty output line is skipped, shown as a
 * yes/no question whose answer is written back to the process's input, or shown as an information
 * box. Error lines are shown as error boxes. Execute blocks until the process exits and returns
 * its exit code.
 */
using System.Diagnostics;
using System.Windows;

namespace bigui
{
    class CommandLineProgram
    {
        /// <summary>
        /// Argument string for bi.exe, which subclass methods append to and which is passed
        /// unchanged as ProcessStartInfo.Arguments.
        /// </summary>
        protected string _command;

        /// <summary>
        /// CLIを実行する
        /// </summary>
        /// <returns>CLIの戻り値</returns>
        public int Execute()
        {
            int exitCode = 0;

            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
            psInfo.FileName = "bi.exe";
            psInfo.Arguments = _command;
            psInfo.CreateNoWindow = true;
            // Shell execution must be off for standard stream redirection to be allowed.
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardOutput = true;
            // Input is redirected so the output handler can answer bi.exe's prompts.
            psInfo.RedirectStandardInput = true;
            psInfo.RedirectStandardError = true;

            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.EnableRaisingEvents = true;
                p.StartInfo = psInfo;

                // CLIからの情報取得
                p.OutputDataReceived += new DataReceivedEventHandler((object sender, DataReceivedEventArgs ev) =>
                    {
                        string s = ev.Data;
                        if (string.IsNullOrEmpty(s))
                        {
                            return;
                        }

                        if (s.Contains("作成中")) // 食べられた画像の残骸が出ないようにノーチェック
                        {
                            return;
                        }

                        if (s.Contains("抽出中"))// 抽出中.. で処理が終わる可能性あり
                        {
                            return;
                        }

                        // A line holding a half- or full-width question mark is treated as a
                        // prompt, and the user's choice is sent as "y" or "n" followed by a
                        // newline.
                        if (s.Contains("？") || s.Contains("?"))
                        {
                            if (MessageBox.Show(s, "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                p.StandardInput.WriteLine("y");
                            }
                            else
                            {
                                p.StandardInput.WriteLine("n");
                            }
                            return;
                        }

                        // ここから下はお知らせ
                        MessageBox.Show(s, "情報", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                );

                // CLIからのエラー出力
                p.ErrorDataReceived += new DataReceivedEventHandler((object sender, DataReceivedEventArgs ev) =>
                {
                    string s = ev.Data;
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        MessageBox.Show(s, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                );

                p.Start();
                // Asynchronous reading can begin only after Start. WaitForExit without a timeout
                // then also waits until the redirected output has been read to its end.
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                p.WaitForExit();

                exitCode = p.ExitCode;
                p.Dispose(); // 不要かも
            }

            return exitCode;
        }

        public string GetCommand()
        {
            return _command;
        }
    }
}
