/*
 * Configuration shapes for running programs from ini files. IniFilesSetting holds the list of ini
 * file entries and a per-program concurrency limit. RunIniFiles bundles one run: a Type, its ini
 * entry, an optional keep-running flag and cancellation token, and separate argument arrays for
 * the class and for the run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ELDANOR.Common.IniFileSettings
{
    public class IniFilesSetting
    {
        public List<IniFile> IniFiles { get; set; } = new List<IniFile> { };
        public List<Concurrency> Concurrency { get; set; } = new List<Concurrency> { };
    }

    public class IniFile
    {
        public string Name { get; set; } = "";
        public string FileName { get; set; } = "";
        public string Description { get; set; } = "";
        public string WebSiteName { get; set; } = "";
        public string GuardianWebSiteName { get; set; } = "";
    }

    public class Concurrency
    {
        public string ProgramName { get; set; } = "";
        /// <summary>
        /// MaxConcurrency is 2 for any program entry that does not set it.
        /// </summary>
        public int MaxConcurrency { get; set; } = 2;
    }

    public class RunIniFiles
    {
        public Type Class { get; set; }
        public IniFile IniFile { get; set; }
        public bool? KeepServiceRunning { get; set; }
        public CancellationToken? StoppingToken { get; set; }
        public object[] ClassArguments { get; set; }
        public object[] RunArguments { get; set; }
    }
}
