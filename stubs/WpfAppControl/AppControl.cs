// Stand-in for the WpfAppControl library (not available): the real control embeds the window of
// the program ExeName names. This one starts that program in its own window when _iscreated is set,
// ends it on Dispose, and sets _iscomplete when the program exits.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;

namespace WpfAppControl
{
    public class AppControl : ContentControl, IDisposable
    {
        private Process process;
        private bool created;

        public string ExeName { get; set; }

        public bool _iscreated
        {
            get { return created; }
            set
            {
                created = value;
                if (created) Start();
            }
        }

        public bool _iscomplete;

        /// <summary>The program's window is not embedded here, so there is nothing to lay out again.</summary>
        public void RefreshWindow()
        {
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
            process = null;
        }

        private void Start()
        {
            if (process != null || string.IsNullOrEmpty(ExeName) || !File.Exists(ExeName)) return;

            process = Process.Start(new ProcessStartInfo(ExeName) { WorkingDirectory = Path.GetDirectoryName(ExeName) });
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => _iscomplete = true;
        }
    }
}
