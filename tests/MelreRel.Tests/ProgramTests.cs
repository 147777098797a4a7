/*
 * Runs the built program as a child process against a scratch folder that holds a template and a
 * file-backed WMI repository, then checks its exit code, its standard output and the copy it
 * leaves under PathRoot1. Run returns the folder so the assertions can look inside it after the
 * process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MelreRel.Tests
{
    /// <summary>
    /// Starts the built program as a child process in a scratch working folder, laid out like the
    /// README's start: the template at PathRoot, the WMI repository, and stubs on PATH.
    /// </summary>
    public class ProgramTests
    {
        private const string PathRoot = @"C:\Program Files (x86)\MTS\OBMENO-Pilot\InstallDaten";
        private const string PathRoot1 = @"C:\obmeno-pilot-data\OBMENO-Pilot";
        private static string Built = AppContext.BaseDirectory;

        /// <summary>
        /// A null template leaves PathRoot absent, and each serial number becomes one enclosure
        /// instance; a null serial number gives an instance without SerialNumber.
        /// </summary>
        private static (int ExitCode, string Output, string Folder) Run(string template, params string[] serialNumbers)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            if (template != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, PathRoot));
                File.WriteAllText(Path.Combine(folder, PathRoot, "OBMENO-Pilot.xml"), template);
                // Where backslash is no path separator, as the ':' in PATH assumes, PathRoot is a
                // single folder name, and the link makes the same file reachable under the full
                // backslash path as one name too.
                File.CreateSymbolicLink(Path.Combine(folder, PathRoot + @"\OBMENO-Pilot.xml"), Path.Combine(folder, PathRoot, "OBMENO-Pilot.xml"));
            }
            string enclosures = Path.Combine(folder, "wmi/root/CIMV2/Win32_SystemEnclosure");
            Directory.CreateDirectory(enclosures);
            // Files are named 0, 1 and so on, so with fewer than ten numbers the stub's ordinal
            // order keeps argument order: "SN1", "SN2" gives file 0 and then file 1.
            for (int i = 0; i < serialNumbers.Length; i++)
                File.WriteAllText(Path.Combine(enclosures, i.ToString()), serialNumbers[i] == null ? "" : "SerialNumber=" + serialNumbers[i] + "\n");

            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", Path.Combine(Built, "MelreRel.dll"));
            startInfo.WorkingDirectory = folder;
            startInfo.RedirectStandardOutput = true;
            startInfo.Environment["PATH"] = Built + ":" + Environment.GetEnvironmentVariable("PATH");
            // The stub maps Win32_SystemEnclosure in scope root\CIMV2 onto the enclosures folder
            // filled above.
            startInfo.Environment["WMI_REPOSITORY"] = Path.Combine(folder, "wmi");
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before waiting, because waiting first can stall once
                // the pipe buffer is full.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, folder);
            }
        }

        [Fact]
        public void WithoutTemplateDoesNothing()
        {
            var run = Run(null);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("", run.Output);
            Assert.False(Directory.Exists(Path.Combine(run.Folder, PathRoot1)));
        }

        [Fact]
        public void RegistersCopyWithLastSerialNumber()
        {
            var run = Run(File.ReadAllText(Path.Combine(Built, "OBMENO-Pilot.xml")), "SN1", "SN2");

            string copy = File.ReadAllText(Path.Combine(run.Folder, PathRoot1, "OBMENO-Pilot1.xml"));
            // With SN1 and then SN2 as instances, the last one read fills both fields.
            Assert.Contains("<Author>SN2</Author>", copy);
            Assert.Contains("<UserId>SN2</UserId>", copy);
            Assert.Contains("ERFOLGREICH", run.Output);
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void RegistersCopyWithoutSerialNumber()
        {
            var run = Run(File.ReadAllText(Path.Combine(Built, "OBMENO-Pilot.xml")), new string[] { null });

            string copy = File.ReadAllText(Path.Combine(run.Folder, PathRoot1, "OBMENO-Pilot1.xml"));
            // An empty instance file leaves SerialNumber null.
            Assert.DoesNotContain("Computer", copy);
            Assert.Contains("ERFOLGREICH", run.Output);
        }

        [Fact]
        public void DeletesCopyWhenRegistrationFails()
        {
            var run = Run("<Aufgabe><RegistrationInfo><Author>Computer1</Author></RegistrationInfo></Aufgabe>", "SN1");

            Assert.Contains("FEHLER", run.Output);
            // The failing template must leave no copy behind.
            Assert.False(File.Exists(Path.Combine(run.Folder, PathRoot1, "OBMENO-Pilot1.xml")));
        }
    }
}
