/*
 * Part of the spooler stand-in (see spooler.c): submits a file as a held job to a queue the way
 * a client's print arrives at the spooler: AddJob, the data written to the path it gives, SetJob
 * with the owner, document name and page count, then ScheduleJob. Prints the new job id.
 * Usage: submit QUEUE USER DOCNAME FILE [PAGES]; PAGES defaults to the file's form feeds (at least 1).
 */
#include "spooler.c"

int main(int argc, char **argv)
{
    void *h;
    char buf[PATH_MAX + 64], info[8192], data[65536];
    int need, c;
    unsigned pages = 0;
    size_t n;
    if (argc < 5)
    {
        fprintf(stderr, "usage: submit QUEUE USER DOCNAME FILE [PAGES]\n");
        return 2;
    }
    FILE *in = fopen(argv[4], "rb");
    if (!in || !OpenPrinter(argv[1], &h, NULL) || !AddJobW(h, 1, buf, sizeof buf, &need))
    {
        fprintf(stderr, "submit: cannot open %s or queue %s (error %u)\n", argv[4], argv[1], GetLastError());
        return 1;
    }
    ADDJOB_INFO_1 *added = (ADDJOB_INFO_1 *)buf;
    char path[PATH_MAX];
    spl_path(path, added->JobId);
    FILE *out = fopen(path, "wb");
    while (out && (n = fread(data, 1, sizeof data, in)) > 0)
    {
        for (size_t i = 0; i < n; i++)
            pages += data[i] == '\f';
        fwrite(data, 1, n, out);
    }
    if (!out || fclose(out) != 0 || !GetJobW(h, added->JobId, 2, info, sizeof info, &need))
    {
        fprintf(stderr, "submit: cannot write %s\n", path);
        return 1;
    }
    JOB_INFO_2 *job = (JOB_INFO_2 *)info;
    char *cursor = info + need;
    if (need + wsize(argv[2]) + wsize(argv[3]) > sizeof info)
        return 1;
    job->pUserName = wput(&cursor, argv[2]);
    job->pDocument = wput(&cursor, argv[3]);
    job->TotalPages = argc > 5 ? strtoul(argv[5], NULL, 10) : pages ? pages : 1;
    c = SetJobW(h, added->JobId, 2, job, 0) && ScheduleJob(h, added->JobId);
    printf("%u\n", added->JobId);
    fclose(in);
    ClosePrinter(h);
    return c ? 0 : 1;
}
