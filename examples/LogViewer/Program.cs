/*
 * Reads standard input line by line on a background thread and passes each line to TLogger.mLog,
 * which was initialized with an adapter over the form's list box. LogEmitted also echoes messages
 * to the console. When input ends and a path argument was given, the log is saved on the UI
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MeldaNo.Logger;
using MeldaNo.UI;

namespace MeldaNo.Examples.LogViewer
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var form = new Form { Text = "MeldaNo log", Width = 640 };
            var listBox = new ListBox { Dock = DockStyle.Fill };
            form.Controls.Add(listBox);
            TLogger.mInitialize(new ListBoxAdapter(listBox));
            TLogger.LogEmitted += Console.WriteLine;

            // Starting from Shown means the form's handle exists before the worker logs or calls
            // form.Invoke. IsBackground lets the process exit when the form closes while ReadLine
            // still blocks.
            form.Shown += (sender, e) => new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    TLogger.mLog(line);

                // Saving goes through form.Invoke so the list box items are read on the thread
                // that owns them.
                if (args.Length > 0)
                    form.Invoke((Action)(() => TLogger.mSaveLog(args[0])));
            }) { IsBackground = true }.Start();

            Application.Run(form);
        }
    }
}
