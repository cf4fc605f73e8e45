/* Stand-in for the outside native timing analysis module (AnalysisModule.dll / AnalysisModule64.dll)
 * that src/Business/TimingsAnalyse/CTimingsAnalyseWrapper.cs calls through DllImport. Built on Linux
 * as libAnalysisModule64.dll.so, the name the .NET loader probes for "AnalysisModule64.dll".
 *
 * ProcessFile reads a contact trace in the plain trace format ("MPCSII", then F;start;end;sender;
 * protocol line;hex bytes[;error]) and takes each "ISO7816 Char" frame as one character. The first
 * run of characters from one sender is the ATR; its TD1 gives the protocol T (0 when absent).
 * Measures (family, measure mask), in the trace's time unit, dated by the start of the later frame:
 *   SYSTEM (0): 1 character duration (end - start), 2 ATR duration (first start to last end,
 *               dated by its first character).
 *   T=0 (1):    1 character guard time (start to start, same sender), 2 waiting time (start to
 *               start, any two characters), 4 turnaround time (start to start at a direction change).
 *   T=1 (2):    1 character waiting time (start to start in a block), 2 block waiting time (start
 *               to start from the other side to the ATR's sender), 4 block guard time (start to
 *               start at a direction change).
 * Only characters after the ATR count for T=0/T=1, and only in the family of the ATR's protocol.
 * Families registered with AddMeasure only report, for the measures in their mask:
 *   T=0/T=1 Errors (3/4):  1 character error (a frame with an error code; VALUE = the byte).
 *   T=0 Warnings (5):      1 character repetition (the same byte again after an erroneous one).
 *   T=1 Warnings (6):      1 block length mismatch (block length is not LEN + 4; VALUE = length).
 * A value outside the limits given by SetGabarit is written to the error report (DataSet XML,
 * table ERROR: FAMILY, MEASURE, VALUE, DATE, AWAITED, SECAWAIT). Every call returns 0 on success.
 */
#define _GNU_SOURCE
#include <locale.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { double min; long long mindate; double max; long long maxdate; double avg; unsigned int nbEch; } SResult;
typedef struct { double valeur; double TolMin; double TolMax; } SGabarit;
typedef struct { double sum, min, max; long long mindate, maxdate; unsigned int n; int hasGabarit; double tolMin, tolMax; } SStat;

#define FAMILIES 8
static SStat stats[FAMILIES][32];
static unsigned int added[FAMILIES];
static unsigned char protocol;
static FILE *report;

static int BitIndex(unsigned int mask)
{
    for (int i = 0; i < 32; i++)
        if (mask == (1u << i)) return i;
    return -1;
}

/* One ERROR row; the limits are left empty when there are none (the caller reads both columns). */
static void Report(unsigned int fam, unsigned int meas, double value, long long date, int limits, double awaited, double secAwait)
{
    fprintf(report, "  <ERROR>\n    <FAMILY>%u</FAMILY>\n    <MEASURE>%u</MEASURE>\n    <VALUE>%.15g</VALUE>\n    <DATE>%lld</DATE>\n",
            fam, meas, value, date);
    if (limits) fprintf(report, "    <AWAITED>%.15g</AWAITED>\n    <SECAWAIT>%.15g</SECAWAIT>\n", awaited, secAwait);
    else fprintf(report, "    <AWAITED></AWAITED>\n    <SECAWAIT></SECAWAIT>\n");
    fprintf(report, "  </ERROR>\n");
}

/* A family registered with AddMeasure reports the measures of its mask; awaited < 0: no limit. */
static void Flag(unsigned int fam, unsigned int meas, double value, long long date, double awaited)
{
    if (added[fam] & meas) Report(fam, meas, value, date, awaited >= 0, awaited, awaited);
}

static void Measure(unsigned int fam, unsigned int meas, double value, long long date)
{
    SStat *s = &stats[fam][BitIndex(meas)];
    if (s->n == 0 || value < s->min) { s->min = value; s->mindate = date; }
    if (s->n == 0 || value > s->max) { s->max = value; s->maxdate = date; }
    s->sum += value;
    s->n++;
    if (s->hasGabarit && (value < s->tolMin || value > s->tolMax)) Report(fam, meas, value, date, 1, s->tolMin, s->tolMax);
}

unsigned short InitAnalyse(const char *pFileOut)
{
    (void)pFileOut;
    memset(stats, 0, sizeof stats);
    memset(added, 0, sizeof added);
    protocol = 0;
    return 0;
}

unsigned short SetProtocol(unsigned char p)
{
    if (p != 1 && p != 3 && p != 4) return 1;
    protocol = p;
    return 0;
}

unsigned short AddMeasure(unsigned int family, unsigned int mask)
{
    if (family >= FAMILIES) return 1;
    added[family] |= mask;
    return 0;
}

unsigned short SetGabarit(unsigned int family, unsigned int measure, SGabarit *g)
{
    if (family >= FAMILIES || BitIndex(measure) < 0 || g == NULL) return 1;
    SStat *s = &stats[family][BitIndex(measure)];
    s->hasGabarit = 1;
    s->tolMin = g->TolMin;
    s->tolMax = g->TolMax;
    return 0;
}

unsigned short GetMeasure(unsigned int family, unsigned int measure, SResult *r)
{
    if (family >= FAMILIES || BitIndex(measure) < 0 || r == NULL) return 1;
    SStat *s = &stats[family][BitIndex(measure)];
    r->min = s->min; r->mindate = s->mindate;
    r->max = s->max; r->maxdate = s->maxdate;
    r->avg = s->n ? s->sum / s->n : 0;
    r->nbEch = s->n;
    return 0;
}

unsigned short CloseAnalyse(void)
{
    return InitAnalyse(NULL);
}

/* End of a run of characters from one sender: the ATR gives T; a T=1 block is checked for length. */
static void EndRun(int run, const unsigned char *b, int n, double runStart, double runEnd, int *t)
{
    if (run == 0)
    {
        Measure(0, 2, runEnd - runStart, (long long)runStart);
        int y = n > 1 ? b[1] >> 4 : 0, i = 2;
        i += (y & 1) + ((y >> 1) & 1) + ((y >> 2) & 1);
        *t = (y & 8) && i < n ? b[i] & 0x0F : 0;
    }
    else if (*t == 1 && n >= 3 && n != b[2] + 4)
        Flag(6, 1, n, (long long)runStart, b[2] + 4);
}

unsigned short ProcessFile(const char *pFileIn, const char *pFileOut)
{
    FILE *in = fopen(pFileIn, "r");
    if (in == NULL || protocol == 0) { if (in) fclose(in); return 1; }
    char *line = NULL;
    size_t cap = 0;
    if (getline(&line, &cap, in) < 6 || strncmp(line, "MPCSII", 6) != 0) { free(line); fclose(in); return 2; }
    report = fopen(pFileOut, "w");
    if (report == NULL) { free(line); fclose(in); return 3; }
    /* Numbers are read and written with a dot whatever the host's locale. */
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(c);
    for (int f = 0; f < FAMILIES; f++)
        for (int m = 0; m < 32; m++)
        {
            SStat *s = &stats[f][m];
            s->n = 0; s->sum = s->min = s->max = 0; s->mindate = s->maxdate = 0;
        }
    fprintf(report, "<?xml version=\"1.0\" standalone=\"yes\"?>\n<ErrorReport>\n");

    char prevSender[64] = "", atrSender[64] = "";
    double prevStart = 0, prevEnd = 0, runStart = 0;
    int prevByte = -1, prevError = 0, run = -1, n = 0, t = -1;
    unsigned char bytes[300];
    while (getline(&line, &cap, in) > 0)
    {
        line[strcspn(line, "\r\n")] = 0;
        char *field[7] = {0};
        int k = 0;
        for (char *p = line, *sep; k < 7 && p; p = sep ? sep + 1 : NULL, k++)
        {
            field[k] = p;
            if ((sep = strchr(p, ';')) != NULL) *sep = 0;
        }
        if (k < 6 || strcmp(field[0], "F") != 0 || strcmp(field[4], "ISO7816 Char") != 0) continue;
        double start = strtod(field[1], NULL), end = strtod(field[2], NULL);
        int value = -1, error = k > 6 && field[6][0] != 0 && strcmp(field[6], "NO_ERROR") != 0 && strcmp(field[6], "Success") != 0;
        sscanf(field[5], "%2x", &value);
        long long date = (long long)start;

        if (run < 0)
        {
            run = 0; runStart = start;
            snprintf(atrSender, sizeof atrSender, "%s", field[3]);
        }
        else if (strcmp(field[3], prevSender) != 0)
        {
            EndRun(run, bytes, n, runStart, prevEnd, &t);
            run++; n = 0; runStart = start;
            if (t == 0) { Measure(1, 2, start - prevStart, date); Measure(1, 4, start - prevStart, date); }
            if (t == 1)
            {
                Measure(2, 4, start - prevStart, date);
                if (strcmp(field[3], atrSender) == 0) Measure(2, 2, start - prevStart, date);
            }
        }
        else if (run > 0)
        {
            if (t == 0)
            {
                Measure(1, 1, start - prevStart, date);
                Measure(1, 2, start - prevStart, date);
                if (prevError && value == prevByte) Flag(5, 1, value, date, -1);
            }
            if (t == 1) Measure(2, 1, start - prevStart, date);
        }
        Measure(0, 1, end - start, date);
        if (error && run > 0) Flag(t == 1 ? 4 : 3, 1, value, date, -1);

        if (n < (int)sizeof bytes && value >= 0) bytes[n++] = (unsigned char)value;
        snprintf(prevSender, sizeof prevSender, "%s", field[3]);
        prevStart = start; prevEnd = end; prevByte = value; prevError = error;
    }
    if (run >= 0) EndRun(run, bytes, n, runStart, prevEnd, &t);

    fprintf(report, "</ErrorReport>\n");
    fclose(report);
    uselocale(old);
    freelocale(c);
    free(line);
    fclose(in);
    return 0;
}
