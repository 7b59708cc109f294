// Stand-in for the RoboSharp library (not served here). RoboCommand builds robocopy's command line
// from its options, runs robocopy.exe (Windows) and raises its events from robocopy's output:
// a line per file or directory, percentages while a file is copied, ERROR lines, and the summary
// table whose Total column gives the results.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RoboSharp.Results;

namespace RoboSharp
{
    public class CopyOptions
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public bool Mirror { get; set; }
        public int MultiThreadedCopiesCount { get; set; }
    }

    public class RetryOptions
    {
        public int RetryCount { get; set; }
        public int RetryWaitTime { get; set; }
    }

    public class LoggingOptions
    {
        public bool ListOnly { get; set; }
    }

    public enum FileClassType { NewDir, File }

    public class ProcessedFileInfo
    {
        public FileClassType FileClassType { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
    }

    public class FileProcessedEventArgs : EventArgs
    {
        public ProcessedFileInfo ProcessedFile { get; set; }
    }

    public class CopyProgressEventArgs : EventArgs
    {
        public ProcessedFileInfo CurrentFile { get; set; }
        public double CurrentFileProgress { get; set; }
    }

    public class CommandErrorEventArgs : EventArgs
    {
        public string ErrorPath { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class RoboCommandCompletedEventArgs : EventArgs
    {
        public RoboCopyResults Results { get; set; }
    }

    public class RoboCommand
    {
        private static readonly Regex ErrorLine = new Regex(@"ERROR\s+\d+\s+\(0x[0-9A-Fa-f]+\)\s.*?(?<path>(?:[A-Za-z]:\\|\\\\).*)$");
        private static readonly Regex Percent = new Regex(@"^\s*(?<value>\d+(?:\.\d+)?)%\s*$");
        private static readonly Regex SummaryRow = new Regex(@"^\s*(?<row>Dirs|Files|Bytes)\s*:\s*(?<total>\d+)");

        private Process process;

        public CopyOptions CopyOptions { get; set; } = new CopyOptions();
        public RetryOptions RetryOptions { get; set; } = new RetryOptions();
        public LoggingOptions LoggingOptions { get; set; } = new LoggingOptions();

        public event EventHandler<FileProcessedEventArgs> OnFileProcessed;
        public event EventHandler<CopyProgressEventArgs> OnCopyProgressChanged;
        public event EventHandler<CommandErrorEventArgs> OnError;
        public event EventHandler<RoboCommandCompletedEventArgs> OnCommandCompleted;

        /// <summary>
        /// Runs robocopy with the options as the current user (the callers pass no credentials);
        /// the task ends after OnCommandCompleted has been raised.
        /// </summary>
        public Task Start(string domain = "", string username = "", string password = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("robocopy.exe", BuildArguments())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.Default
            };
            process = Process.Start(info);
            return Task.Run(() =>
            {
                RoboCopyResults results = new RoboCopyResults();
                ProcessedFileInfo current = null;
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    current = ReadLine(line, current, results, process.StandardOutput);
                }
                process.WaitForExit();
                OnCommandCompleted?.Invoke(this, new RoboCommandCompletedEventArgs { Results = results });
            });
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
        }

        private string BuildArguments()
        {
            StringBuilder args = new StringBuilder();
            args.Append('"').Append(CopyOptions.Source.TrimEnd('\\')).Append("\" \"").Append(CopyOptions.Destination.TrimEnd('\\')).Append('"');
            if (CopyOptions.Mirror) args.Append(" /MIR");
            if (CopyOptions.MultiThreadedCopiesCount > 0) args.Append(" /MT:").Append(CopyOptions.MultiThreadedCopiesCount);
            args.Append(" /R:").Append(RetryOptions.RetryCount).Append(" /W:").Append(RetryOptions.RetryWaitTime);
            if (LoggingOptions.ListOnly) args.Append(" /L");
            args.Append(" /BYTES /FP /NJH");
            return args.ToString();
        }

        private ProcessedFileInfo ReadLine(string line, ProcessedFileInfo current, RoboCopyResults results, System.IO.StreamReader output)
        {
            if (line.Trim().Length == 0) return current;

            Match match = ErrorLine.Match(line);
            if (match.Success)
            {
                string description = output.ReadLine() ?? string.Empty;
                results.RoboCopyErrors++;
                OnError?.Invoke(this, new CommandErrorEventArgs { ErrorPath = match.Groups["path"].Value.Trim(), ErrorDescription = description.Trim() });
                return current;
            }

            match = Percent.Match(line);
            if (match.Success)
            {
                if (current != null)
                {
                    double value = double.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture);
                    OnCopyProgressChanged?.Invoke(this, new CopyProgressEventArgs { CurrentFile = current, CurrentFileProgress = value });
                }
                return current;
            }

            match = SummaryRow.Match(line);
            if (match.Success)
            {
                long total = long.Parse(match.Groups["total"].Value, CultureInfo.InvariantCulture);
                switch (match.Groups["row"].Value)
                {
                    case "Dirs": results.DirectoriesStatistic.Total = total; break;
                    case "Files": results.FilesStatistic.Total = total; break;
                    default: results.BytesStatistic.Total = total; break;
                }
                return current;
            }

            // File and directory lines: class, (size or count), path; separated by tabs.
            string[] fields = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 2) return current;
            string name = fields[fields.Length - 1].Trim();
            long number;
            long.TryParse(fields[fields.Length - 2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
            bool isDirectory = name.EndsWith("\\");
            // *EXTRA lines name what a mirror deletes at the destination; the summary's totals leave
            // them out, and so do the events.
            if (fields.Length > 2 && fields[0].Trim().StartsWith("*EXTRA")) return current;
            ProcessedFileInfo processed = new ProcessedFileInfo
            {
                FileClassType = isDirectory ? FileClassType.NewDir : FileClassType.File,
                Name = name,
                Size = isDirectory ? 0 : number
            };
            OnFileProcessed?.Invoke(this, new FileProcessedEventArgs { ProcessedFile = processed });
            return isDirectory ? current : processed;
        }
    }
}

namespace RoboSharp.Results
{
    /// <summary>
    /// Only Total is kept here, while the library's Statistic also has Copied, Skipped, Mismatch,
    /// Failed and Extras.
    /// </summary>
    public class Statistic
    {
        public long Total { get; set; }
    }

    public class RoboCopyResults
    {
        public Statistic DirectoriesStatistic { get; } = new Statistic();
        public Statistic FilesStatistic { get; } = new Statistic();
        public Statistic BytesStatistic { get; } = new Statistic();
        public int RoboCopyErrors { get; set; }
    }
}
