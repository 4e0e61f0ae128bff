/* Stand-in for Azimuth.dll, the driver of the Azimuth fiscal printer (AzimuthFiscalPrinterManager).
 * Not the vendor's library: only the calls the manager makes. It keeps the shift, the open
 * document, the sums and the cash in the drawer, answers with the manager's error codes when the
 * state does not allow a call, and appends each printed document as text to a journal file
 * ($AZIMUTH_JOURNAL, default azimuth-journal.txt in the current folder). The shift, counters, cash
 * and cashier live in "<journal>.state", so they outlast a restart; header, footer and sections
 * last while the library is loaded.
 * Amounts are in hundredths, quantities in thousandths, strings UTF-8 (Mono's LPStr). */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { OK = 0, E_FIELD = 0x0002, E_RANGE = 0x000C, E_STATE = 0x000D, E_NOCASH = 0x0012,
       E_OVER = 0x0013, E_PAYTYPE = 0x0020, E_NOSHIFT = 0x0025, E_SHIFTOPEN = 0x0029,
       E_NOTOPEN = 0x00B1, E_REOPEN = 0x00B2 };
enum { DOC_NONE, DOC_ITEMS, DOC_TOTAL, DOC_FREE };
enum { DEPTS = 16 };

static const char *pay_names[] = { "НАЛИЧНЫМИ", "КАРТОЙ", "БЕЗНАЛИЧНЫМИ", "КРЕДИТ", "ДЕПОЗИТ" };

static int opened, doc, items, shift_open, shift_no = 1, doc_no = 1, sales;
static long long cash, sales_sum, in_sum, out_sum, total, last_item, paid, cash_paid;
static char opname[128], journal[1024], header[6][128], tail[4][128];
static char dept[DEPTS + 1][128], pend_dept[DEPTS + 1][128], arts[256][128];
static int art_dept[256], pend_art[256], npend_art;
static char text[65536];
static size_t text_len;

static void put(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(text + text_len, sizeof text - text_len, fmt, ap);
    va_end(ap);
    if (n > 0)
        text_len = text_len + n < sizeof text ? text_len + n : sizeof text - 1;
}

static const char *money(long long v, char *buf)
{
    sprintf(buf, "%s%lld.%02lld", v < 0 ? "-" : "", llabs(v) / 100, llabs(v) % 100);
    return buf;
}

static void state_file(char *path) { snprintf(path, 1100, "%s.state", journal); }

static void save_state(void)
{
    char path[1100];
    state_file(path);
    FILE *f = fopen(path, "w");
    if (!f) return;
    fprintf(f, "%d %d %d %d %lld %lld %lld %lld\n%s\n", shift_open, shift_no, doc_no, sales, cash,
            sales_sum, in_sum, out_sum, opname);
    fclose(f);
}

/* A journal without a state file is a new device: closed shift, empty drawer, nothing set. */
static void load_state(void)
{
    char path[1100];
    shift_open = sales = 0;
    shift_no = doc_no = 1;
    cash = sales_sum = in_sum = out_sum = 0;
    opname[0] = 0;
    memset(header, 0, sizeof header);
    memset(tail, 0, sizeof tail);
    memset(dept, 0, sizeof dept);
    state_file(path);
    FILE *f = fopen(path, "r");
    if (!f) return;
    if (fscanf(f, "%d %d %d %d %lld %lld %lld %lld\n", &shift_open, &shift_no, &doc_no, &sales, &cash,
               &sales_sum, &in_sum, &out_sum) == 8 && fgets(opname, sizeof opname, f))
        opname[strcspn(opname, "\n")] = 0;
    fclose(f);
}

/* Starts a document's text with its title line. */
static void begin(const char *title)
{
    char when[32];
    time_t t = time(NULL);
    strftime(when, sizeof when, "%d.%m.%Y %H:%M", localtime(&t));
    text_len = 0;
    text[0] = 0;
    put("==== %s  №%d  СМЕНА %d  %s\nКАССИР: %s\n", title, doc_no, shift_no, when, opname);
}

/* Appends the document to the journal and counts it. */
static void print_doc(void)
{
    FILE *f = fopen(journal, "a");
    if (f) {
        fputs(text, f);
        fputs("\n", f);
        fclose(f);
    }
    text_len = 0;
    doc_no++;
    save_state();
}

/* A money document opens the shift when it is closed, as the first document of a day does. */
static void ensure_shift(void)
{
    if (!shift_open) {
        shift_open = 1;
        sales = 0;
        sales_sum = in_sum = out_sum = 0;
    }
}

#define NEED_OPEN() do { if (!opened) return E_NOTOPEN; } while (0)
#define NEED_IDLE() do { NEED_OPEN(); if (doc != DOC_NONE) return E_STATE; } while (0)

int OpenDLL(const char *op, const char *psw, const char *dev, int oem)
{
    if (opened) return E_REOPEN;
    const char *j = getenv("AZIMUTH_JOURNAL");
    snprintf(journal, sizeof journal, "%s", j && *j ? j : "azimuth-journal.txt");
    load_state();
    if (op && *op) snprintf(opname, sizeof opname, "%s", op);
    opened = 1;
    doc = DOC_NONE;
    return OK;
}

int CloseDLL(void)
{
    NEED_OPEN();
    opened = 0;
    doc = DOC_NONE;
    return OK;
}

int StartSeans(void)
{
    NEED_IDLE();
    if (shift_open) return E_SHIFTOPEN;
    ensure_shift();
    save_state();
    return OK;
}

/* GetDate answers date, time and the status word; GetFldWord reads a field of that answer. */
static int fields[3];

int GetDate(void)
{
    NEED_OPEN();
    time_t t = time(NULL);
    struct tm *tm = localtime(&t);
    fields[0] = tm->tm_mday * 10000 + (tm->tm_mon + 1) * 100 + tm->tm_year % 100;
    fields[1] = tm->tm_hour * 100 + tm->tm_min;
    fields[2] = (shift_open ? 0x800 : 0) | (doc != DOC_NONE ? 0x100 : 0);
    return OK;
}

int GetFldWord(unsigned char num) { return num < 3 ? fields[num] : 0; }

int ChangeOpName(const char *name)
{
    NEED_IDLE();
    snprintf(opname, sizeof opname, "%s", name ? name : "");
    save_state();
    return OK;
}

static int set_lines(char lines[][128], int n, const char **src)
{
    NEED_IDLE();
    for (int i = 0; i < n; i++) snprintf(lines[i], 128, "%s", src[i] ? src[i] : "");
    return OK;
}

int SetHeader(const char *h1, const char *h2, const char *h3, const char *h4)
{
    const char *src[6] = { h1, h2, h3, h4, "", "" };
    return set_lines(header, 6, src);
}

int SetHeaderNew(const char *h1, const char *h2, const char *h3, const char *h4, const char *h5, const char *h6)
{
    const char *src[6] = { h1, h2, h3, h4, h5, h6 };
    return set_lines(header, 6, src);
}

int SetTail(const char *h1, const char *h2, const char *h3, const char *h4)
{
    const char *src[4] = { h1, h2, h3, h4 };
    return set_lines(tail, 4, src);
}

/* Departments and arts are collected first and take effect on SetDept / SetArt. */
int AddDept(int num, const char *name)
{
    NEED_IDLE();
    if (num < 1 || num > DEPTS) return E_RANGE;
    snprintf(pend_dept[num], 128, "%s", name ? name : "");
    return OK;
}

int CloseDept(void)
{
    memset(pend_dept, 0, sizeof pend_dept);
    return OK;
}

int SetDept(void)
{
    NEED_IDLE();
    for (int i = 1; i <= DEPTS; i++)
        if (pend_dept[i][0]) strcpy(dept[i], pend_dept[i]);
    return CloseDept();
}

int AddArt(int num, int flag, const char *name)
{
    NEED_IDLE();
    if (num < 0 || num > 255 || npend_art >= 256) return E_RANGE;
    snprintf(arts[num], 128, "%s", name ? name : "");
    pend_art[npend_art++] = num;
    return OK;
}

int CloseArt(void)
{
    npend_art = 0;
    return OK;
}

int SetArt(int dep)
{
    NEED_IDLE();
    if (dep < 1 || dep > DEPTS) return E_RANGE;
    for (int i = 0; i < npend_art; i++) art_dept[pend_art[i]] = dep;
    return CloseArt();
}

int StartReceipt(unsigned char type, unsigned char copies, const char *table, const char *place, const char *account)
{
    NEED_IDLE();
    if (type != 0) return E_FIELD;
    ensure_shift();
    begin("ЧЕК ПРОДАЖИ");
    for (int i = 0; i < 6; i++)
        if (header[i][0]) put("%s\n", header[i]);
    doc = DOC_ITEMS;
    items = 0;
    total = last_item = paid = cash_paid = 0;
    return OK;
}

static int item(const char *name, const char *dep, int price, int count, const char *measure, const char *free)
{
    char a[32], b[32];
    NEED_OPEN();
    if (doc != DOC_ITEMS) return E_STATE;
    if (price < 0 || count <= 0) return E_RANGE;
    last_item = ((long long)price * count + 500) / 1000;
    total += last_item;
    items++;
    put("%s%s  %d.%03d %s x %s = %s\n", dep, name ? name : "", count / 1000, count % 1000,
        measure ? measure : "", money(price, a), money(last_item, b));
    if (free && *free) put("  %s\n", free);
    return OK;
}

int ItemReceiptPlus(const char *name, const char *code, const char *measure, const char *sec, const char *free,
                    int price, int count, unsigned char type)
{
    return item(name, "", price, count, measure, free);
}

int ItemDepReceiptPlus(unsigned char sec, unsigned char ware, int price, int count, const char *measure,
                       const char *code, const char *free)
{
    char d[160];
    if (sec < 1 || sec > DEPTS) return opened ? E_RANGE : E_NOTOPEN;
    snprintf(d, sizeof d, "[%d %s] ", sec, dept[sec][0] ? dept[sec] : "СЕКЦИЯ");
    return item(code, d, price, count, measure, free);
}

/* OType 1 is a discount, 0 a markup, on the row just registered: a sum, or else a whole percent. */
int ComissionReceiptPlus(unsigned char otype, int percent, int summ, const char *free)
{
    char a[32];
    NEED_OPEN();
    if (doc != DOC_ITEMS || items == 0) return E_STATE;
    if (otype > 1 || percent < 0 || percent > 100 || summ < 0) return E_RANGE;
    long long v = summ ? summ : (last_item * percent + 50) / 100;
    if (otype == 1 && v > last_item) return E_OVER;
    last_item += otype == 1 ? -v : v;
    total += otype == 1 ? -v : v;
    put("  %s %s%s\n", otype == 1 ? "СКИДКА" : "НАЦЕНКА", free && *free ? free : "", money(otype == 1 ? -v : v, a));
    return OK;
}

int TotalReceipt(void)
{
    char a[32];
    NEED_OPEN();
    if (doc != DOC_ITEMS || items == 0) return E_STATE;
    put("ПОДЫТОГ %s\n", money(total, a));
    doc = DOC_TOTAL;
    return OK;
}

/* Only cash may exceed what is left to pay; the rest is handed back as change. */
int TenderReceiptPlus(unsigned char paytype, int summ, const char *card, const char *free)
{
    char a[32];
    NEED_OPEN();
    if (doc != DOC_TOTAL) return E_STATE;
    if (paytype >= sizeof pay_names / sizeof *pay_names) return E_PAYTYPE;
    if (summ <= 0) return E_RANGE;
    if (paytype != 0 && paid + summ > total) return E_OVER;
    paid += summ;
    if (paytype == 0) cash_paid += summ;
    put("%s %s\n", pay_names[paytype], money(summ, a));
    return OK;
}

int CloseReceipt(void)
{
    char a[32];
    NEED_OPEN();
    if (doc != DOC_TOTAL || paid < total) return E_STATE;
    long long change = paid - total;
    if (change) put("СДАЧА %s\n", money(change, a));
    put("ИТОГ %s\n", money(total, a));
    for (int i = 0; i < 4; i++)
        if (tail[i][0]) put("%s\n", tail[i]);
    cash += cash_paid - change;
    sales++;
    sales_sum += total;
    doc = DOC_NONE;
    print_doc();
    return OK;
}

/* Cancels the open receipt or free document; the printed part ends with the cancel mark. */
int CancelReceipt(void)
{
    NEED_OPEN();
    if (doc == DOC_NONE) return E_STATE;
    put("**** ДОКУМЕНТ АННУЛИРОВАН ****\n");
    doc = DOC_NONE;
    print_doc();
    return OK;
}

static int cash_doc(const char *title, int summ, const char *free, long long *counter, int sign)
{
    char a[32];
    NEED_IDLE();
    if (summ <= 0) return E_RANGE;
    if (sign < 0 && summ > cash) return E_NOCASH;
    ensure_shift();
    cash += sign * (long long)summ;
    *counter += summ;
    begin(title);
    put("СУММА %s\n", money(summ, a));
    if (free && *free) put("%s\n", free);
    put("В КАССЕ %s\n", money(cash, a));
    print_doc();
    return OK;
}

int ToCashPlus(int summ, const char *free) { return cash_doc("ВНЕСЕНИЕ", summ, free, &in_sum, 1); }

int FromCashPlus(int summ, const char *free) { return cash_doc("ВЫПЛАТА", summ, free, &out_sum, -1); }

static void report_body(void)
{
    char a[32];
    put("ПРОДАЖ %d НА СУММУ %s\n", sales, money(sales_sum, a));
    put("ВНЕСЕНО %s\n", money(in_sum, a));
    put("ВЫПЛАЧЕНО %s\n", money(out_sum, a));
    put("В КАССЕ %s\n", money(cash, a));
}

int XReport(void)
{
    NEED_IDLE();
    begin("X-ОТЧЕТ");
    report_body();
    print_doc();
    return OK;
}

/* The Z report closes the shift; the cash stays in the drawer for the next one. */
int ShiftClose(void)
{
    NEED_IDLE();
    if (!shift_open) return E_NOSHIFT;
    begin("Z-ОТЧЕТ");
    report_body();
    put("СМЕНА %d ЗАКРЫТА\n", shift_no);
    shift_open = 0;
    shift_no++;
    sales = 0;
    sales_sum = in_sum = out_sum = 0;
    print_doc();
    return OK;
}

int OpenFDoc(void)
{
    NEED_IDLE();
    begin("НЕФИСКАЛЬНЫЙ ДОКУМЕНТ");
    doc = DOC_FREE;
    return OK;
}

/* Prints the first len characters of the text. */
int PrintOEMCRLFDoc(const char *info, int len)
{
    NEED_OPEN();
    if (doc != DOC_FREE) return E_STATE;
    if (!info || len < 0) return E_FIELD;
    const char *p = info;
    for (int n = 0; *p && n < len; n++)
        for (p++; (*p & 0xC0) == 0x80; p++)
            ;
    put("%.*s", (int)(p - info), info);
    if (p > info && p[-1] != '\n') put("\n");
    return OK;
}

int PrintBarcodeFDoc(unsigned char type, unsigned char width, unsigned char height, unsigned char font,
                     unsigned char mode, unsigned char len, const char *code)
{
    NEED_OPEN();
    if (doc != DOC_FREE) return E_STATE;
    if (!code || !*code) return E_FIELD;
    put("[ШТРИХ-КОД %d: %.*s]\n", type, (int)len, code);
    return OK;
}

int CloseFDoc(void)
{
    NEED_OPEN();
    if (doc != DOC_FREE) return E_STATE;
    doc = DOC_NONE;
    print_doc();
    return OK;
}

/* The cut ends a free document still open, as the paper is torn off after it. */
int FreeDocCutPlus(unsigned char count)
{
    NEED_OPEN();
    if (doc == DOC_FREE) return CloseFDoc();
    return doc == DOC_NONE ? OK : E_STATE;
}
