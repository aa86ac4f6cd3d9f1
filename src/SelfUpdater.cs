/*
 * Downloads the newest tool package named in a version file on the update server, then writes and
 * starts a batch script that replaces the running executable, and ends this process. The package
 * name read from the server sets the temporary download path, the executable name launched
 * afterwards and the rename target, so it is screened for file-name and shell-special characters
 * first. The batch waits, ends the old process, deletes its executable, expands the zip into the
 * executable's folder, deletes the zip, optionally renames, launches the result and deletes
 * itself. Any exception is written to the console and the method returns with nothing replaced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

namespace FireBird_Config_Tool
{
    public static class SelfUpdater
    {
        private const string UpdateToolBat = "UpdateTool.bat";
        internal const string UpdateHostUrl = "https://updates.example/file/firebird/";
        /// <summary>
        /// Both the version file and the package are fetched from this tool folder under the host
        /// URL.
        /// </summary>
        internal const string ToolUpdateUrl = UpdateHostUrl + "tool/";

        // サーバ上にある version.txt には「zip名」のみが書かれていると仮定
        public static void RunUpdateProcess()
        {
            try
            {
                string versionUrl = ToolUpdateUrl + "version.txt";
                string zipname;
                using (WebClient wc = new WebClient())
                {
                    // Trim drops the trailing newline and spaces that a text file usually ends
                    // with.
                    zipname = wc.DownloadString(versionUrl).Trim();
                }

                if (string.IsNullOrEmpty(zipname))
                {
                    Console.WriteLine("version.txt から zip名を取得できません。処理を中断します。");
                    return;
                }

                // zip名にファイル名として使えない文字やバッチ・PowerShellで解釈される文字が含まれる場合は中断
                if (zipname.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || zipname.IndexOfAny(new[] { '%', '&', '^', '\'', '!' }) >= 0)
                {
                    // Because every invalid file-name character is refused, including both path
                    // separators, the name cannot point outside the temporary folder when combined
                    // below.
                    Console.WriteLine("zip名が不正です。処理を中断します。");
                    return;
                }

                string zipUrl = ToolUpdateUrl + zipname;

                string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // GetDirectoryName returns null for a root path, and every later path depends on
                // this folder.
                if (exeDir == null)
                {
                    Console.WriteLine("実行ディレクトリを取得できません。");
                    return;
                }

                string tempPath = Path.GetTempPath();
                string downloadZipPath = Path.Combine(tempPath, zipname);

                Console.WriteLine("ZIPダウンロード開始: " + zipUrl);
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(zipUrl, downloadZipPath);
                }
                Console.WriteLine("ZIPダウンロード完了: " + downloadZipPath);

                // UpdateTool.bat の生成
                string batPath = Path.Combine(tempPath, UpdateToolBat);

                // 起動するEXE名を、zip名から生成しておく
                string currentName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
                // Example: "FireBird Config Tool v2.1.0.zip" becomes "FireBird Config Tool
                // v2.1.0.exe", the name the zip is expected to unpack.
                string newExeName = Path.ChangeExtension(zipname, ".exe");

                // 現在の実行ファイル名がバージョン表記（例: "FireBird Config Tool v2.0.0.exe"）を含む場合は、
                // 新しいEXE名のまま起動する（renameしない）
                Regex versionedPattern = new Regex(@"^FireBird Config Tool v\d+\.\d+(?:\.\d+)?\.exe$", RegexOptions.IgnoreCase);
                // A rename happens only when the current name has no version pattern and differs
                // from the new name. Example: running as "Config.exe" with the package above
                // renames the unpacked exe to "Config.exe" and launches that; running as "FireBird
                // Config Tool v2.0.0.exe" launches the new versioned name as it is.
                bool needRename = !versionedPattern.IsMatch(currentName) && !string.Equals(currentName, newExeName, StringComparison.OrdinalIgnoreCase);

                string targetExePath = Path.Combine(exeDir, newExeName);
                string launchExeName = needRename ? currentName : newExeName;
                string launchExePath = Path.Combine(exeDir, launchExeName);

                using (StreamWriter sw = new StreamWriter(batPath, false))
                {
                    sw.WriteLine("@echo off");
                    // Switches the console to UTF-8 so the Japanese echo text and any non-ASCII
                    // paths written by StreamWriter, which writes UTF-8 by default, are read
                    // correctly.
                    sw.WriteLine("chcp 65001 > nul");
                    sw.WriteLine("echo 更新処理を開始します...");
                    // The five-second pause gives this process time to end after Kill.
                    sw.WriteLine("timeout /t 5 /nobreak > nul");
                    // Ends any process still running under the current image name before its file
                    // is deleted.
                    sw.WriteLine("taskkill /IM \"" + currentName + "\" /F > nul 2>&1");

                    // 現在の実行ファイルを削除
                    sw.WriteLine("del \"" + Path.Combine(exeDir, currentName) + "\" > nul 2>&1");

                    // ZIPを解凍 → exeDir に展開し、解凍が完了した後にbatの実行ディレクトリにある ZIP ファイルを削除する
                    // PowerShell reads '' inside a single-quoted string as one apostrophe.
                    sw.WriteLine("powershell -Command \"Expand-Archive -Force '" + downloadZipPath.Replace("'", "''") + "' '" + exeDir.Replace("'", "''") + "'\"");
                    // Runs only after the PowerShell command returns, because batch lines run in
                    // order.
                    sw.WriteLine("del \"" + downloadZipPath + "\" > nul 2>&1");

                    // 必要ならば、解凍で展開されたEXE名を動的に起動する前に、targetExePathを currentName にリネームしておく
                    if (needRename)
                    {
                        // The if exist check skips the rename when the zip did not contain the
                        // expected exe name.
                        sw.WriteLine("if exist \"" + targetExePath + "\" ren \"" + targetExePath + "\" \"" + currentName + "\"");
                    }
                    // The empty quoted first argument is the window title, because start treats
                    // the first quoted argument as a title.
                    sw.WriteLine("start \"\" \"" + launchExePath + "\"");

                    // 自分自身を削除
                    sw.WriteLine("del \"%~f0\" > nul 2>&1");
                    sw.WriteLine("exit");
                }

                // bat実行
                Process.Start(new ProcessStartInfo
                {
                    FileName = batPath,
                    CreateNoWindow = true,
                    UseShellExecute = false
                });

                // Kill ends the process at once, so the catch block and any later code never run
                // after a successful start.
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                // Reached on network, file or process-start errors before Kill, and the running
                // version stays in place.
                Console.WriteLine("更新処理中にエラーが発生しました: " + ex.Message);
            }
        }
    }
}
