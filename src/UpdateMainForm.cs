/*
 * Shows a small status window while it replaces a program's files from an update server. The
 * constructor only stores the program file name, the numeric program id and the restart flag and
 * lays out the label and progress bar. RunUpdate must be called afterwards and does all the work.
 * It builds the server folder from the UpdateUrl setting and the id, waits for running copies of
 * the program to exit, and downloads every file listed in files.txt into the startup folder. It
 * then restarts the program if asked. Any exception ends the run with only its message traced
 * under category "0", and the form always closes.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Escort.UpdateTool
{
    class UpdateMainForm : Form
    {
        /// <summary>
        /// A file name relative to the startup folder. Without its extension it names the processes
        /// to wait for, and when empty it disables the restart.
        /// </summary>
        private string strProgram;
        private int nProgramID;
        private bool isRestart;
        private Label lblStatus = new Label();
        private ProgressBar progressBar = new ProgressBar();

        public UpdateMainForm(string strProgram, int nProgramID, bool isRestart)
        {
            this.strProgram = strProgram;
            this.nProgramID = nProgramID;
            this.isRestart = isRestart;

            this.Text = "AutoUpdateTool";
            this.ClientSize = new Size(320, 76);
            lblStatus.SetBounds(12, 12, 296, 20);
            progressBar.SetBounds(12, 40, 296, 24);
            this.Controls.Add(lblStatus);
            this.Controls.Add(progressBar);
        }

        /// <summary>
        /// Does the whole update in place, since Main runs no message loop: waits for the program to
        /// exit, fetches the files listed in files.txt on the update server, restarts the program.
        /// </summary>
        public void RunUpdate()
        {
            try
            {
                // The setting must end with its own slash. If it does, id 7 yields the setting
                // followed by "7/", and files.txt and every listed file are fetched under that
                // folder.
                string strUrl = String.Format("{0}{1}/", ConfigurationManager.AppSettings["UpdateUrl"], nProgramID);
                Trace.WriteLine(String.Format("UpdateUrl: {0}", strUrl), "0");

                // The program's files can only be replaced once it has exited.
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strProgram)))
                {
                    // WaitForExit has no timeout, so the update blocks for as long as any matching
                    // process keeps running.
                    process.WaitForExit();
                }

                using (WebClient client = new WebClient())
                {
                    // Splitting on both CR and LF with RemoveEmptyEntries accepts either line
                    // ending and drops blank lines. Each entry is a relative path used both in the
                    // URL and on disk.
                    string[] arFiles = client.DownloadString(strUrl + "files.txt").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    progressBar.Maximum = arFiles.Length;

                    for (int i = 0; i < arFiles.Length; i++)
                    {
                        lblStatus.Text = String.Format("{0} ({1}/{2})", arFiles[i], i + 1, arFiles.Length);
                        // The loop runs on the UI thread, so DoEvents is what lets the label and
                        // bar repaint between downloads.
                        Application.DoEvents();
                        Trace.WriteLine(arFiles[i], "1");

                        string fullPathFile = Path.Combine(Application.StartupPath, arFiles[i]);
                        // Creates subfolders such as "sub" for an entry like "sub/data.txt" before
                        // DownloadFile writes into them.
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPathFile));
                        client.DownloadFile(strUrl + arFiles[i], fullPathFile);

                        progressBar.Value = i + 1;
                        Application.DoEvents();
                    }
                }

                if (isRestart && strProgram != String.Empty)
                {
                    // Started without waiting, so the tool closes while the restarted program runs
                    // on.
                    Process.Start(Path.Combine(Application.StartupPath, strProgram));
                }
            }
            catch (Exception ex)
            {
                // A failure partway leaves the earlier files already replaced and skips the
                // restart.
                Trace.WriteLine(ex.Message, "0");
            }

            this.Close();
        }
    }
}
