/*
 * Turns a completed multifunction-printer job report into click counts for one account, in the
 * record type the accounting layer uses. The constructor keeps the job-completed details and the
 * user credentials, and the read-only properties read from the job results on each call instead of
 * caching them. ExtractClickCounts builds a count record for the parsed account id and passes it
 * to GetClicks. GetClicks takes the paper-out list from one of four result types and hands each
 * paper entry to RecordFromResourcePaperType. That method filters the entry with
 * CountThisPaperType, picks a counter group from the job-mode name with JobModeToCounter, and adds
 * the entry's sheet count to the counter that matches its color-mode value.
 */
using System;
using System.Collections.Generic;
using ValdaRex.MFPWebService;
using System.Diagnostics;

namespace ValdaRex {
    public class OsaClickExtractor {
        /// <summary>
        /// Both arguments are stored as given, with no null checks. The properties and
        /// ExtractClickCounts dereference them later, so a null argument surfaces as an exception
        /// at first use, not here.
        /// </summary>
        public OsaClickExtractor(DETAILS_ON_JOB_COMPLETED_TYPE jcd, CREDENTIALS_BASE_TYPE userinfo) {
            _jobCompletedDetails = jcd;
            _userinfo = userinfo;
        }

        /// <summary>
        /// Job report that all counting reads from. Its JobResults must be one of the four result
        /// types GetClicks handles, or extraction throws.
        /// </summary>
        private DETAILS_ON_JOB_COMPLETED_TYPE _jobCompletedDetails;
        public DETAILS_ON_JOB_COMPLETED_TYPE jobdetails { get { return _jobCompletedDetails; } }

        /// <summary>
        /// Reads through JobResults on every call, so it returns whatever the held details object
        /// holds at that moment.
        /// </summary>
        public DEVICE_INFO_TYPE deviceinfo {
            get {
                JOB_RESULTS_BASE_TYPE jo = _jobCompletedDetails.JobResults;
                return jo.deviceinfo;
            }
        }

        /// <summary>
        /// Credentials whose accountid string is read and written through accountId.
        /// </summary>
        private CREDENTIALS_BASE_TYPE _userinfo;
        public CREDENTIALS_BASE_TYPE userinfo { get { return _userinfo; } }

        /// <summary>
        /// Job mode whose sysname drives JobModeToCounter. Like deviceinfo, it is read through
        /// JobResults on each call.
        /// </summary>
        public JOB_MODE_TYPE jobmode {
            get {
                JOB_RESULTS_BASE_TYPE jo = _jobCompletedDetails.JobResults;
                return jo.jobmode;
            }
        }

        // Success and Error were not enough...
        public E_JOB_STATUS_TYPE status {
            get {
                JOB_RESULTS_BASE_TYPE jo = _jobCompletedDetails.JobResults;
                return jo.jobstatus.status;
            }
        }

        /// <summary>
        /// The account id is stored as a string in the credentials. The getter parses it with
        /// UInt32.Parse, which throws for a null, non-numeric, negative or out-of-range value. The
        /// setter writes the decimal text back, so setting 42 stores "42".
        /// </summary>
        public UInt32 accountId {
            get { return UInt32.Parse( _userinfo.accountid ); }
            set { _userinfo.accountid = value.ToString();  }
        }

        /// <summary>
        /// True only when the job status is ERROR and at least one entry in the error list carries
        /// OSA_LIMITS_REACHED. The loop stops at the first such entry. Any other status, including
        /// CANCELED, returns false without reading the status details.
        /// </summary>
        public bool limitsViolation {
            get {
                bool rval = false;
                JOB_RESULTS_BASE_TYPE jo = _jobCompletedDetails.JobResults;
                if( jo.jobstatus.status == E_JOB_STATUS_TYPE.ERROR ) {
                    // With ERROR status, the details object is read as the error-details type, and
                    // its errorList is scanned.
                    JOB_STATUS_DETAILS_ERROR_TYPE jod = (JOB_STATUS_DETAILS_ERROR_TYPE)jo.jobstatus.details;
                    ERROR_TYPE[] er = jod.errorList;
                    foreach( var e in er ) {
                        if( e.code == E_OSA_ERROR_MAINCODE_TYPE.OSA_LIMITS_REACHED ) {
                            rval = true;
                            break;
                        }
                    }
                }
                return rval;
            }
        }

        /// <summary>
        /// Counter group a job falls into. Each value except NOT_TRACKED selects a set of click
        /// fields in RecordFromResourcePaperType. NOT_TRACKED has no case there, so papers from
        /// such jobs add nothing.
        /// </summary>
        private enum E_OSA_COUNTER {
            COPY,
            PRINT,
            LIST_PRINT,
            SCAN,
            FAX_SEND,
            FAX2_SEND,
            IFAX_SEND,
            DOCFILING,
            SCAN_TO_HDD,
            NOT_TRACKED
        }

        /// <summary>
        /// Creates a fresh count record and stamps it with the parsed account id, so a bad
        /// accountid throws before any counting starts. It then adds every paper-out entry into the
        /// record. Example: a JOB_MODE_COPIER job with one paper entry that holds color-mode
        /// FULL-COLOR, a papersize, a copiescount and sheetcount "3" yields lCopyFc increased by 3.
        /// </summary>
        public AcctDALC.DALC_ACCT_CLICKCNTS ExtractClickCounts() {
            AcctDALC.DALC_ACCT_CLICKCNTS clicks = new AcctDALC.DALC_ACCT_CLICKCNTS();
            clicks.uiAccountNb = accountId;

            // GetClicks adds onto the record's current values, so counting starts from whatever
            // the new instance holds.
            GetClicks( ref clicks);
            return clicks;
        }

        /// <summary>
        /// The record is passed by ref, so additions reach the caller's instance whether the record
        /// type is a class or a struct.
        /// </summary>
        private void GetClicks( ref AcctDALC.DALC_ACCT_CLICKCNTS clicks ) {
            RESOURCE_PAPER_TYPE[] paperOut = null;

            // Only copy, print, scan and document-filing results are handled, and each exposes its
            // paper-out list through resources.paperout. Any other result type reaches the throw,
            // and so does a null JobResults, because "is" is false for null.
            if( _jobCompletedDetails.JobResults is JOB_RESULTS_COPY_TYPE ) {
                JOB_RESULTS_COPY_TYPE jo = (JOB_RESULTS_COPY_TYPE)_jobCompletedDetails.JobResults;
                paperOut = jo.resources.paperout;
            } else if( _jobCompletedDetails.JobResults is JOB_RESULTS_PRINT_TYPE ) {
                JOB_RESULTS_PRINT_TYPE jo = (JOB_RESULTS_PRINT_TYPE)_jobCompletedDetails.JobResults;
                paperOut = jo.resources.paperout;
            } else if( _jobCompletedDetails.JobResults is JOB_RESULTS_SCAN_TYPE ) {
                JOB_RESULTS_SCAN_TYPE jo = (JOB_RESULTS_SCAN_TYPE)_jobCompletedDetails.JobResults;
                paperOut = jo.resources.paperout;
            } else if( _jobCompletedDetails.JobResults is JOB_RESULTS_DOCFILING_TYPE ) {
                JOB_RESULTS_DOCFILING_TYPE jo = (JOB_RESULTS_DOCFILING_TYPE)_jobCompletedDetails.JobResults;
                paperOut = jo.resources.paperout;
            } else {
                throw new Exception( "Unexpected job results type" );
            }
            // A null paper-out list records nothing and leaves the record unchanged. A non-null
            // list is processed entry by entry, in order.
            if( paperOut != null ) {
                foreach( var paper in paperOut ) {
                    RecordFromResourcePaperType( ref clicks, paper );
                }
            }
        }

        /// <summary>
        /// Adds one paper entry's sheet count to the counter chosen by the job mode and the color
        /// value. The job mode is resolved once per entry, before the filter runs, so an
        /// unrecognized mode is traced even for entries the filter rejects.
        /// </summary>
        private void RecordFromResourcePaperType( ref AcctDALC.DALC_ACCT_CLICKCNTS clicks, RESOURCE_PAPER_TYPE pt ) {
            E_OSA_COUNTER eCounter = JobModeToCounter();
            if( !CountThisPaperType( pt ) ) {
                return;
            }
            // Iteration ends at the first null property entry, so properties after a null are not
            // examined. Each color-mode property adds the sheet count again, so an entry that
            // lists color-mode twice is counted twice.
            System.Collections.IEnumerator enumerator = pt.property.GetEnumerator();
            while( enumerator.MoveNext() && enumerator.Current != null ) {
                PROPERTY_SET_TYPE prop = (PROPERTY_SET_TYPE)enumerator.Current;
                // color-mode is a better value to use than papersize
                if( prop.sysname != "color-mode" ) {
                    continue;
                }
                // xscjp:xsp2 は数字.数字以外だった場合コンバートできず例外が発生する
                // 単面の場合はsheetcountは0となるらしいので、値が無かったら無視する
                if( pt.sheetcount == null ) {
                    // Returning here ends the whole entry, not just this property. Because
                    // sheetcount belongs to the entry, any later property would hit the same check
                    // anyway.
                    return;
                }
                // The sheet count is what gets added, not copiescount, and it is widened from int
                // into the long counters. Example: sheetcount "12" adds 12 to the selected field.
                long newCount = System.Convert.ToInt32( pt.sheetcount );
                // Each counter group knows only certain color values. A value outside its cases,
                // or any value under NOT_TRACKED, falls through and is dropped. Color strings are
                // compared exactly, so a difference in case also drops the count.
                switch( eCounter ) {
                    case E_OSA_COUNTER.PRINT:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lPrintMono += newCount;
                                break;

                            case "SINGLE-COLOR":
                                clicks.lPrintSingle += newCount;
                                break;

                            case "DUAL-COLOR":
                                clicks.lPrintDual += newCount;
                                break;

                            case "TRIPLE-COLOR":
                                clicks.lPrintTriple += newCount;
                                break;

                            case "FULL-COLOR":
                                clicks.lPrintFc += newCount;
                                break;

                            default:
                                break;
                        }
                        break;

                    // Copy jobs keep four color values; TRIPLE-COLOR, which print jobs count, is
                    // not among them.
                    case E_OSA_COUNTER.COPY:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lCopyMono += newCount;
                                break;

                            case "FULL-COLOR":
                                clicks.lCopyFc += newCount;
                                break;

                            case "DUAL-COLOR":
                                clicks.lCopyDc += newCount;
                                break;

                            case "SINGLE-COLOR":
                                clicks.lCopySc += newCount;
                                break;

                            default:
                                break;
                        }
                        break;

                    // Scan jobs land in the image-send counters, and only MONOCHROME and
                    // FULL-COLOR are kept.
                    case E_OSA_COUNTER.SCAN:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lImgSndMono += newCount;
                                break;

                            case "FULL-COLOR":
                                clicks.lImgSndFc += newCount;
                                break;

                            default:
                                break;
                        }
                        break;

                    case E_OSA_COUNTER.DOCFILING:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lDocFilingMono += newCount;
                                break;

                            case "FULL-COLOR":
                                clicks.lDocFilingFc += newCount;
                                break;

                            case "DUAL-COLOR":
                                clicks.lDocFilingDc += newCount;
                                break;

                            default:
                                break;
                        }
                        break;

                    case E_OSA_COUNTER.LIST_PRINT:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lListPrintMono += newCount;
                                break;

                            case "FULL-COLOR":
                                clicks.lListPrintFc += newCount;
                                break;

                            default:
                                break;

                        }
                        break;

                    // The three fax groups keep only MONOCHROME; any other color value adds
                    // nothing.
                    case E_OSA_COUNTER.FAX_SEND:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lFaxSendMono += newCount;
                                break;
                        }
                        break;

                    case E_OSA_COUNTER.FAX2_SEND:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lFax2SendMono += newCount;
                                break;
                        }
                        break;

                    case E_OSA_COUNTER.IFAX_SEND:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lIFaxSendMono += newCount;
                                break;
                        }
                        break;

                    // Scan-to-HDD keeps MONOCHROME, FULL-COLOR and DUAL-COLOR in its own fields,
                    // apart from the image-send counters.
                    case E_OSA_COUNTER.SCAN_TO_HDD:
                        switch( prop.Value ) {
                            case "MONOCHROME":
                                clicks.lScanToHddMono += newCount;
                                break;

                            case "FULL-COLOR":
                                clicks.lScanToHddFc += newCount;
                                break;

                            case "DUAL-COLOR":
                                clicks.lScanToHddDual += newCount;
                                break;

                            default:
                                break;
                        }
                        break;
                }
            }
        }

        // OSAではxjaを使用していないが、環境によってxjaの記録されているジョブが抽出される場合がある
        //    通常使用しないpapersizeでxjaのジョブを抽出して印刷枚数を記録する必要は無いのでパスする
        // 片面の場合にsheetcountの値が0となるらしいので、考慮
        private bool CountThisPaperType( RESOURCE_PAPER_TYPE pt ) {
            // Accepts an entry in two cases: it has color-mode, papersize and a non-empty
            // copiescount; or it has color-mode and no papersize. Example: color-mode plus
            // papersize without copiescount is rejected, while color-mode alone is accepted
            // whatever copiescount holds. An entry without color-mode is always rejected.
            bool hasPaperSize = false;
            bool hasColorMode = false;
            bool hasCopiesCount = false;

            // A null property list rejects the entry. An empty list leaves every flag false, so
            // the entry is rejected further down.
            if( pt.property == null ) {
                return false;
            }

            if( pt.property.Length > 0 ) {
                System.Collections.IEnumerator enumerator = pt.property.GetEnumerator();
                if( enumerator == null ) {
                    return false;
                }
                // As in RecordFromResourcePaperType, the scan stops at the first null property, so
                // flags that only later properties would set are missed.
                while( enumerator.MoveNext() && enumerator.Current != null ) {
                    PROPERTY_SET_TYPE prop = (PROPERTY_SET_TYPE)enumerator.Current;
                    if( prop.sysname == "papersize" ) {
                        hasPaperSize = true;
                    }
                    if( prop.sysname == "color-mode" ) {
                        hasColorMode = true;
                    }
                }
                // copiescount is checked only when at least one property exists. Being non-null
                // and non-empty is enough; its content is not parsed.
                if( pt.copiescount != null && pt.copiescount.Length > 0 ) {
                        hasCopiesCount = true;
                }
            }

            if( hasColorMode && hasPaperSize && hasCopiesCount ) {
                return true;
            }

            if( hasColorMode && !hasPaperSize ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the job-mode sysname to a counter group by exact string match. JOB_MODE_PRINT and
        /// the direct-print variants go to PRINT, reprint goes to DOCFILING, and scan, metadata and
        /// TWAIN sends go to SCAN. Internet-fax and direct-SMTP sends go to IFAX_SEND, and fax
        /// sends and polling go to FAX_SEND or FAX2_SEND according to the 2 suffix. Receive, relay,
        /// transfer and similar modes stay NOT_TRACKED.
        /// </summary>
        private E_OSA_COUNTER JobModeToCounter() {
            // Starts as NOT_TRACKED, so modes listed without a counter and unknown modes both end
            // up adding nothing.
            E_OSA_COUNTER rval = E_OSA_COUNTER.NOT_TRACKED;
            JOB_MODE_TYPE jm = jobmode;

            switch( jm.sysname ) {
                case "JOB_MODE_COPIER":
                    rval = E_OSA_COUNTER.COPY;
                    break;
                case "JOB_MODE_PRINT":
                    rval = E_OSA_COUNTER.PRINT;
                    break;
                case "JOB_MODE_DIRECT_PRINT_EMAIL":
                    rval = E_OSA_COUNTER.PRINT;
                    break;
                case "JOB_MODE_DIRECT_PRINT_WEB":
                    rval = E_OSA_COUNTER.PRINT;
                    break;
                case "JOB_MODE_DIRECT_PRINT_FTP":
                    rval = E_OSA_COUNTER.PRINT;
                    break;
                case "JOB_MODE_DIRECT_PRINT_USB":
                    rval = E_OSA_COUNTER.PRINT;
                    break;
                case "JOB_MODE_DIRECT_PRINT_SMB":
                    rval = E_OSA_COUNTER.PRINT;
                    break;
                case "JOB_MODE_REPRINT":
                    rval = E_OSA_COUNTER.DOCFILING;
                    break;
                case "JOB_MODE_LIST_PRINT":
                    rval = E_OSA_COUNTER.LIST_PRINT;
                    break;
                case "JOB_MODE_INTERNET_FAX_RECEIVE":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_INTERNET_FAX_PRINT":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_FAX_RECEIVE":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_FAX_RECEIVE2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_FAX_PRINT":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_FAX_PRINT2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_DIRECT_SMTP_RECEIVE":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_DIRECT_SMTP_PRINT":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_POLLING_MODE":
                    rval = E_OSA_COUNTER.FAX_SEND;
                    break;
                case "JOB_MODE_POLLING_MODE2":
                    rval = E_OSA_COUNTER.FAX2_SEND;
                    break;
                case "JOB_MODE_POLLING_PRINT":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_POLLING_PRINT2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_MULTI_POLLING":
                    rval = E_OSA_COUNTER.FAX_SEND;
                    break;
                case "JOB_MODE_MULTI_POLLING_PRINT":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_MULTI_POLLING_PRINT2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_FTP_SEND":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_E_MAIL_SEND":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_E_MAIL_FTP_SEND":
                    // The combined e-mail and FTP send is not counted, unlike the separate FTP and
                    // e-mail sends above.
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_SCAN_TO_DESKTOP":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_SCAN_TO_SMB":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_SCAN_TO_USB":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_SCAN_TO_HTTP":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_META_E_MAIL":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_META_FTP":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_META_DESKTOP":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_META_SMB":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_TWAIN_PRE_SCAN":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_TWAIN":
                    rval = E_OSA_COUNTER.SCAN;
                    break;
                case "JOB_MODE_INTERNET_FAX_SEND":
                    rval = E_OSA_COUNTER.IFAX_SEND;
                    break;
                case "JOB_MODE_PC_I_FAX_SEND":
                    rval = E_OSA_COUNTER.IFAX_SEND;
                    break;
                case "JOB_MODE_DIRECT_SMTP_SEND":
                    rval = E_OSA_COUNTER.IFAX_SEND;
                    break;
                case "JOB_MODE_PC_DIRECT_SMTP_SEND":
                    rval = E_OSA_COUNTER.IFAX_SEND;
                    break;
                case "JOB_MODE_FAX_SEND":
                    rval = E_OSA_COUNTER.FAX_SEND;
                    break;
                case "JOB_MODE_FAX_SEND2":
                    rval = E_OSA_COUNTER.FAX2_SEND;
                    break;
                case "JOB_MODE_PC_FAX_SEND":
                    rval = E_OSA_COUNTER.FAX_SEND;
                    break;
                case "JOB_MODE_PC_FAX_SEND2":
                    rval = E_OSA_COUNTER.FAX2_SEND;
                    break;
                case "JOB_MODE_BROADCAST":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_RESEND":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_TRF_FAX":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_TRF_FAX2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_TRF_I_FAX":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_TRF_DIRECT_SMTP":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_RELAY_FAX":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_RELAY_FAX2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_RELAY_I_FAX":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_RELAY_DIRECT_SMTP":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_RELAY_E_MAIL":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_SCAN_TO_MEMBOX":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_AUTOTRF_E_MAIL":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_AUTOTRF_FTP":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_AUTOTRF_DESKTOP":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_AUTOTRF_SMB":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_ADMINTRF_E_MAIL":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_ADMINTRF_FTP":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_ADMINTRF_DESKTOP":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_ADMINTRF_SMB":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_REMOTE_POLLING":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_REMOTE_POLLING2":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_LOST_JOB":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_UNKNOWN":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                case "JOB_MODE_JMODE_NON":
                    rval = E_OSA_COUNTER.NOT_TRACKED;
                    break;
                // Scan-to-HDD has its own group, separate from SCAN.
                case "JOB_MODE_SCAN_TO_HDD":
                    rval = E_OSA_COUNTER.SCAN_TO_HDD;
                    break;

                // A name with no matching case lands here, and so does a null sysname. It is
                // written to the trace output and the mode stays NOT_TRACKED, so that job's pages
                // are not counted.
                default:
                    string str = $"Job Mode {jm.sysname} is not recognized, resulting in lost counts!!!";
                    Trace.WriteLine( str);
                    break;
            }
            return rval;
        }
    }
}
