/*
 * Stand-in for the Windows print spooler (winspool.drv) and for kernel32's GetLastError, as
 * SupportFunctions.PrintAPI calls them; Mono's dllmap in SupportFunctions.dll.config
 * points both at this library (libwinspool.so). As libcups.so.2 it also lists the queues to
 * Mono's System.Drawing (the end of this file).
 *
 * The spool folder is $PRINTRELEASE_SPOOL (default /var/spool/printrelease), the folder the
 * install also writes to the registry as DefaultSpoolDirectory. A queue exists when the
 * sub-folder of that name exists. A job's data is NNNNN.spl in the spool folder itself (where
 * PrintAPI reads it); its JOB_INFO_2 fields are kept in QUEUE/NNNNN.shd as key=value lines.
 * Job ids come from the counter file "nextjob" and are never reused.
 *
 * Entry names are the ones Mono binds on Linux: OpenPrinter (CharSet.Auto is UTF-8 here),
 * the W entries for CharSet.Unicode, plain names otherwise. Record strings are UTF-16.
 */
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t WCHAR;

typedef struct
{
    int16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct
{
    uint32_t JobId;
    WCHAR *pPrinterName, *pMachineName, *pUserName, *pDocument, *pNotifyName, *pDatatype,
          *pPrintProcessor, *pParameters, *pDriverName;
    void *pDevMode;
    WCHAR *pStatus;
    void *pSecurityDescriptor;
    uint32_t Status, Priority, Position, StartTime, UntilTime, TotalPages, Size;
    SYSTEMTIME Submitted;
    uint32_t Time, PagesPrinted;
} JOB_INFO_2;

typedef struct
{
    WCHAR *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    WCHAR *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct
{
    WCHAR *Path;
    uint32_t JobId;
} ADDJOB_INFO_1;

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_LEVEL 124
#define ERROR_INVALID_PRINTER_NAME 1801
#define JOB_CONTROL_PAUSE 1
#define JOB_CONTROL_RESUME 2
#define JOB_CONTROL_CANCEL 3
#define JOB_CONTROL_DELETE 5
#define JOB_STATUS_PAUSED 0x1
#define JOB_STATUS_SPOOLING 0x8

/* A job as kept in its .shd file. */
struct job
{
    unsigned id, pages, size, status;
    char owner[256], document[512], machine[256], submitted[32];
};

/* What an OpenPrinter handle points at: a queue, or one job of it ("Queue,Job N"). */
struct printer
{
    char queue[256];
    unsigned job;
    FILE *data;
};

static __thread unsigned last_error;

static int fail(unsigned code)
{
    last_error = code;
    return 0;
}

static const char *spool_folder(void)
{
    const char *dir = getenv("PRINTRELEASE_SPOOL");
    return dir && *dir ? dir : "/var/spool/printrelease";
}

static void spl_path(char *path, unsigned id)
{
    snprintf(path, PATH_MAX, "%s/%05u.spl", spool_folder(), id);
}

static void shd_path(char *path, const char *queue, unsigned id)
{
    snprintf(path, PATH_MAX, "%s/%s/%05u.shd", spool_folder(), queue, id);
}

static int load_job(const char *queue, unsigned id, struct job *j)
{
    char path[PATH_MAX], line[1024];
    shd_path(path, queue, id);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    memset(j, 0, sizeof *j);
    j->id = id;
    while (fgets(line, sizeof line, f))
    {
        char *v = strchr(line, '=');
        if (!v)
            continue;
        *v++ = 0;
        v[strcspn(v, "\n")] = 0;
        if (!strcmp(line, "owner")) snprintf(j->owner, sizeof j->owner, "%s", v);
        else if (!strcmp(line, "document")) snprintf(j->document, sizeof j->document, "%s", v);
        else if (!strcmp(line, "machine")) snprintf(j->machine, sizeof j->machine, "%s", v);
        else if (!strcmp(line, "submitted")) snprintf(j->submitted, sizeof j->submitted, "%s", v);
        else if (!strcmp(line, "pages")) j->pages = strtoul(v, NULL, 10);
        else if (!strcmp(line, "size")) j->size = strtoul(v, NULL, 10);
        else if (!strcmp(line, "status")) j->status = strtoul(v, NULL, 10);
    }
    fclose(f);
    return 1;
}

/* Written to a temporary file and renamed, so a reader never sees half a job. */
static int save_job(const char *queue, const struct job *j)
{
    char path[PATH_MAX], tmp[PATH_MAX + 8];
    shd_path(path, queue, j->id);
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    FILE *f = fopen(tmp, "w");
    if (!f)
        return 0;
    fprintf(f, "owner=%s\ndocument=%s\nmachine=%s\npages=%u\nsize=%u\nsubmitted=%s\nstatus=%u\n",
            j->owner, j->document, j->machine, j->pages, j->size, j->submitted, j->status);
    return fclose(f) == 0 && rename(tmp, path) == 0;
}

static int by_id(const void *a, const void *b)
{
    unsigned x = ((const struct job *)a)->id, y = ((const struct job *)b)->id;
    return x < y ? -1 : x > y;
}

/* The queue's jobs in submission order; the caller frees the array. */
static struct job *list_jobs(const char *queue, int *count)
{
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s/%s", spool_folder(), queue);
    struct job *jobs = NULL;
    int n = 0;
    DIR *d = opendir(path);
    struct dirent *e;
    while (d && (e = readdir(d)))
    {
        unsigned id;
        char ext[8];
        if (sscanf(e->d_name, "%u.%7s", &id, ext) == 2 && !strcmp(ext, "shd"))
        {
            jobs = realloc(jobs, (n + 1) * sizeof *jobs);
            if (load_job(queue, id, &jobs[n]))
                n++;
        }
    }
    if (d)
        closedir(d);
    qsort(jobs, n, sizeof *jobs, by_id);
    *count = n;
    return jobs;
}

/* Bytes a UTF-8 string takes as NUL-terminated UTF-16. */
static size_t wsize(const char *s)
{
    size_t n = 1;
    for (; *s; s++)
    {
        unsigned char c = *s;
        if ((c & 0xC0) != 0x80)
            n += c >= 0xF0 ? 2 : 1;
    }
    return n * sizeof(WCHAR);
}

/* Copies s as UTF-16 to *cursor, moves the cursor past it, and returns where it went. */
static WCHAR *wput(char **cursor, const char *s)
{
    WCHAR *start = (WCHAR *)*cursor, *w = start;
    const unsigned char *p = (const unsigned char *)s;
    while (*p)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        for (; more && (*p & 0xC0) == 0x80; more--)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            *w++ = 0xD800 | (c - 0x10000) >> 10;
            c = 0xDC00 | (c & 0x3FF);
        }
        *w++ = c;
    }
    *w++ = 0;
    *cursor = (char *)w;
    return start;
}

/* Copies a UTF-16 string from a caller's record into out as UTF-8. */
static void wget(char *out, size_t size, const WCHAR *w)
{
    size_t n = 0;
    for (; w && *w && n + 4 < size; w++)
    {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

static size_t job_size(const char *queue, const struct job *j)
{
    return sizeof(JOB_INFO_2) + wsize(queue) + wsize(j->machine) + 2 * wsize(j->owner) + wsize(j->document)
           + wsize("RAW") + wsize("winprint");
}

/* Fills one JOB_INFO_2 record; its strings go to *cursor. Submitted is UTC. */
static void put_job(JOB_INFO_2 *r, char **cursor, const char *queue, const struct job *j, unsigned position)
{
    struct tm tm;
    int ms = 0;
    memset(r, 0, sizeof *r);
    memset(&tm, 0, sizeof tm);
    r->JobId = j->id;
    r->pPrinterName = wput(cursor, queue);
    r->pMachineName = wput(cursor, j->machine);
    r->pUserName = wput(cursor, j->owner);
    r->pDocument = wput(cursor, j->document);
    r->pNotifyName = wput(cursor, j->owner);
    r->pDatatype = wput(cursor, "RAW");
    r->pPrintProcessor = wput(cursor, "winprint");
    r->Status = j->status;
    r->Priority = 1;
    r->Position = position;
    r->TotalPages = j->pages;
    r->Size = j->size;
    if (sscanf(j->submitted, "%d-%d-%d %d:%d:%d.%d", &tm.tm_year, &tm.tm_mon, &tm.tm_mday,
               &tm.tm_hour, &tm.tm_min, &tm.tm_sec, &ms) >= 6)
    {
        tm.tm_year -= 1900;
        tm.tm_mon -= 1;
        time_t t = timegm(&tm);
        gmtime_r(&t, &tm);
        r->Submitted = (SYSTEMTIME){ tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_wday, tm.tm_mday,
                                     tm.tm_hour, tm.tm_min, tm.tm_sec, ms };
    }
}

int OpenPrinter(const char *name, void **handle, void *defaults)
{
    char path[PATH_MAX];
    struct stat st;
    struct printer *p = calloc(1, sizeof *p);
    const char *spec = name ? strstr(name, ",Job ") : NULL;
    (void)defaults;
    *handle = NULL;
    if (!name || !*name || strchr(name, '/') || (spec ? spec - name : strlen(name)) >= sizeof p->queue)
    {
        free(p);
        return fail(ERROR_INVALID_PRINTER_NAME);
    }
    snprintf(p->queue, sizeof p->queue, "%.*s", (int)(spec ? spec - name : strlen(name)), name);
    snprintf(path, sizeof path, "%s/%s", spool_folder(), p->queue);
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
    {
        free(p);
        return fail(ERROR_INVALID_PRINTER_NAME);
    }
    if (spec)
    {
        struct job j;
        p->job = strtoul(spec + 5, NULL, 10);
        spl_path(path, p->job);
        if (!load_job(p->queue, p->job, &j) || !(p->data = fopen(path, "rb")))
        {
            free(p);
            return fail(ERROR_INVALID_PRINTER_NAME);
        }
    }
    *handle = p;
    return 1;
}

int ClosePrinter(void *h)
{
    struct printer *p = h;
    if (!p)
        return fail(ERROR_INVALID_PARAMETER);
    if (p->data)
        fclose(p->data);
    free(p);
    return 1;
}

int GetPrinterW(void *h, int level, void *buf, int cbBuf, int *pcbNeeded)
{
    struct printer *p = h;
    int count;
    if (!p)
        return fail(ERROR_INVALID_PARAMETER);
    if (level != 2)
        return fail(ERROR_INVALID_LEVEL);
    *pcbNeeded = sizeof(PRINTER_INFO_2) + wsize(p->queue) + wsize("RAW") + wsize("winprint");
    if (!buf || cbBuf < *pcbNeeded)
        return fail(ERROR_INSUFFICIENT_BUFFER);
    free(list_jobs(p->queue, &count));
    PRINTER_INFO_2 *r = buf;
    char *cursor = (char *)(r + 1);
    memset(r, 0, sizeof *r);
    r->pPrinterName = wput(&cursor, p->queue);
    r->pDatatype = wput(&cursor, "RAW");
    r->pPrintProcessor = wput(&cursor, "winprint");
    r->Priority = r->DefaultPriority = 1;
    r->cJobs = count;
    return 1;
}

int EnumJobsW(void *h, int firstJob, int noJobs, int level, void *buf, int cbBuf, int *pcbNeeded, int *pcReturned)
{
    struct printer *p = h;
    int count, i, n;
    size_t need = 0;
    *pcReturned = 0;
    if (!p)
        return fail(ERROR_INVALID_PARAMETER);
    if (level != 2)
        return fail(ERROR_INVALID_LEVEL);
    struct job *jobs = list_jobs(p->queue, &count);
    if (firstJob < 0)
        firstJob = 0;
    n = count - firstJob < noJobs ? count - firstJob : noJobs;
    if (n < 0)
        n = 0;
    for (i = 0; i < n; i++)
        need += job_size(p->queue, &jobs[firstJob + i]);
    *pcbNeeded = need;
    if (n > 0 && (!buf || (size_t)cbBuf < need))
    {
        free(jobs);
        return fail(ERROR_INSUFFICIENT_BUFFER);
    }
    char *cursor = (char *)buf + n * sizeof(JOB_INFO_2);
    for (i = 0; i < n; i++)
        put_job((JOB_INFO_2 *)buf + i, &cursor, p->queue, &jobs[firstJob + i], firstJob + i + 1);
    free(jobs);
    *pcReturned = n;
    return 1;
}

int GetJobW(void *h, int jobId, int level, void *buf, int cbBuf, int *pcbNeeded)
{
    struct printer *p = h;
    struct job j;
    if (!p || !load_job(p->queue, jobId, &j))
        return fail(ERROR_INVALID_PARAMETER);
    if (level != 2)
        return fail(ERROR_INVALID_LEVEL);
    *pcbNeeded = job_size(p->queue, &j);
    if (!buf || cbBuf < *pcbNeeded)
        return fail(ERROR_INSUFFICIENT_BUFFER);
    char *cursor = (char *)buf + sizeof(JOB_INFO_2);
    put_job(buf, &cursor, p->queue, &j, 1);
    return 1;
}

/* Level 2 takes the owner, document, machine and pages of the record given; then the command. */
int SetJobW(void *h, int jobId, int level, void *info, unsigned command)
{
    struct printer *p = h;
    struct job j;
    char path[PATH_MAX];
    if (!p || !load_job(p->queue, jobId, &j))
        return fail(ERROR_INVALID_PARAMETER);
    if (level == 2 && info)
    {
        JOB_INFO_2 *r = info;
        wget(j.owner, sizeof j.owner, r->pUserName);
        wget(j.document, sizeof j.document, r->pDocument);
        wget(j.machine, sizeof j.machine, r->pMachineName);
        j.pages = r->TotalPages;
    }
    else if (level != 0)
        return fail(ERROR_INVALID_LEVEL);
    if (command == JOB_CONTROL_DELETE || command == JOB_CONTROL_CANCEL)
    {
        spl_path(path, j.id);
        unlink(path);
        shd_path(path, p->queue, j.id);
        return unlink(path) == 0 ? 1 : fail(ERROR_INVALID_PARAMETER);
    }
    if (command == JOB_CONTROL_PAUSE)
        j.status |= JOB_STATUS_PAUSED;
    if (command == JOB_CONTROL_RESUME)
        j.status &= ~JOB_STATUS_PAUSED;
    return save_job(p->queue, &j) ? 1 : fail(ERROR_INVALID_PARAMETER);
}

/* Level 1: a new spooling job owned by the caller, and the path its data must be written to. */
int AddJobW(void *h, int level, void *buf, int cbBuf, int *pcbNeeded)
{
    struct printer *p = h;
    struct job j;
    char path[PATH_MAX];
    unsigned id = 1;
    if (!p)
        return fail(ERROR_INVALID_PARAMETER);
    if (level != 1)
        return fail(ERROR_INVALID_LEVEL);
    spl_path(path, UINT_MAX);
    *pcbNeeded = sizeof(ADDJOB_INFO_1) + wsize(path);
    if (!buf || cbBuf < *pcbNeeded)
        return fail(ERROR_INSUFFICIENT_BUFFER);
    snprintf(path, sizeof path, "%s/nextjob", spool_folder());
    FILE *counter = fopen(path, "a+");
    if (!counter)
        return fail(ERROR_INVALID_PARAMETER);
    flock(fileno(counter), LOCK_EX);
    rewind(counter);
    if (fscanf(counter, "%u", &id) != 1)
        id = 1;
    if (ftruncate(fileno(counter), 0) != 0 || fprintf(counter, "%u\n", id + 1) < 0)
        id = 0;
    fclose(counter);
    if (!id)
        return fail(ERROR_INVALID_PARAMETER);

    struct passwd *pw = getpwuid(getuid());
    struct timespec now;
    struct tm tm;
    memset(&j, 0, sizeof j);
    j.id = id;
    j.status = JOB_STATUS_SPOOLING;
    snprintf(j.owner, sizeof j.owner, "%s", pw ? pw->pw_name : "");
    snprintf(j.document, sizeof j.document, "Local Downlevel Document");
    gethostname(j.machine, sizeof j.machine);
    clock_gettime(CLOCK_REALTIME, &now);
    gmtime_r(&now.tv_sec, &tm);
    size_t len = strftime(j.submitted, sizeof j.submitted, "%Y-%m-%d %H:%M:%S", &tm);
    snprintf(j.submitted + len, sizeof j.submitted - len, ".%03d", (int)(now.tv_nsec / 1000000));
    spl_path(path, id);
    FILE *data = fopen(path, "wb");
    if (!data || fclose(data) != 0 || !save_job(p->queue, &j))
        return fail(ERROR_INVALID_PARAMETER);
    ADDJOB_INFO_1 *r = buf;
    char *cursor = (char *)(r + 1);
    r->Path = wput(&cursor, path);
    r->JobId = id;
    return 1;
}

/* The job's data is complete: its size is taken and it stops spooling. */
int ScheduleJob(void *h, int jobId)
{
    struct printer *p = h;
    struct job j;
    struct stat st;
    char path[PATH_MAX];
    if (!p || !load_job(p->queue, jobId, &j))
        return fail(ERROR_INVALID_PARAMETER);
    spl_path(path, j.id);
    j.size = stat(path, &st) == 0 ? st.st_size : 0;
    j.status &= ~JOB_STATUS_SPOOLING;
    return save_job(p->queue, &j) ? 1 : fail(ERROR_INVALID_PARAMETER);
}

/* On a "Queue,Job N" handle: the next bytes of the job's data, 0 at the end. */
int ReadPrinter(void *h, void *buf, int cbBuf, int *pcRead)
{
    struct printer *p = h;
    *pcRead = 0;
    if (!p || !p->data)
        return fail(ERROR_INVALID_PARAMETER);
    *pcRead = fread(buf, 1, cbBuf, p->data);
    return 1;
}

unsigned GetLastError(void)
{
    return last_error;
}

/*
 * The libcups printer list that Mono's System.Drawing reads for PrinterSettings.InstalledPrinters:
 * a destination for each queue folder. "make" links bin/cups/libcups.so.2 to this library for the
 * processes started with that folder on LD_LIBRARY_PATH (the admin console).
 */
typedef struct
{
    char *name, *value;
} cups_option_t;

typedef struct
{
    char *name, *instance;
    int is_default, num_options;
    cups_option_t *options;
} cups_dest_t;

const char *cupsGetDefault(void)
{
    return NULL;
}

int cupsGetDests(cups_dest_t **dests)
{
    char path[PATH_MAX];
    struct stat st;
    struct dirent *e;
    int n = 0;
    *dests = NULL;
    DIR *d = opendir(spool_folder());
    while (d && (e = readdir(d)))
    {
        snprintf(path, sizeof path, "%s/%s", spool_folder(), e->d_name);
        if (e->d_name[0] != '.' && !stat(path, &st) && S_ISDIR(st.st_mode))
        {
            *dests = realloc(*dests, (n + 1) * sizeof **dests);
            memset(&(*dests)[n], 0, sizeof **dests);
            (*dests)[n++].name = strdup(e->d_name);
        }
    }
    if (d)
        closedir(d);
    return n;
}

void cupsFreeDests(int count, cups_dest_t *dests)
{
    for (int i = 0; i < count; i++)
        free(dests[i].name);
    free(dests);
}
