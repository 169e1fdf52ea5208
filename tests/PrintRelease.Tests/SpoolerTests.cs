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
    /// Held jobs through PrintAPI and the spooler stand-in: listing a user's jobs, releasing them
    /// raw to the device's port 9100 (keeping or deleting them), and deleting them.
    /// </summary>
    public class SpoolerTests : IClassFixture<SpoolerFixture>
    {
        private readonly SpoolerFixture spooler;

        public SpoolerTests(SpoolerFixture spooler)
        {
            this.spooler = spooler;
        }

        private static PrintAPI.JOB_INFO_2[] Jobs(string queue, string user)
        {
            PrintAPI api = new PrintAPI();
            api.GetJobs(queue, user);
            return api.jobInfoList.OfType<PrintAPI.JOB_INFO_2>().ToArray();
        }

        [Fact]
        public void GetJobsListsTheUsersJobsWithTheirDetails()
        {
            string queue = spooler.NewQueue();
            int first = spooler.Submit(queue, "alice", "Quarterly report.pdf", "page 1\fpage 2\fpage 3\f");
            spooler.Submit(queue, "bob", "Other", "x");
            int second = spooler.Submit(queue, "ALICE", "Memo", "y");

            PrintAPI api = new PrintAPI();
            Assert.True(api.GetJobs(queue, "alice"));
            PrintAPI.JOB_INFO_2[] jobs = api.jobInfoList.OfType<PrintAPI.JOB_INFO_2>().ToArray();

            Assert.Equal(new[] { first, second }, jobs.Select(j => (int)j.JobId));
            Assert.Equal("alice", jobs[0].pUserName);
            Assert.Equal("Quarterly report.pdf", jobs[0].pDocument);
            Assert.Equal(queue, jobs[0].pPrinterName);
            Assert.Equal(3u, jobs[0].TotalPages);
            Assert.Equal(21u, jobs[0].Size);
            PrintAPI.SYSTEMTIME s = jobs[0].Submitted;
            DateTime submitted = new DateTime(s.wYear, s.wMonth, s.wDay, s.wHour, s.wMinute, s.wSecond, DateTimeKind.Utc);
            Assert.InRange(submitted, DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddSeconds(1));
            Assert.Equal(3, Jobs(queue, null).Length);
        }

        [Fact]
        public void GetJobsFindsNothingForAUserWithNoJobsOrAnUnknownQueue()
        {
            string queue = spooler.NewQueue();
            PrintAPI api = new PrintAPI();
            Assert.False(api.GetJobs(queue, "carol"));

            spooler.Submit(queue, "alice", "Report", "x");
            Assert.True(api.GetJobs(queue, "carol"));
            Assert.Empty(api.jobInfoList);
            Assert.False(api.GetJobs("NoSuchQueue", null));
        }

        [Fact]
        public void PrintAndKeepSendsTheJobToTheDeviceAndKeepsIt()
        {
            string queue = spooler.NewQueue();
            string data = "keep " + Guid.NewGuid() + "\f";
            int id = spooler.Submit(queue, "alice", "Keep me", data);

            new PrintAPI().PrintJob(queue, SpoolerFixture.Address, id, false);

            Assert.True(spooler.Arrived(data));
            Assert.Equal(new[] { id }, Jobs(queue, "alice").Select(j => (int)j.JobId));
        }

        [Fact]
        public void PrintAndDeleteSendsTheJobToTheDeviceAndRemovesIt()
        {
            string queue = spooler.NewQueue();
            string data = "delete " + Guid.NewGuid() + "\f";
            int id = spooler.Submit(queue, "alice", "Print once", data);
            int other = spooler.Submit(queue, "alice", "Stays", "z");

            new PrintAPI().PrintJobs(queue, SpoolerFixture.Address, id + "*", true);

            Assert.True(spooler.Arrived(data));
            Assert.Equal(new[] { other }, Jobs(queue, "alice").Select(j => (int)j.JobId));
            Assert.False(File.Exists(Path.Combine(spooler.Spool, id.ToString("00000") + ".spl")));
        }

        [Fact]
        public void DeleteJobRemovesTheJobWithoutPrintingIt()
        {
            string queue = spooler.NewQueue();
            string data = "never " + Guid.NewGuid();
            int id = spooler.Submit(queue, "alice", "Unwanted", data);

            new PrintAPI().DeleteJobs(queue, SpoolerFixture.Address, id.ToString(), 2);

            Assert.Empty(Jobs(queue, null));
            Assert.False(Directory.GetFiles(spooler.DeviceFolder).Any(f => File.ReadAllText(f) == data));
        }
    }
}
