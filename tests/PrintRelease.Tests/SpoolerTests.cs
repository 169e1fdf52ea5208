using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SupportFunctions;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Uses the spool folder the install wrote to the registry as DefaultSpoolDirectory, with a new
    /// queue per test, and starts the device program for this class's own device.
    /// </summary>
    public class SpoolerFixture : IDisposable
    {
        public const string Address = "127.0.0.91";
        public readonly string Spool;
        public readonly string DeviceFolder;
        private readonly string devices = Path.Combine(Path.GetTempPath(), "printrelease-devices-" + Guid.NewGuid().ToString("N"));
        private readonly Process device;
        private readonly List<string> queues = new List<string>();

        public SpoolerFixture()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers");
            if (key == null || key.GetValue("DefaultSpoolDirectory") == null)
            {
                throw new InvalidOperationException("No DefaultSpoolDirectory: run make -C stubs/Spooler install");
            }
            Spool = key.GetValue("DefaultSpoolDirectory").ToString();
            Environment.SetEnvironmentVariable("PRINTRELEASE_SPOOL", Spool);

            device = ServerFixture.StartMono(Path.Combine(ServerFixture.RepoRoot, "stubs/Devices/bin/Debug/Devices.exe"),
                                             "--folder " + devices + " " + Address);
            ServerFixture.WaitFor(9100, Address);
            DeviceFolder = Path.Combine(devices, Address);
        }

        /// <summary>
        /// A new queue (a folder of the spool folder) for one test.
        /// </summary>
        public string NewQueue()
        {
            string queue = "Held" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(Spool, queue));
            queues.Add(queue);
            return queue;
        }

        /// <summary>
        /// Prints data as the user would, through the stand-in's submit command; returns the job id.
        /// </summary>
        public int Submit(string queue, string user, string document, string data)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, data);
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(ServerFixture.RepoRoot, "stubs/Spooler/bin/submit"),
                queue + " " + user + " \"" + document + "\" " + file);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process submit = Process.Start(info))
            {
                string id = submit.StandardOutput.ReadToEnd();
                submit.WaitForExit();
                File.Delete(file);
                return int.Parse(id);
            }
        }

        /// <summary>
        /// Waits up to 10 s for a job holding exactly data to arrive in the device's folder.
        /// </summary>
        public bool Arrived(string data)
        {
            for (int i = 0; i < 50; i++)
            {
                if (Directory.Exists(DeviceFolder) && Directory.GetFiles(DeviceFolder, "*.prn")
                        .Any(f => File.ReadAllText(f) == data))
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return false;
        }

        /// <summary>
        /// Stops the device program, and removes the test queues with the jobs left in them.
        /// </summary>
        public void Dispose()
        {
            if (!device.HasExited)
            {
                device.Kill();
                device.WaitForExit();
            }
            Directory.Delete(devices, true);
            foreach (string queue in queues)
            {
                foreach (string job in Directory.GetFiles(Path.Combine(Spool, queue), "*.shd"))
                {
                    File.Delete(Path.Combine(Spool, Path.GetFileNameWithoutExtension(job) + ".spl"));
                }
                Directory.Delete(Path.Combine(Spool, queue), true);
            }
        }
    }

    /// <summary>
    /// PrintAPI's spooler paths that no job test reaches: an unknown queue, what each action
    /// reports, and the job kept when a print or move fails.
    /// </summary>
    [Collection("Server")]
    public class SpoolerTests : IClassFixture<SpoolerFixture>
    {
        private readonly SpoolerFixture spooler;

        public SpoolerTests(SpoolerFixture spooler)
        {
            this.spooler = spooler;
        }

        private static PrintAPI.JOB_INFO_2[] Jobs(string queue)
        {
            PrintAPI api = new PrintAPI();
            api.GetJobs(queue, null);
            return api.jobInfoList.Cast<PrintAPI.JOB_INFO_2>().ToArray();
        }

        [Fact]
        public void GetJobsFindsNothingInAnUnknownQueue()
        {
            Assert.False(new PrintAPI().GetJobs("NoSuchQueue", null));
        }

        [Fact]
        public void PrintAndDeleteReportTheirResultAndAJobThatCouldNotBeSentStaysHeld()
        {
            string queue = spooler.NewQueue();
            int sent = spooler.Submit(queue, "hugo", "sent.txt", "sent\f");
            int unsent = spooler.Submit(queue, "hugo", "unsent.txt", "unsent\f");
            int deleted = spooler.Submit(queue, "hugo", "deleted.txt", "deleted\f");
            PrintAPI api = new PrintAPI();

            Assert.True(api.PrintJob(queue, SpoolerFixture.Address, sent, true));
            // nothing listens on this address's print port
            Assert.False(api.PrintJob(queue, "127.0.0.99", unsent, true));
            Assert.True(api.DeleteJob(queue, "", deleted, 2));
            Assert.Equal(new[] { (uint)unsent }, Jobs(queue).Select(j => j.JobId));
        }

        [Fact]
        public void MoveCopiesTheJobsDataAndKeepsTheSourceWhenItFails()
        {
            string source = spooler.NewQueue();
            string destination = spooler.NewQueue();
            int moved = spooler.Submit(source, "ines", "moved.txt", "moved data");
            int kept = spooler.Submit(source, "ines", "kept.txt", "kept data");
            PrintAPI api = new PrintAPI();

            Assert.True(api.MovePrintJob(source, destination, moved, true));
            Assert.False(api.MovePrintJob(source, "NoSuchQueue", kept, true));
            PrintAPI.JOB_INFO_2 copy = Assert.Single(Jobs(destination));
            Assert.Equal("moved.txt", copy.pDocument);
            Assert.Equal("moved data", File.ReadAllText(Path.Combine(spooler.Spool, copy.JobId.ToString("D5") + ".spl")));
            Assert.Equal(new[] { (uint)kept }, Jobs(source).Select(j => j.JobId));
        }
    }
}
