namespace bigui
{
    /// <summary>
    /// bi.exe を操作するCLI
    /// </summary>
    class BIProgram : CommandLineProgram
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BIProgram()
        {
            _command = "";
        }

        /// <summary>
        /// コマンドライン文字列をクリアする
        /// </summary>
        /// <returns></returns>
        public BIProgram Clear()
        {
            _command = "";
            return this;
        }


        /// <summary>
        /// ピクセル幅の指定（文字列）
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public BIProgram Width(string width)
        {
            // Empty width adds nothing; the text is appended unquoted, so it relies on the width
            // box admitting digits only.
            if (!string.IsNullOrEmpty(width))
            {
                _command += "-w " + width + " ";
            }
            return this;
        }

        /// <summary>
        /// ピクセル幅の指定（数値）
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public BIProgram Width(int? width)
        {
            if (width != null)
            {
                _command += string.Format("-w {0} ",width);
            }
            return this;
        }

        /// <summary>
        /// 色モードの指定
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public BIProgram Mode(ColorMode mode)
        {
            // L adds no -m option, leaving the choice to bi.exe's default.
            if (mode != ColorMode.L)
            {
                _command += "-m " + mode.ToString() + " ";
            }
            return this;
        }

        /// <summary>
        /// 展開実行の指定
        /// </summary>
        /// <returns></returns>
        public BIProgram Extract()
        {
            _command += "-x ";
            return this;
        }

        /// <summary>
        /// 秘匿キーファイルの指定
        /// </summary>
        /// <param name="keyfilename"></param>
        /// <returns></returns>
        public BIProgram KeyFile(string keyfilename )
        { 
            // The key file path is wrapped in double quotes so paths containing spaces stay one
            // argument.
            if(!string.IsNullOrEmpty(keyfilename))
            {
                _command += "-k " + "\"" + keyfilename + "\"" + " ";
            }
            return this;
        }

        /// <summary>
        /// 秘匿文字列の指定
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public BIProgram Password(string password)
        {
            if (!string.IsNullOrEmpty(password))
            {
                // Quote characters are removed so a password cannot close the surrounding double
                // quotes and split into extra arguments; a password with quotes is therefore
                // passed changed. Trailing backslashes are doubled so the last one does not escape
                // the closing quote.
                password = password.Replace("\"", "");
                password = password.Replace("'", "");
                password += new string('\\', password.Length - password.TrimEnd('\\').Length);
                _command += "-p " + "\"" + password + "\"" + " ";
            }
            return this;
        }


        /// <summary>
        /// 上書きOKの指定
        /// </summary>
        /// <remarks>出力ファイル側のファイル上書きの指示ではなく通常はダイアログが出るがそれは不可視制御をしているため</remarks>
        /// <returns></returns>
        public BIProgram Yes()
        {
            _command += "-y ";
            return this;
        }


        /// <summary>
        /// 処理経過表示の指定
        /// </summary>
        /// <returns></returns>
        public BIProgram Progress(bool progress_f)
        {
            if (progress_f)
            {
                _command += "-P ";
            }
            return this;
        }


        /// <summary>
        /// 処理対象ファイルの指定
        /// </summary>
        /// <param name="inputfilename"></param>
        /// <returns></returns>
        public BIProgram InputFile(string inputfilename)
        {
            // Arguments are positional: the input file comes after all options and the output file
            // after the input, so callers must chain InputFile then OutputFile last.
            _command += "\"" + inputfilename + "\"" + " ";
            return this;
        }

        /// <summary>
        /// 出力ファイルの指定
        /// </summary>
        /// <param name="outputfilename"></param>
        /// <returns></returns>
        public BIProgram OutputFile(string outputfilename)
        {
            _command += "\"" + outputfilename + "\"" + " ";
            return this;
        }

        /// <summary>
        /// ライセンスキー指定（登録）
        /// </summary>
        /// <param name="licensekey"></param>
        /// <returns></returns>
        public BIProgram Licensekey(string licensekey)
        {
            // ライセンスキーに入っていると BIコマンドが終わってしまうのでクリアする
            licensekey = licensekey.Replace(";", "");
            licensekey = licensekey.Replace("\"", "");
            licensekey = licensekey.Replace("'", "");
            licensekey = licensekey.Replace("/", "");

            // Unlike the other options this one is prefixed with a space, which is harmless
            // because bi.exe arguments are space-separated.
            _command += " -L " + "\"" + licensekey + "\"" + " ";
            return this;
        }
    }
}
