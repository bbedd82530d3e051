/*
 * Entry point of an update tool: it recreates a trace log under the user's application data
 * folder, registers a custom trace listener, reads up to three command-line arguments (program ID,
 * program name, restart flag), passes them to an update form, shows it and calls RunUpdate. The
 * listener treats a single-digit trace category as an indent level instead of a label, and writes
 * byte arrays as hex. Main installs the listener before its first Trace call, so every startup
 * line reaches the file.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Escort.UpdateTool
{
    static class Update
    {
        /// <summary>
        /// Assigned once in Main, before any trace output.
        /// </summary>
        public static CustomTraceListener Tracer;

        [STAThread]
        static void Main(string[] args)
        {
            int nProgramID = 0;
            string strProgram = String.Empty;
            bool isRestart = false;

            // Prepair trace log file
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Escort\\AutoUpdateTool");
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            string logFile = "AutoUpdateTool.txt";
            string fullPathLogFile = Path.Combine(logPath, logFile);
            // Deleting the old log makes each run start with an empty file instead of appending to
            // the previous run's trace.
            if (File.Exists(fullPathLogFile))
            {
                File.Delete(fullPathLogFile);
            }

            // Set tracer
            Tracer = new CustomTraceListener (fullPathLogFile);
            Trace.Listeners.Add(Tracer);
            // AutoFlush writes each trace line to disk at once, so the log is complete even if the
            // process ends abruptly.
            Trace.AutoFlush = true;
            Trace.IndentLevel = 0;

            // "0" is a digit category, so the listener sets indent level 0 and writes the text
            // without a label.
            Trace.WriteLine("AutoUpdateTool", "0");
            Trace.WriteLine(DateTime.Now.ToString(), "0");

            // 인자 값이 있을 경우
            if (args != null)
            {
                // On any parse failure the ID and restart flag reset; strProgram keeps whatever
                // was read before the failure.
                try
                {
                    if (args.Length > 0)
                    {
                        nProgramID = Convert.ToInt32(args[0]);
                    }

                    if (args.Length > 1)
                    {
                        strProgram = args[1];
                        Trace.WriteLine(String.Format("strProgram: {0}", strProgram));
                    }

                    if (args.Length > 2)
                    {
                        // The flag arrives as an integer: "0" gives false, any other integer such
                        // as "1" gives true, and non-numeric text throws into the catch.
                        isRestart = Convert.ToBoolean(Convert.ToInt32(args[2]));
                    }
                }
                catch (Exception)
                {
                    nProgramID = 0;
                    isRestart = false;
                }
            }

            UpdateMainForm updateForm = new UpdateMainForm (strProgram, nProgramID, isRestart);
            // No Application.Run loop is started; RunUpdate runs on this thread and Main ends when
            // it returns.
            updateForm.Show();
            updateForm.RunUpdate();
        }
   }


    class CustomTraceListener : TextWriterTraceListener
    {
        public CustomTraceListener(string File) : base (File)
        {
        }

        public CustomTraceListener(string File, string Name) : base(File, Name)
        {
        }

        /// <summary>
        /// Byte arrays are recognised by their ToString text and written as lowercase two-digit
        /// hex, e.g. {0x0A, 0xFF} becomes "0a ff ".
        /// </summary>
        public override void WriteLine(object obj, string category)
        {
            switch (category)
            {
            case "0":
            case "1":
            case "2":
            case "3":
            case "4":
            case "5":
            case "6":
            case "7":
            case "8":
            case "9":
                // The indent level persists for later lines until another digit category changes
                // it.
                this.IndentLevel = Convert.ToInt32(category);
                if (obj.ToString() == "System.Byte[]")
                {
                    byte[] arBydata = (byte[])obj;

                    for (int i = 0; i < arBydata.Length; i++)
                    {
                        Write(String.Format("{0:x2} ", arBydata[i]));
                    }

                    WriteLine("");
                }
                else
                {
                    WriteLine(obj);
                }
                break;
            default:
                if (obj.ToString() == "System.Byte[]")
                {
                    byte[] arBydata = (byte[])obj;
                    // The category is written by hand here, since passing the array to the base
                    // would print only its type name.
                    Write(category + ": ");

                    for (int i = 0; i < arBydata.Length; i++)
                    {
                        Write(String.Format("{0:x2} ", arBydata[i]));
                    }

                    WriteLine("");
                }
                else
                {
                    base.WriteLine(obj, category);
                }
                break;
            }
        }


        /// <summary>
        /// The same digit-to-indent rule applies to strings; other categories reach the base, which
        /// writes "category: message".
        /// </summary>
        public override void WriteLine(string message, string category)
        {
            switch (category)
            {
            case "0":
            case "1":
            case "2":
            case "3":
            case "4":
            case "5":
            case "6":
            case "7":
            case "8":
            case "9":
                this.IndentLevel = Convert.ToInt32(category);
                WriteLine(message);
                break;
            default:
                base.WriteLine(message, category);
                break;
            }
        }
    }
}
