/*
 * Wraps the Windows print spooler (winspool.drv) through P/Invoke so the program can read a
 * queue's printer details and its jobs, copy a job to another queue, send a spooled job raw to a
 * network printer, and delete jobs. The queue-handling methods each open their own printer handle
 * with OpenPrinter. They ask the spooler for a buffer size with a zero-length call before
 * allocating unmanaged memory, then marshal the result into the structures declared at the top.
 * Handles are closed and buffers freed in finally blocks. GetPrinterInfo and GetJobs leave their
 * results in the instance fields printerInfo and jobInfoList, which callers read after a true
 * return. Printing and deleting write a record through LogJobDetails, which reads device details
 * from the SQL database named by the PrintReleaseConnectionString connection string, and most
 * failures are written with Utils.ErrorLog rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
namespace SupportFunctions // PrintRelease Code
{
    /// <summary>
    /// An instance keeps only the results of its last GetPrinterInfo and GetJobs calls; every other
    /// method works on the spooler handles it opens itself and shares nothing with the others.
    /// </summary>
    public class PrintAPI
    {
        #region Structures
        /// <summary>
        /// The pointer fields are pointer-sized and set to zero, which passes null for the datatype
        /// and device mode, so the printer's own defaults apply.
        /// </summary>
        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            /// <summary>
            /// Access mask requested from OpenPrinter; the queue methods set PRINTER_ALL_ACCESS,
            /// which includes PRINTER_ACCESS_ADMINISTER, so OpenPrinter fails unless the caller has
            /// administer permission on the queue.
            /// </summary>
            public int DesiredAccess;
        }

        /// <summary>
        /// Managed mirror of the spooler's level 2 printer record; field order and types must match
        /// the native layout because PtrToStructure reads it sequentially, and each LPWStr field is
        /// turned into a managed string from a pointer stored in the record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct  PRINTER_INFO_2
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pServerName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pPrinterName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pShareName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pPortName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pDriverName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pComment;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pLocation;
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pSepFile;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pDatatype;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            /// <summary>
            /// GetJobs uses this count as the number of jobs it asks EnumJobs for.
            /// </summary>
            public uint cJobs;
            public uint AveragePPM;
        
        }

        /// <summary>
        /// Result of AddJob at level 1: lpPath is the spool file the job's data must be written to
        /// before ScheduleJob is called, and JobID is the new job's id on that queue.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct ADDJOB_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string lpPath;
            public int JobID;
        } 

        /// <summary>
        /// Lets PtrToStructure copy a fixed BufSize block of unmanaged memory into a byte array;
        /// CreateSpoolFile uses it to bring each ReadPrinter chunk into managed memory and then
        /// writes only the bytes that were filled.
        /// </summary>
        public struct BUFFER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = BufSize)] 
            public byte[] data;
        }
        
        /// <summary>
        /// Managed mirror of the level 2 job record returned by GetJob and EnumJobs; its marshalled
        /// size is the stride GetJobs uses to step through the EnumJobs buffer, so adding, removing
        /// or reordering fields breaks that walk.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct JOB_INFO_2
        {
            public uint JobId;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pPrinterName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pMachineName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pUserName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pDocument;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pNotifyName;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pDatatype;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pParameters;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pDriverName;
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPWStr)] 
            public string pStatus;
            public IntPtr pSecurityDescriptor;
            public uint Status;
            public uint Priority;
            public uint Position;
            public uint StartTime;
            public uint UntilTime;
            public uint TotalPages;
            public uint Size;
            /// <summary>
            /// Embedded by value rather than through a pointer, so its eight shorts (16 bytes) sit
            /// inline in the record.
            /// </summary>
            public SYSTEMTIME Submitted;
            public uint Time;
            public uint PagesPrinted;
        }

        /// <summary>
        /// Eight 16-bit fields in Win32 SYSTEMTIME order; PrintJob and DeleteJob pass a job's
        /// submission time through to LogJobDetails in this form.
        /// </summary>
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }
        
        /// <summary>
        /// The two ByValTStr fields are inline arrays of CCDEVICENAME and CCFORMNAME characters, so
        /// every field after them sits at a fixed offset that depends on those lengths.
        /// </summary>
        public struct DEVMODE
        {
            // from wingdi.h and winspool.h
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCFORMNAME)]
            public string dmFormName;
            public short dmUnusedPadding;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
        }
        #endregion
        #region Constants
        /// <summary>
        /// Size of each ReadPrinter chunk and of BUFFER.data; the two must agree because
        /// PtrToStructure copies exactly SizeConst bytes out of the 16384-byte unmanaged block.
        /// </summary>
        private const int BufSize = 16384;
        private const uint PRINTER_STATUS_OFFLINE = 0x00000080;
        private const uint PRINTER_CONTROL_PAUSE = 1U;
        private const uint PRINTER_CONTROL_RESUME = 2U;
        private const uint PRINTER_CONTROL_PURGE = 3U;
        private const uint PRINTER_CONTROL_SET_STATUS = 4U;
        /// <summary>
        /// SetJob command codes; the methods below pass RESUME and DELETE, and pass 0 when they set
        /// job properties at level 2 instead.
        /// </summary>
        private const uint JOB_CONTROL_PAUSE = 1U;
        private const uint JOB_CONTROL_RESUME = 2U;
        private const uint JOB_CONTROL_CANCEL = 3U;
        private const uint JOB_CONTROL_RESTART = 4U;
        private const uint JOB_CONTROL_DELETE = 5U;
        private const uint JOB_CONTROL_SENT_TO_PRINTER = 6U;
        private const uint JOB_CONTROL_LAST_PAGE_EJECTED = 7U;
        private const uint JOB_POSITION_UNSPECIFIED = 0U;
        private const int DM_DUPLEX = 0x00001000;
        private const int DM_IN_BUFFER = 8;
        private const int DM_OUT_BUFFER = 2;
        private const short CCDEVICENAME = 32;
        private const short CCFORMNAME = 32;
        private const int PRINTER_ACCESS_ADMINISTER = 0x4;
        private const int PRINTER_ACCESS_USE = 0x8;
        private const int STANDARD_RIGHTS_REQUIRED = (0x000F0000);
        /// <summary>
        /// 0x000F0000 | 0x4 | 0x8 gives 0x000F000C, the access every queue-handling method
        /// requests.
        /// </summary>
        private const int PRINTER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE);
        #endregion
        #region Prototypes
        [DllImport("kernel32", SetLastError = true)]
        static extern int GetLastError();
        /// <summary>
        /// CharSet.Auto binds the Unicode entry point on NT-based Windows; the name may be a plain
        /// queue name or the "Queue,Job n" form that CreateSpoolFile uses to open one job for
        /// reading.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool OpenPrinter(string pPrinterName, out IntPtr hPrinter, ref PRINTER_DEFAULTS pd);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);
        /// <summary>
        /// Callers use it twice: first with a null buffer and size 0, so it fails and reports the
        /// size it needs in pcbNeeded, then with a buffer of that size.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);
        /// <summary>
        /// Declared as returning int, so callers treat any nonzero value as success and 0 as
        /// failure.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "AddJob", CharSet = CharSet.Unicode)]
        static extern int AddJobW(IntPtr hPrinter, int Level,IntPtr pData, int cdBuf, ref int pcbNeeded); 
        /// <summary>
        /// At level 0 with a command it controls the job; at level 2 with command 0 it sets the
        /// job's properties from a JOB_INFO_2 buffer.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "SetJob", CharSet = CharSet.Unicode)]
        static extern int SetJobW(IntPtr hPrinter,int JobId,int Level, IntPtr pJob,uint Command); 
        /// <summary>
        /// Sized the same way as GetPrinter: a zero-length call reports the bytes needed, and a
        /// second call fills a buffer of that size.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "GetJob", CharSet = CharSet.Unicode)]
        static extern int GetJobW(IntPtr hPrinter,int  JobId,int Level, IntPtr pJob, int cdBuf, ref int pcbNeeded ); 
        /// <summary>
        /// Tells the spooler that the spool file of a job created with AddJob is complete; a
        /// nonzero return means success.
        /// </summary>
        [DllImport("winspool.drv")]
        public static extern int ScheduleJob(IntPtr hPrinter, int JobId);
        /// <summary>
        /// The byte[] buffer is marshalled as a pointer to its first element, and the records
        /// EnumJobs writes hold pointers back into it, which is why GetJobs pins it.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "EnumJobs", CharSet = CharSet.Unicode)]
        static extern int EnumJobsW(
            IntPtr hPrinter,int  FirstJob,int NoJobs,int Level, byte[] pJob,int cdBuf, ref int  pcbNeeded, ref int pcReturned);
        /// <summary>
        /// On a handle opened as "Queue,Job n" it returns the job's spooled bytes; pcRead receives
        /// the count copied, and 0 means no more data was available.
        /// </summary>
        [DllImport("winspool.drv")]
        static extern bool ReadPrinter(IntPtr hPrinter, IntPtr buffer, int buf, ref int pcRead);
        
        #endregion
        /// <summary>
        /// Filled by a successful GetPrinterInfo; a failed call leaves the previous value in place.
        /// </summary>
        public PRINTER_INFO_2 printerInfo;
        /// <summary>
        /// Holds boxed JOB_INFO_2 values; GetJobs appends to it without clearing, so a second call
        /// on the same instance adds to the entries from the first call.
        /// </summary>
        public ArrayList jobInfoList = new ArrayList();
        #region Methods
        /// <summary>
        /// Returns true only when both GetPrinter calls succeed and printerInfo has been filled; a
        /// failed OpenPrinter returns false without writing to the log.
        /// </summary>
        public bool GetPrinterInfo(string printerName)
        {
            bool bRtn = false;
            try
            {
                IntPtr hPrinter;
                PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
                defaults.pDatatype = IntPtr.Zero;
                defaults.pDevMode = IntPtr.Zero;
                defaults.DesiredAccess = PRINTER_ALL_ACCESS;
                if (OpenPrinter(printerName, out hPrinter, ref defaults))
                {
                    int cbNeeded;
                    IntPtr pPrinter = IntPtr.Zero;
                    try
                    {
                        // This call passes no buffer, so it only sets cbNeeded; if cbNeeded comes
                        // back as 0 no buffer is allocated and the method returns false.
                        GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out cbNeeded);
                        if (cbNeeded > 0)
                        {
                            pPrinter = Marshal.AllocHGlobal(cbNeeded);
                            int returncode;
                            if (GetPrinter(hPrinter, 2, pPrinter, cbNeeded, out returncode))
                            {
                                // The string fields are copied into managed strings here, so
                                // printerInfo stays valid after pPrinter is freed in finally.
                                printerInfo = (PRINTER_INFO_2)Marshal.PtrToStructure(pPrinter, typeof(PRINTER_INFO_2));
                                bRtn = true;
                            }
                        }
                        // The return inside try still runs finally, and FreeHGlobal on IntPtr.Zero
                        // does nothing, so the case where cbNeeded was 0 needs no extra check.
                        return bRtn;
                    }
                    finally
                    {
                        ClosePrinter(hPrinter);
                        Marshal.FreeHGlobal(pPrinter);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("GetPrinterInfo " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return bRtn;
        } // GetPrinterInfo
        /// <summary>
        /// Reads the queue's job count from PRINTER_INFO_2 and enumerates that many jobs with
        /// EnumJobs at level 2. Jobs whose owner matches userName ignoring case are appended to
        /// jobInfoList, and a null userName keeps every job. Returns true only when the second
        /// EnumJobs call succeeded, so a queue with no jobs gives false.
        /// </summary>
        public bool GetJobs(string printerName, string userName)
        {
            bool bRtn = false;
            try
            {
                IntPtr hPrinter;
                PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
                defaults.pDatatype = IntPtr.Zero;
                defaults.pDevMode = IntPtr.Zero;
                defaults.DesiredAccess = PRINTER_ALL_ACCESS;
                if (OpenPrinter(printerName, out hPrinter, ref defaults))
                {
                    // An empty buffer together with a size of 0 makes the first EnumJobs call only
                    // report the size it needs.
                    byte[] buffer = new byte[0];
                    IntPtr pPrinter = IntPtr.Zero;
                    PRINTER_INFO_2 p = new PRINTER_INFO_2();
                    JOB_INFO_2 pData = new JOB_INFO_2();
                    // Marshalled size of one record, used both as the copy length and as the
                    // stride through the EnumJobs buffer.
                    int cbData = System.Runtime.InteropServices.Marshal.SizeOf(pData);
                    IntPtr pJob = IntPtr.Zero;
                    // Scratch block one record long; each record is copied here so PtrToStructure
                    // can read it from unmanaged memory.
                    pJob = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                    GCHandle pinned = new GCHandle();
                    try
                    {
                        int cbNeeded;
                        GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out cbNeeded);
                        int ret;
                        if (cbNeeded > 0)
                        {
                            pPrinter = Marshal.AllocHGlobal(cbNeeded);
                            if (GetPrinter(hPrinter, 2, pPrinter, cbNeeded, out ret))
                            {
                                p = (PRINTER_INFO_2)Marshal.PtrToStructure(pPrinter, typeof(PRINTER_INFO_2));
                            }
                        }
                        // If GetPrinter failed, p keeps its default cJobs of 0 and no enumeration
                        // happens.
                        int totalJobs = (int)p.cJobs;
                        if (totalJobs > 0)
                        {
                            int jobsReturned = 0;
                            int enumResult = 0;
                            // Sizing call; the job count from cJobs is only a snapshot, and
                            // jobsReturned from the second call gives the number of records
                            // actually written.
                            EnumJobsW(
                                     hPrinter, 
                                     0, 
                                     totalJobs, 
                                     2, 
                                     buffer,
                                     0, 
                                     ref cbNeeded, 
                                     ref jobsReturned);
                            if (cbNeeded > 0)
                            {
                                // If jobs were added between the two calls the buffer can be too
                                // small, the second call returns 0, and nothing is added to the
                                // list.
                                buffer = new byte[cbNeeded];
                                // The records' string pointers point into the buffer itself, so
                                // it stays pinned until they have been read.
                                pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                                enumResult = EnumJobsW(
                                   hPrinter, 
                                   0, 
                                   totalJobs, 
                                   2, 
                                   buffer,
                                   cbNeeded, 
                                   ref cbNeeded, 
                                   ref jobsReturned);

                                if (enumResult > 0)
                                {
                                    // The last EnumJobs argument (pcReturned) lands in
                                    // jobsReturned, the number of jobs returned.
                                    for (int i = 0; i < jobsReturned; i++)
                                    {
                                        // EnumJobs packs the fixed-size JOB_INFO_2 records one
                                        // after another at the start of the buffer, with their
                                        // strings after them. Record i starts at i * cbData;
                                        // for example, at 0, 160, 320 if the struct were 160
                                        // bytes.
                                        System.Runtime.InteropServices.Marshal.Copy(buffer, i *cbData, pJob, cbData);
                                        // The LPWStr fields are read through pointers copied into
                                        // pJob that still point into the pinned buffer, so this
                                        // must happen before the pin is released in finally.
                                        pData = (JOB_INFO_2)Marshal.PtrToStructure(pJob, typeof(JOB_INFO_2));
                                        // Matching uses the current culture and ignores case; for
                                        // example userName "user1" keeps a job owned by "USER1".
                                        if ((userName == null) || (pData.pUserName.Equals(userName,
                                StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            jobInfoList.Add(pData);
                                        }
                                    }
                                    bRtn = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure part-way through returns false even though some jobs may
                        // already have been appended to jobInfoList.
                        Utils.ErrorLog("GetJobs (inside): " + ex.Message + Environment.NewLine + ex.StackTrace);
                        bRtn = false;
                    }
                    finally
                    {
                        // pinned is still a default GCHandle when the sizing call reported
                        // nothing, and Free on an unallocated handle throws, hence the check.
                        if (pinned.IsAllocated)
                        {
                            pinned.Free();
                        }
                        ClosePrinter(hPrinter);
                        Marshal.FreeHGlobal(pPrinter);
                        Marshal.FreeHGlobal(pJob);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("GetJobs " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return bRtn;
        } // GetJobs
        /// <summary>
        /// Copies a job's spooled data from SourcePrinter into a new job on DestPrinter.
        /// CreateSpoolFile saves the data to a temp file, AddJob on the destination supplies a
        /// spool path and a job id, and the file is copied to that path. The source job's
        /// JOB_INFO_2 is then applied and the new job is scheduled and resumed. The result is
        /// ScheduleJob's success.
        /// </summary>
        public bool MovePrintJob(
                                  string SourcePrinter,
                                  string DestPrinter,
                                  int JobID,
                                  bool DeleteAfterMove)
        {
            IntPtr hDestPrinter;
            IntPtr hSourcePrinter;
            PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
            defaults.pDatatype = IntPtr.Zero;
            defaults.pDevMode = IntPtr.Zero;
            defaults.DesiredAccess = PRINTER_ALL_ACCESS;
            bool bRtn = false;
            // The spool data is read before any handle is opened here; an empty string means the
            // read threw and the file is already gone.
            string tempFile = CreateSpoolFile(SourcePrinter, JobID);
            // Both conditions must hold; this source handle is used to read the job's properties
            // and, at the end, to delete the job.
            if (OpenPrinter(SourcePrinter, out hSourcePrinter, ref defaults) & tempFile.Length > 0) 
            {
                IntPtr pJob = IntPtr.Zero;
                IntPtr pDevMode = IntPtr.Zero;
                IntPtr pNewJob = IntPtr.Zero;
                JOB_INFO_2 pData = new JOB_INFO_2();
                int cbData = System.Runtime.InteropServices.Marshal.SizeOf(pData);
                IntPtr pJobBuffer = IntPtr.Zero;
                pJobBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                try
                {
                    int cbNeeded = 0;
                    // Sizing call with pJob still zero; cbNeeded stays 0 when the job does not
                    // exist, and the move is then skipped.
                    GetJobW(hSourcePrinter, JobID, 2, pJob, 0, ref cbNeeded);
                    if (cbNeeded > 0)
                    {
                        pJob = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbNeeded);
                        if (GetJobW(hSourcePrinter, JobID, 2, pJob, cbNeeded, ref cbNeeded) > 0)
                        {
                            pData = (JOB_INFO_2)Marshal.PtrToStructure(pJob, typeof(JOB_INFO_2));

                            // Receives ADDJOB_INFO_1, a path pointer plus a job id, and the path
                            // string itself; AddJob is asked again with the size it needs when
                            // they don't fit in these 100 bytes.
                            IntPtr pBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(100);
                            // The destination is opened with the same defaults, so it needs the
                            // same access as the source.
                            if (OpenPrinter(DestPrinter, out hDestPrinter, ref defaults))
                            {
                                ADDJOB_INFO_1 pAddInfo = new ADDJOB_INFO_1();
                        		int cbNeeded2 = 0;
                                // A 0 return with cbNeeded2 above 100 means the buffer was too
                                // small; the retry uses exactly the size AddJob reported.
                                int ret = AddJobW(hDestPrinter, 1, pBuffer, 100, ref cbNeeded2);
                                if (ret == 0 && cbNeeded2 > 100)
                                {
                                    Marshal.FreeHGlobal(pBuffer);
                                    pBuffer = Marshal.AllocHGlobal(cbNeeded2);
                                    ret = AddJobW(hDestPrinter, 1, pBuffer, cbNeeded2, ref cbNeeded2);
                                }
                                if (ret > 0)
                                {
                                    // lpPath becomes a managed string here, so the path stays
                                    // usable after pBuffer is freed.
                                    pAddInfo = (ADDJOB_INFO_1)Marshal.PtrToStructure(pBuffer, typeof(ADDJOB_INFO_1));
                                    
                                    // Overwrite is true, so a file already present at lpPath does
                                    // not make Copy throw.
                                    File.Copy(tempFile, pAddInfo.lpPath, true);
                                    
                                    // Passes the source's raw JOB_INFO_2 buffer at level 2 so the
                                    // new job takes on the source job's properties; a failure here
                                    // is followed only by GetLastError, and the move goes on.
                                    if (SetJobW(hDestPrinter, pAddInfo.JobID, 2, pJob, 0) == 0 )
                                    { 
                                        GetLastError();
                                    }
                                    // Scheduling has to come after the copy because the spooler
                                    // takes the file at lpPath as the complete job from this
                                    // point.
                                    bRtn = ScheduleJob(hDestPrinter, pAddInfo.JobID) != 0;
                                    // Resumes the new job; a failure here does not change the
                                    // result, which already reflects ScheduleJob.
                                    if (SetJobW(hDestPrinter, pAddInfo.JobID, 0, (IntPtr) 0, JOB_CONTROL_RESUME) == 0 )
                                    { 
                                        GetLastError();
                                    }


                                    Marshal.FreeHGlobal(pDevMode);
                                }
                                ClosePrinter(hDestPrinter);

                            }
                            // Freed whether or not the destination queue could be opened.
                            Marshal.FreeHGlobal(pBuffer);
                        }
                    }
                    // Runs only when the copy was scheduled on the destination, so a failed move
                    // keeps the source job.
                    if (DeleteAfterMove && bRtn)
                    {
                        SetJobW(hSourcePrinter, JobID, 0, (IntPtr) 0, JOB_CONTROL_DELETE);
                    }
                }
                catch (Exception ex)
                {
                    Utils.ErrorLog("MovePrintJob " + ex.Message + Environment.NewLine + ex.StackTrace);

                }
                finally
                {
                    ClosePrinter(hSourcePrinter);
                    // Removes the temp copy on every path that got past the source open, including
                    // exceptions.
                    File.Delete(tempFile);
                    Marshal.FreeHGlobal(pNewJob);
                    Marshal.FreeHGlobal(pJobBuffer);
                }
            }
            return bRtn;
        } // MovePrintJob
        
        /// <summary>
        /// Opens the job itself as "PrinterName,Job n" and copies its spooled data into a new temp
        /// file in BufSize chunks with ReadPrinter, returning the file's path. If that handle
        /// cannot be opened, the path of the still-empty temp file is returned. An exception during
        /// the read deletes the file and returns "".
        /// </summary>
        private string CreateSpoolFile(string PrinterName, int JobID)
        {
            string tempFile = Path.GetTempFileName();
            // For example, printer "Queue1" and job 17 give "Queue1,Job 17".
            string printerspec = PrinterName + ",Job " + JobID.ToString();
            IntPtr hPrinter;
            // DesiredAccess stays 0 here; the job handle is only read from.
            PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
            
            if (OpenPrinter(printerspec, out hPrinter, ref defaults))
            {
                // GetTempFileName has just created this file with 0 bytes, so Append starts
                // writing at its beginning.
                FileStream fs = new FileStream(tempFile, FileMode.Append, FileAccess.Write);
                BinaryWriter bw = new BinaryWriter(fs);
                IntPtr pPrinter = Marshal.AllocHGlobal(BufSize);
                try
                {
                    bool bRtn = true;
                    // Starting at 1 makes the loop run at least once; it stops when ReadPrinter
                    // fails or a pass ends with 0 bytes read.
                    int cbRead = 1;
                    while (bRtn & cbRead > 0)
                    {
                        cbRead = 0;
                        bRtn = ReadPrinter(hPrinter, pPrinter, BufSize, ref cbRead);
                        BUFFER buffer = new BUFFER();
                        buffer.data = new byte[BufSize];
                        // A zero read gets one retry after 500 ms before the data is taken as
                        // finished; if the retry also reads 0, the write below adds nothing and
                        // the loop ends.
                        if (cbRead == 0)
                        {
                            Thread.Sleep(500);
                            bRtn = ReadPrinter(hPrinter, pPrinter, BufSize, ref cbRead);
                        }
                        if (bRtn)
                        {
                            // The whole 16384-byte block is copied, but only the first cbRead
                            // bytes are written; a final read of 3000 bytes writes 3000 of them.
                            buffer = (BUFFER)Marshal.PtrToStructure(pPrinter, typeof(BUFFER));
                            bw.Write(buffer.data, 0, cbRead);
                        }
                    }
                }
                catch
                {
                    File.Delete(tempFile);
                   tempFile = "";
                }
                finally
                {
                    // Closing the writer also closes the FileStream, so all data is flushed to
                    // disk before the caller copies the file.
                    bw.Close();
                    ClosePrinter(hPrinter);
                    Marshal.FreeHGlobal(pPrinter);
                }
            }
            return tempFile;
        } // CreateSpoolFile
        
        /// <summary>
        /// Sends the file raw over TCP port 9100 to Printer, an address as is or else the first
        /// address DNS returns for the name. The socket is IPv4 only, so an IPv6 address makes
        /// Connect throw, which is logged and returns false.
        /// </summary>
        private bool PrintFile(string FileName, string Printer)
        {
            bool bRtn = false;
            try
            {
                IPAddress address;
                IPEndPoint RemoteEndPoint = new IPEndPoint(IPAddress.TryParse(Printer, out address) ? address : Dns.GetHostEntry(Printer).AddressList[0], 9100);
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(RemoteEndPoint);
                // Mono's SendFile now and then hangs in its native call with nothing sent; Send of
                // the file's bytes sends the same data.
                socket.Send(File.ReadAllBytes(FileName));
                // Shutdown signals the end of the data to the printer before the socket is
                // released.
                socket.Shutdown(SocketShutdown.Both); 
                socket.Close();
                bRtn = true;
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("PrintFile " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return bRtn;
        } // PrintFile

        /// <summary>
        /// JobList holds job ids separated by '*'; empty entries are dropped and non-numeric ones
        /// skipped, so "12**x*30" prints jobs 12 and 30. Each job is handled on its own, and
        /// PrintJob's results are not collected.
        /// </summary>
        public void PrintJobs(string QueueName, string Printer, string JobList, bool DeleteAfterPrint)
        {
            try
            {
                string[] strJobs = JobList.Split(new char[] {'*'}, StringSplitOptions.RemoveEmptyEntries);
                int JobID = 0;
                foreach (string t in strJobs)
                {
                    JobID = 0;
                    if (Int32.TryParse(t, out JobID))
                    {
                        PrintJob(QueueName, Printer, JobID, DeleteAfterPrint);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("PrintJobs " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        } // PrintJobs

        /// <summary>
        /// Sends job JobID of QueueName raw to Printer by reading its spool file straight from the
        /// spooler's directory. It then logs the job and, if DeleteAfterPrint is set, deletes it
        /// from the queue. The process needs read access to that directory, and the method relies
        /// on the file being named after the job id. Returns true once the file has been sent,
        /// whatever happens in logging or deletion.
        /// </summary>
        public bool PrintJob(string QueueName, string Printer, int JobID, bool DeleteAfterPrint)
        {
            bool bRtn = false;
            try
            {
                PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
                defaults.pDatatype = IntPtr.Zero;
                defaults.pDevMode = IntPtr.Zero;
                defaults.DesiredAccess = PRINTER_ALL_ACCESS;

                IntPtr hPrinter;
                // OpenSubKey returns null when the key is missing, and the GetValue call then
                // throws, which the outer catch logs.
                string spoolDir = Microsoft.Win32.Registry.LocalMachine
                    .OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers")
                    .GetValue("DefaultSpoolDirectory").ToString();
                // The id is padded to five digits: job 42 becomes "00042.spl", while 123456 stays
                // "123456.spl".
                spoolDir = Path.Combine(spoolDir, JobID.ToString().PadLeft(5, '0') + ".spl");

                if (OpenPrinter(QueueName, out hPrinter, ref defaults) & spoolDir.Length > 0)
                {
                    IntPtr pJob = IntPtr.Zero;
                    IntPtr pNewJob = IntPtr.Zero;
                    JOB_INFO_2 pData = new JOB_INFO_2();
                    int cbData = System.Runtime.InteropServices.Marshal.SizeOf(pData);
                    IntPtr pJobBuffer = IntPtr.Zero;
                    pJobBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                    try
                    {
                        int cbNeeded = 0;
                        // GetJob confirms that the job is still queued and supplies its details
                        // for the log; if it is gone, cbNeeded stays 0 and nothing is sent or
                        // logged.
                        GetJobW(hPrinter, JobID, 2, pJob, 0, ref cbNeeded);
                        if (cbNeeded > 0)
                        {
                            pJob = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbNeeded);
                            if (GetJobW(hPrinter, JobID, 2, pJob, cbNeeded, ref cbNeeded) > 0)
                            {
                                pData = (JOB_INFO_2) Marshal.PtrToStructure(pJob, typeof (JOB_INFO_2));
                                if (PrintFile(spoolDir,Printer))
                                {
                                    bRtn = true;
                                    // Both values reach LogJobDetails's branch that looks up the
                                    // destination device by Printer before writing the record.
                                    int ActionType = 0;
                                    if (DeleteAfterPrint)
                                    {
                                        ActionType = 4;
                                    }
                                    else
                                    {
                                        ActionType = 3;
                                    }
                                    // Printer is passed as DestPrinter and compared with
                                    // Devices.IPAddress, so a host name finds no row and the
                                    // record is written with an empty name and MAC.
                                    LogJobDetails(pData, QueueName, Printer, ActionType, pData.Submitted);

                                }
                                else
                                {
                                    Utils.ErrorLog("PrintJob Error");
                                }
                            }
                            else
                            { 
                                Utils.ErrorLog("PrintJob : Error retrieving info for job " + JobID.ToString() + " on printer " + QueueName);
                            }
                        }

                        // Runs only when the job was sent, so a job that could not be printed
                        // stays held.
                        if (DeleteAfterPrint && bRtn)
                        {
                            SetJobW(hPrinter, JobID, 0, (IntPtr)0, JOB_CONTROL_DELETE);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.ErrorLog("PrintJob " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    finally
                    {
                        ClosePrinter(hPrinter);
                        Marshal.FreeHGlobal(pNewJob);
                        Marshal.FreeHGlobal(pJobBuffer);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("PrintJobs " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return bRtn;
        } // PrintJob

        /// <summary>
        /// Parses JobList with the same '*' rules as PrintJobs and passes ActionType through to
        /// each DeleteJob, ignoring their results.
        /// </summary>
        public void DeleteJobs(string QueueName, string Printer, string JobList, int ActionType)
        {
            try
            {
                string[] strJobs = JobList.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                int JobID = 0;
                foreach (string t in strJobs)
                {
                    JobID = 0;
                    if (Int32.TryParse(t, out JobID))
                    {
                        DeleteJob(QueueName, Printer, JobID, ActionType);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("PrintJob " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Reads the job's details and then deletes it with SetJob JOB_CONTROL_DELETE; returns true
        /// only when SetJob succeeded. A job that cannot be found is neither deleted nor logged.
        /// </summary>
        public bool DeleteJob(string QueueName, string Printer, int JobID, int ActionType)
        {
            PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
            defaults.pDatatype = IntPtr.Zero;
            defaults.pDevMode = IntPtr.Zero;
            defaults.DesiredAccess = PRINTER_ALL_ACCESS;
            bool bRtn = false;

            IntPtr hPrinter;
            if (OpenPrinter(QueueName, out hPrinter, ref defaults))
            {
                IntPtr pJob = IntPtr.Zero;
                IntPtr pNewJob = IntPtr.Zero;
                JOB_INFO_2 pData = new JOB_INFO_2();
                int cbData = System.Runtime.InteropServices.Marshal.SizeOf(pData);
                IntPtr pJobBuffer = IntPtr.Zero;
                pJobBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                try
                {
                    int cbNeeded = 0;
                    GetJobW(hPrinter, JobID, 2, pJob, 0, ref cbNeeded);
                    if (cbNeeded > 0)
                    {
                        pJob = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbNeeded);
                        if (GetJobW(hPrinter, JobID, 2, pJob, cbNeeded, ref cbNeeded) > 0) 
                        {
                            pData = (JOB_INFO_2)Marshal.PtrToStructure(pJob, typeof(JOB_INFO_2));
                            // The log entry is written even if the job remains; the result says
                            // whether it was deleted.
                            bRtn = SetJobW(hPrinter, JobID, 0, (IntPtr)0, JOB_CONTROL_DELETE) != 0;
                            // DestPrinter is ""; for ActionType values other than 1, 2 and 5 the
                            // device lookup then matches only rows whose IPAddress is empty.
                            LogJobDetails(pData, QueueName, "", ActionType, pData.Submitted);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.ErrorLog("DeleteJob " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
                finally
                {
                    ClosePrinter(hPrinter);
                    Marshal.FreeHGlobal(pNewJob);
                    Marshal.FreeHGlobal(pJobBuffer);
                }
            }
            return bRtn;
        } // DeleteJob

        /// <summary>
        /// Writes one job record through Utils.LogJob. For ActionType 1, 2 or 5 the record is
        /// written with an empty printer name and MAC. For any other value it first reads Name and
        /// MACAddress from the first Devices row whose IPAddress equals DestPrinter, and leaves
        /// both empty if no row matches. Errors inside are logged, not thrown.
        /// </summary>
        private void LogJobDetails(PrintAPI.JOB_INFO_2 jobInfo, 
                                   string QueueName, string DestPrinter, int ActionType, 
                                   SYSTEMTIME Submitted)
        {
            // This lookup sits outside the try, so a missing connection string throws to the
            // caller; the callers here make the call inside their own try blocks.
            string DBConn = System.Configuration.ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            System.Data.SqlClient.SqlConnection SQLDB = new System.Data.SqlClient.SqlConnection(DBConn);
            try
            {
                string printerName = "";
                string printerMAC = "";
                System.Data.SqlClient.SqlDataReader APIReader = null;
                System.Data.SqlClient.SqlCommand cmdAPIReader = new System.Data.SqlClient.SqlCommand(
                            "SELECT Name,MACAddress FROM Devices Where IPAddress=@DestPrinter", SQLDB);
                cmdAPIReader.Parameters.Add("@DestPrinter", System.Data.SqlDbType.NVarChar).Value = DestPrinter;
                // The non-short-circuit | evaluates all three comparisons, and the result is the
                // same as with ||.
                if ((ActionType == 1) |
                    (ActionType == 2) |
                    (ActionType == 5))
                {
                    Utils.LogJob(jobInfo.pDocument, jobInfo.pUserName, QueueName, "", jobInfo.pMachineName,
                       Convert.ToInt32(jobInfo.TotalPages), Convert.ToInt32(jobInfo.Size), ActionType, "", "", DBConn);
                }
                else
                {
                    // using disposes SQLDB at the end of the block; the Close in finally can
                    // safely be called on a connection that is already closed.
                    using (SQLDB)
                    {
                        SQLDB.Open();
                        APIReader = cmdAPIReader.ExecuteReader();
                        if (APIReader.Read())
                        {
                            printerName = APIReader[0].ToString();
                            printerMAC = APIReader[1].ToString();
                        }
                        APIReader.Close();
                    }
                    Utils.LogJob(jobInfo.pDocument, jobInfo.pUserName, QueueName, "", jobInfo.pMachineName,
                        Convert.ToInt32(jobInfo.TotalPages), Convert.ToInt32(jobInfo.Size), ActionType, printerName, printerMAC, DBConn);
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("LogJobDetails: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                SQLDB.Close();
            }
        } // LogJobDetails

        /// <summary>
        /// Adds one to the user's JobsPrinted and sets LastPrintDate to local time now, then adds
        /// pages to PagesPrinted. Each change is a separate read followed by an update on one open
        /// connection, and a null username is matched as "".
        /// </summary>
        private void UpdateDatabase(string username, uint pages)
        {
            try
            {
                string connStr = System.Configuration.ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
                System.Data.SqlClient.SqlConnection SQLDB = new System.Data.SqlClient.SqlConnection(connStr);
                System.Data.SqlClient.SqlCommand cmDB1 = new System.Data.SqlClient.SqlCommand("SELECT JobsPrinted FROM Users Where UserName=@UserName", SQLDB);
                cmDB1.Parameters.Add("@UserName", System.Data.SqlDbType.NVarChar).Value = username ?? "";
                SQLDB.Open();
                object iNBR = cmDB1.ExecuteScalar();
                if (iNBR != null)
                {
                    // A NULL column comes back as DBNull, whose ToString is "", so Parse throws
                    // FormatException and the catch logs it.
                    Int32 job = Int32.Parse(iNBR.ToString());
                    job = job + 1;
                    System.Data.SqlClient.SqlCommand UpdateDB = new System.Data.SqlClient.SqlCommand("Update Users Set JobsPrinted=@JobsPrinted,LastPrintDate=@LastPrintDate Where UserName=@UserName", SQLDB);
                    UpdateDB.Parameters.Add("@JobsPrinted", System.Data.SqlDbType.Int).Value = job;
                    UpdateDB.Parameters.Add("@LastPrintDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    UpdateDB.Parameters.Add("@UserName", System.Data.SqlDbType.NVarChar).Value = username;
                    UpdateDB.ExecuteNonQuery();
                }
                System.Data.SqlClient.SqlCommand cmDB2 = new System.Data.SqlClient.SqlCommand("SELECT PagesPrinted FROM Users Where UserName=@UserName", SQLDB);
                cmDB2.Parameters.Add("@UserName", System.Data.SqlDbType.NVarChar).Value = username ?? "";
                object rtnPages = cmDB2.ExecuteScalar();
                // This update depends on the first query's result, so it runs only when the user
                // row existed at the first read.
                if (iNBR != null)
                {
                    Int32 printedPages = Int32.Parse(rtnPages.ToString());
                    printedPages = printedPages + (Int32)pages;
                    System.Data.SqlClient.SqlCommand UpdateDB = new System.Data.SqlClient.SqlCommand("Update Users Set PagesPrinted=@PagesPrinted Where UserName=@UserName", SQLDB);
                    UpdateDB.Parameters.Add("@PagesPrinted", System.Data.SqlDbType.Int).Value = printedPages;
                    UpdateDB.Parameters.Add("@UserName", System.Data.SqlDbType.NVarChar).Value = username ?? "";
                    UpdateDB.ExecuteNonQuery();
                }
                SQLDB.Close();
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("UpdateDatabase: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        } // UpdateDatabase


        #endregion
    }
}
