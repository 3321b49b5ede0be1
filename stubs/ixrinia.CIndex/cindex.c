/* Stand-in for the native CIndex engine (ixrinia.CIndex32.dll / ixrinia.CIndex64.dll), which is not
 * in the tree. It exports the NLCDB_* entry points that 035's CIndexStubs imports (Cdecl, UTF-16
 * strings, Win32 BOOL as int) and keeps one file per database in SQLite: 16 ordered indexes of
 * string key -> record (keys compare as UTF-16 code units, like string.CompareOrdinal), one
 * cursor per index, record locks and named semaphores (index 16) with counts and an owner
 * (host:pid, so every open of the file in any process sees them), and a unique number counter.
 * A read-only open refuses record writes; locks may still be taken and released through it.
 * Every write rewrites the file (rollback journal), so watchers of the file see each change. */
#include <errno.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sqlite3.h>
#include <zlib.h>

#define EXPORT __attribute__((visibility("default")))
#define NINDEX 16
#define SEMINDEX 16
#define KEYMAX 255          /* callers pass StringBuilder(256) for keys */
#define TOOBIG 65520
#define APPID 0x43494458    /* "CIDX" in the SQLite header */

typedef uint16_t wchar;
enum { NLCDE_OK, NLCDE_NOTFOUND, NLCDE_NOMEMORY, NLCDE_CREATEFAILED, NLCDE_OPENFAILED, NLCDE_CLOSEFAILED,
    NLCDE_READFAILED, NLCDE_READFIRSTFAILED, NLCDE_READNEXTFAILED, NLCDE_WRITEFAILED, NLCDE_DEFLATEFAILED,
    NLCDE_INFLATEFAILED, NLCDE_BADPARM, NLCDE_OLDVER, NLCDE_LOCKFAILED, NLCDE_UNLOCKFAILED, NLCDE_CHECKFAILED,
    NLCDE_REBUILDFAILED, NLCDE_INVALIDFILE, NLCDE_SHARING_VIOLATION, NLCDE_FLUSHFAILED };
static const char *messages[] = { "OK", "Not found", "No memory", "Create failed", "Open failed", "Close failed",
    "Read failed", "Read first failed", "Read next failed", "Write failed", "Deflate failed", "Inflate failed",
    "Bad parameter", "Old version", "Lock failed", "Unlock failed", "Check failed", "Rebuild failed",
    "Invalid file", "Sharing violation", "Flush failed" };

typedef struct { int state; int len; wchar key[KEYMAX + 1]; } Cursor;   /* state: 0 none, 1 on record, 2 between records */
typedef struct { sqlite3 *db; int readOnly, openedForWrite, error; Cursor cur[NINDEX]; } Db;

static const wchar empty[1];
static __thread int lastOpenError;
static char owner[300];
static pid_t ownerPid;

static int fail(Db *h, int code) { if (h) h->error = code; else lastOpenError = code; return 0; }
static int failrc(Db *h, int rc, int code) { return fail(h, rc == SQLITE_BUSY || rc == SQLITE_LOCKED ? NLCDE_SHARING_VIOLATION : code); }
static int ok(Db *h) { h->error = NLCDE_OK; return 1; }
static int wlen(const wchar *s) { int n = 0; if (s) while (s[n]) n++; return n; }

static const char *me(void)
{
    if (ownerPid != getpid()) {
        ownerPid = getpid();
        char host[256] = "";
        gethostname(host, sizeof host - 1);
        snprintf(owner, sizeof owner, "%s:%d", host, (int)getpid());
    }
    return owner;
}

/* UTF-16 path -> UTF-8, for the file calls. */
static char *path8(const wchar *s)
{
    int n = wlen(s), o = 0;
    char *out = malloc(n * 3 + 1);
    if (!out) return NULL;
    for (int i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 0x3F); out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

/* A CIndex file is an SQLite file whose header carries APPID. */
static int validfile(const char *file)
{
    unsigned char hdr[100];
    FILE *f = fopen(file, "rb");
    if (!f) return 0;
    size_t n = fread(hdr, 1, sizeof hdr, f);
    fclose(f);
    return n == sizeof hdr && memcmp(hdr, "SQLite format 3", 16) == 0
        && (uint32_t)(hdr[68] << 24 | hdr[69] << 16 | hdr[70] << 8 | hdr[71]) == APPID;
}

static sqlite3_stmt *prep(Db *h, const char *sql)
{
    sqlite3_stmt *st = NULL;
    if (sqlite3_prepare_v2(h->db, sql, -1, &st, NULL) != SQLITE_OK) { sqlite3_finalize(st); return NULL; }
    return st;
}

static void bindkey(sqlite3_stmt *st, int i, const wchar *key, int len) { sqlite3_bind_text16(st, i, key ? key : empty, len * 2, SQLITE_TRANSIENT); }

static void setcursor(Db *h, int idx, int state, const void *key, int len)
{
    Cursor *c = &h->cur[idx];
    if (len > KEYMAX) len = KEYMAX;
    c->state = state; c->len = len;
    memcpy(c->key, key, len * 2);
    c->key[len] = 0;
}

static int checkidx(Db *h, int idx, int max) { return h && idx >= 0 && idx < max; }

/* Runs a keyed SELECT of one key column; on a row puts the cursor there and returns 1,
 * with no row returns 0 (code NOTFOUND), on a failure returns -1. */
static int seek(Db *h, int idx, const char *sql, const wchar *key, int keylen, int failcode)
{
    sqlite3_stmt *st = prep(h, sql);
    if (!st) return fail(h, failcode) - 1;
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, key, keylen);
    int rc = sqlite3_step(st);
    if (rc == SQLITE_ROW) {
        setcursor(h, idx, 1, sqlite3_column_text16(st, 0), sqlite3_column_bytes16(st, 0) / 2);
        sqlite3_finalize(st);
        ok(h);
        return 1;
    }
    sqlite3_finalize(st);
    if (rc != SQLITE_DONE) return failrc(h, rc, failcode) - 1;
    fail(h, NLCDE_NOTFOUND);
    return 0;
}

/* Runs one statement with (idx, key[, key2]) bound and returns sqlite3_changes or -1. */
static int exec2(Db *h, const char *sql, int idx, const wchar *key, const wchar *key2, int *rcout)
{
    sqlite3_stmt *st = prep(h, sql);
    if (!st) { *rcout = SQLITE_ERROR; return -1; }
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, key, wlen(key));
    if (key2) bindkey(st, 3, key2, wlen(key2));
    *rcout = sqlite3_step(st);
    sqlite3_finalize(st);
    return *rcout == SQLITE_DONE ? sqlite3_changes(h->db) : -1;
}

static Db *opendb(const char *file, int lockFile, int readOnly)
{
    if (!validfile(file)) { fail(NULL, NLCDE_OPENFAILED); return NULL; }
    Db *h = calloc(1, sizeof(Db));
    if (!h) { fail(NULL, NLCDE_NOMEMORY); return NULL; }
    if (sqlite3_open_v2(file, &h->db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_FULLMUTEX, NULL) != SQLITE_OK) {
        sqlite3_close(h->db); free(h); fail(NULL, NLCDE_OPENFAILED); return NULL;
    }
    sqlite3_busy_timeout(h->db, 5000);
    h->openedForWrite = !readOnly;
    h->readOnly = readOnly || sqlite3_db_readonly(h->db, "main") == 1;
    int rc = lockFile ? sqlite3_exec(h->db, "PRAGMA locking_mode=EXCLUSIVE; BEGIN EXCLUSIVE; COMMIT;", NULL, NULL, NULL) : SQLITE_OK;
    if (rc == SQLITE_OK) rc = sqlite3_exec(h->db, "SELECT count(*) FROM meta", NULL, NULL, NULL);
    if (rc != SQLITE_OK) {
        sqlite3_close(h->db); free(h); failrc(NULL, rc, NLCDE_OPENFAILED); return NULL;
    }
    return h;
}

static const char *schema =
    "PRAGMA encoding='UTF-16be'; PRAGMA application_id=1128875096;"
    "CREATE TABLE rec(idx INTEGER NOT NULL, key TEXT NOT NULL, data BLOB NOT NULL, PRIMARY KEY(idx, key)) WITHOUT ROWID;"
    "CREATE TABLE lck(idx INTEGER NOT NULL, key TEXT NOT NULL, owner TEXT NOT NULL, cnt INTEGER NOT NULL, PRIMARY KEY(idx, key)) WITHOUT ROWID;"
    "CREATE TABLE meta(name TEXT PRIMARY KEY, value INTEGER NOT NULL);"
    "INSERT INTO meta VALUES('uniquenum', 0);";

static int createfile(const char *file)
{
    sqlite3 *db = NULL;
    unlink(file);
    int rc = sqlite3_open_v2(file, &db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE, NULL);
    if (rc == SQLITE_OK) rc = sqlite3_exec(db, schema, NULL, NULL, NULL);
    sqlite3_close(db);
    return rc == SQLITE_OK;
}

EXPORT int NLCDB_Create(const wchar *file)
{
    char *f = path8(file);
    int r = f && createfile(f);
    free(f);
    return r ? 1 : fail(NULL, NLCDE_CREATEFAILED);
}

EXPORT void *NLCDB_Open(const wchar *file, int lockFile, int readOnly)
{
    char *f = path8(file);
    Db *h = f ? opendb(f, lockFile, readOnly) : NULL;
    free(f);
    return h;
}

EXPORT int NLCDB_Close(Db *h)
{
    if (!h) return fail(NULL, NLCDE_CLOSEFAILED);
    int rc = sqlite3_close(h->db);
    free(h);
    return rc == SQLITE_OK ? 1 : fail(NULL, NLCDE_CLOSEFAILED);
}

/* Every statement commits on its own, so there is nothing left to write. */
EXPORT int NLCDB_Flush(Db *h) { return h ? ok(h) : fail(NULL, NLCDE_FLUSHFAILED); }

EXPORT int NLCDB_Insert(Db *h, int idx, const wchar *key, const unsigned char *rec, int len, int *tooBig)
{
    *tooBig = len > TOOBIG;
    if (!checkidx(h, idx, NINDEX) || wlen(key) == 0 || wlen(key) > KEYMAX || len < 0) return fail(h, NLCDE_BADPARM);
    if (h->readOnly) return fail(h, NLCDE_WRITEFAILED);
    sqlite3_stmt *st = prep(h, "INSERT INTO rec VALUES(?1, ?2, ?3)");
    if (!st) return fail(h, NLCDE_WRITEFAILED);
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, key, wlen(key));
    if (len > 0 && rec) sqlite3_bind_blob(st, 3, rec, len, SQLITE_STATIC); else sqlite3_bind_zeroblob(st, 3, 0);
    int rc = sqlite3_step(st);
    sqlite3_finalize(st);
    if (rc != SQLITE_DONE) return failrc(h, rc, NLCDE_WRITEFAILED);
    setcursor(h, idx, 1, key, wlen(key));
    return ok(h);
}

EXPORT int NLCDB_Update(Db *h, int idx, const unsigned char *rec, int len)
{
    if (!checkidx(h, idx, NINDEX) || len < 0) return fail(h, NLCDE_BADPARM);
    if (h->readOnly) return fail(h, NLCDE_WRITEFAILED);
    if (h->cur[idx].state != 1) return fail(h, NLCDE_NOTFOUND);
    sqlite3_stmt *st = prep(h, "UPDATE rec SET data=?3 WHERE idx=?1 AND key=?2");
    if (!st) return fail(h, NLCDE_WRITEFAILED);
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, h->cur[idx].key, h->cur[idx].len);
    if (len > 0 && rec) sqlite3_bind_blob(st, 3, rec, len, SQLITE_STATIC); else sqlite3_bind_zeroblob(st, 3, 0);
    int rc = sqlite3_step(st);
    sqlite3_finalize(st);
    if (rc != SQLITE_DONE) return failrc(h, rc, NLCDE_WRITEFAILED);
    return sqlite3_changes(h->db) ? ok(h) : fail(h, NLCDE_NOTFOUND);
}

EXPORT int NLCDB_Find(Db *h, int idx, const wchar *key)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM);
    int r = seek(h, idx, "SELECT key FROM rec WHERE idx=?1 AND key=?2", key, wlen(key), NLCDE_READFAILED);
    if (r == 0) setcursor(h, idx, 2, key ? key : empty, wlen(key));
    return r > 0;
}

/* 0 key match, 1 cursor on the next greater key, 2 no key at or after it (cursor left between
 * the last key and the end), 3 failed. */
EXPORT int NLCDB_FindNearest(Db *h, int idx, const wchar *key)
{
    if (!checkidx(h, idx, NINDEX)) { fail(h, NLCDE_BADPARM); return 3; }
    int r = seek(h, idx, "SELECT key FROM rec WHERE idx=?1 AND key>=?2 ORDER BY key LIMIT 1", key, wlen(key), NLCDE_READFAILED);
    if (r < 0) return 3;
    if (r == 0) { setcursor(h, idx, 2, key ? key : empty, wlen(key)); return 2; }
    return h->cur[idx].len == wlen(key) && memcmp(h->cur[idx].key, key, h->cur[idx].len * 2) == 0 ? 0 : 1;
}

EXPORT int NLCDB_FindFirst(Db *h, int idx)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM);
    return seek(h, idx, "SELECT key FROM rec WHERE idx=?1 ORDER BY key LIMIT 1", NULL, 0, NLCDE_READFIRSTFAILED) > 0;
}

EXPORT int NLCDB_FindLast(Db *h, int idx)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM);
    return seek(h, idx, "SELECT key FROM rec WHERE idx=?1 ORDER BY key DESC LIMIT 1", NULL, 0, NLCDE_READFIRSTFAILED) > 0;
}

EXPORT int NLCDB_FindNext(Db *h, int idx)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM);
    if (!h->cur[idx].state) return fail(h, NLCDE_NOTFOUND);
    return seek(h, idx, "SELECT key FROM rec WHERE idx=?1 AND key>?2 ORDER BY key LIMIT 1", h->cur[idx].key, h->cur[idx].len, NLCDE_READNEXTFAILED) > 0;
}

EXPORT int NLCDB_FindPrevious(Db *h, int idx)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM);
    if (!h->cur[idx].state) return fail(h, NLCDE_NOTFOUND);
    return seek(h, idx, "SELECT key FROM rec WHERE idx=?1 AND key<?2 ORDER BY key DESC LIMIT 1", h->cur[idx].key, h->cur[idx].len, NLCDE_READNEXTFAILED) > 0;
}

/* Reads the record under the cursor; copies at most len bytes into buf when buf is given,
 * and returns its length (or -1). */
static int readcur(Db *h, int idx, unsigned char *buf, int len)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM) - 1;
    if (h->cur[idx].state != 1) return fail(h, NLCDE_NOTFOUND) - 1;
    sqlite3_stmt *st = prep(h, "SELECT data FROM rec WHERE idx=?1 AND key=?2");
    if (!st) return fail(h, NLCDE_READFAILED) - 1;
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, h->cur[idx].key, h->cur[idx].len);
    int rc = sqlite3_step(st), n = -1;
    if (rc == SQLITE_ROW) {
        const void *data = sqlite3_column_blob(st, 0);
        n = sqlite3_column_bytes(st, 0);
        if (buf && len > 0 && n > 0) memcpy(buf, data, n < len ? n : len);
        ok(h);
    } else if (rc == SQLITE_DONE) fail(h, NLCDE_NOTFOUND);
    else failrc(h, rc, NLCDE_READFAILED);
    sqlite3_finalize(st);
    return n;
}

EXPORT int NLCDB_Read(Db *h, int idx, unsigned char *rec, int len) { return readcur(h, idx, rec, len) >= 0; }
EXPORT int NLCDB_Length(Db *h, int idx) { int n = readcur(h, idx, NULL, 0); return n < 0 ? 0 : n; }
/* Records are kept uncompressed, so the stored and the raw length are the same. */
EXPORT int NLCDB_RawLength(Db *h, int idx) { return NLCDB_Length(h, idx); }

EXPORT int NLCDB_Delete(Db *h, int idx, const wchar *key)
{
    int rc;
    if (!checkidx(h, idx, NINDEX) || wlen(key) == 0) return fail(h, NLCDE_BADPARM);
    if (h->readOnly) return fail(h, NLCDE_WRITEFAILED);
    int n = exec2(h, "DELETE FROM rec WHERE idx=?1 AND key=?2", idx, key, NULL, &rc);
    if (n < 0) return failrc(h, rc, NLCDE_WRITEFAILED);
    if (n == 0) return fail(h, NLCDE_NOTFOUND);
    exec2(h, "DELETE FROM lck WHERE idx=?1 AND key=?2", idx, key, NULL, &rc);
    /* A cursor on the deleted key stays at its place, so FindNext goes on to the next key. */
    Cursor *c = &h->cur[idx];
    if (c->state == 1 && c->len == wlen(key) && memcmp(c->key, key, c->len * 2) == 0) c->state = 2;
    return ok(h);
}

/* An owner on this host whose process has ended holds no lock any more. */
static int alive(const char *who)
{
    const char *colon = strrchr(who, ':');
    if (strcmp(who, me()) == 0 || !colon || strncmp(who, me(), colon - who + 1) != 0) return 1;
    return kill(atoi(colon + 1), 0) == 0 || errno != ESRCH;
}

/* The lock row of (idx, key): 1 and its owner and count, 0 when none is alive, -1 on failure. */
static int getlock(Db *h, int idx, const wchar *key, int keylen, char *who, int *cnt)
{
    sqlite3_stmt *st = prep(h, "SELECT owner, cnt FROM lck WHERE idx=?1 AND key=?2");
    if (!st) return -1;
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, key, keylen);
    int rc = sqlite3_step(st), r = rc == SQLITE_ROW ? 1 : rc == SQLITE_DONE ? 0 : -1;
    if (r == 1) {
        snprintf(who, 300, "%s", (const char *)sqlite3_column_text(st, 0));
        *cnt = sqlite3_column_int(st, 1);
        if (!alive(who)) r = 0, *cnt = 0;
    }
    sqlite3_finalize(st);
    return r;
}

/* Adds delta (+1 lock, -1 unlock) to our lock count on (idx, key), in one write transaction. */
static int changelock(Db *h, int idx, const wchar *key, int keylen, int delta)
{
    int code = delta > 0 ? NLCDE_LOCKFAILED : NLCDE_UNLOCKFAILED, cnt = 0, rc;
    char who[300] = "";
    if ((rc = sqlite3_exec(h->db, "BEGIN IMMEDIATE", NULL, NULL, NULL)) != SQLITE_OK) return failrc(h, rc, code);
    int r = getlock(h, idx, key, keylen, who, &cnt);
    if (r < 0 || (r == 1 && strcmp(who, me()) != 0) || cnt + delta < 0) {
        sqlite3_exec(h->db, "ROLLBACK", NULL, NULL, NULL);
        return fail(h, code);
    }
    sqlite3_stmt *st = prep(h, cnt + delta ? "INSERT OR REPLACE INTO lck VALUES(?1, ?2, ?3, ?4)" : "DELETE FROM lck WHERE idx=?1 AND key=?2");
    if (st) {
        sqlite3_bind_int(st, 1, idx);
        bindkey(st, 2, key, keylen);
        if (cnt + delta) { sqlite3_bind_text(st, 3, me(), -1, SQLITE_STATIC); sqlite3_bind_int(st, 4, cnt + delta); }
        rc = sqlite3_step(st);
        sqlite3_finalize(st);
    }
    if (!st || rc != SQLITE_DONE || (rc = sqlite3_exec(h->db, "COMMIT", NULL, NULL, NULL)) != SQLITE_OK) {
        sqlite3_exec(h->db, "ROLLBACK", NULL, NULL, NULL);
        return failrc(h, rc, code);
    }
    return ok(h);
}

/* 1 when (idx, key) is locked (by anyone, or by this process when byUs), else 0. */
static int testlock(Db *h, int idx, const wchar *key, int keylen, int byUs)
{
    char who[300] = "";
    int cnt = 0, r = getlock(h, idx, key, keylen, who, &cnt);
    if (r < 0) return fail(h, NLCDE_READFAILED);
    ok(h);
    return r == 1 && (!byUs || strcmp(who, me()) == 0);
}

#define ONRECORD(h, idx, code) if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM); \
    if (h->cur[idx].state != 1) return fail(h, code)
EXPORT int NLCDB_Lock(Db *h, int idx) { ONRECORD(h, idx, NLCDE_LOCKFAILED); return changelock(h, idx, h->cur[idx].key, h->cur[idx].len, 1); }
EXPORT int NLCDB_Unlock(Db *h, int idx) { ONRECORD(h, idx, NLCDE_UNLOCKFAILED); return changelock(h, idx, h->cur[idx].key, h->cur[idx].len, -1); }
EXPORT int NLCDB_IsLocked(Db *h, int idx) { ONRECORD(h, idx, NLCDE_NOTFOUND); return testlock(h, idx, h->cur[idx].key, h->cur[idx].len, 0); }
EXPORT int NLCDB_IsLockedByUs(Db *h, int idx) { ONRECORD(h, idx, NLCDE_NOTFOUND); return testlock(h, idx, h->cur[idx].key, h->cur[idx].len, 1); }

/* Named semaphores live beside the record locks under index 16. */
EXPORT int NLCDB_SemLock(Db *h, const wchar *key) { return h && wlen(key) ? changelock(h, SEMINDEX, key, wlen(key), 1) : fail(h, NLCDE_BADPARM); }
EXPORT int NLCDB_SemUnlock(Db *h, const wchar *key) { return h && wlen(key) ? changelock(h, SEMINDEX, key, wlen(key), -1) : fail(h, NLCDE_BADPARM); }
EXPORT int NLCDB_IsSemLocked(Db *h, const wchar *key) { return h && wlen(key) ? testlock(h, SEMINDEX, key, wlen(key), 0) : fail(h, NLCDE_BADPARM); }
EXPORT int NLCDB_IsSemLockedByUs(Db *h, const wchar *key) { return h && wlen(key) ? testlock(h, SEMINDEX, key, wlen(key), 1) : fail(h, NLCDE_BADPARM); }

EXPORT int NLCDB_CurKey(Db *h, int idx, wchar *key)
{
    if (!checkidx(h, idx, NINDEX)) return fail(h, NLCDE_BADPARM);
    if (h->cur[idx].state != 1) return fail(h, NLCDE_NOTFOUND);
    memcpy(key, h->cur[idx].key, (h->cur[idx].len + 1) * 2);
    return ok(h);
}

/* A digit of new keys strictly between ca and cb, nearest the middle, or -1. '0' is never
 * picked, so a created key never ends in it and there is always room before it. */
static int pickdigit(int ca, int cb)
{
    static const char digits[] = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
    int lo = -1, hi = -1;
    for (int i = 0; digits[i]; i++)
        if (digits[i] > ca && digits[i] < cb) { if (lo < 0) lo = i; hi = i; }
    return lo < 0 ? -1 : digits[(lo + hi) / 2];
}

/* Writes into out a key k with a < k < b (b NULL: no upper bound); returns its length or 0. */
static int midkey(const wchar *a, int la, const wchar *b, int lb, wchar *out)
{
    for (int i = 0, n = 0; n < KEYMAX; i++) {
        int ca = i < la ? a[i] : -1;
        int cb = !b ? 0x10000 : i < lb ? b[i] : -2;
        if (cb == -2) return 0;
        if (ca == cb) { out[n++] = ca; continue; }
        int d = pickdigit(ca, cb);
        if (d >= 0) { out[n++] = d; out[n] = 0; return n; }
        if (ca >= 0) { out[n++] = ca; b = NULL; }               /* a's prefix is already below b */
        else if (cb > '0') { out[n++] = '0'; b = NULL; }
        else if (i + 1 < lb) out[n++] = cb;
        else if (cb > 1) { out[n++] = cb - 1; b = NULL; }
        else return 0;
    }
    return 0;
}

/* A new key sorting right after insertAfter (NULL or empty: before the first key) and before
 * its next key. Nothing is written; the caller inserts under the key. */
EXPORT int NLCDB_CreateKey(Db *h, int idx, const wchar *insertAfter, wchar *key)
{
    if (!checkidx(h, idx, NINDEX) || wlen(insertAfter) > KEYMAX) return fail(h, NLCDE_BADPARM);
    sqlite3_stmt *st = prep(h, "SELECT key FROM rec WHERE idx=?1 AND key>?2 ORDER BY key LIMIT 1");
    if (!st) return fail(h, NLCDE_READFAILED);
    sqlite3_bind_int(st, 1, idx);
    bindkey(st, 2, insertAfter, wlen(insertAfter));
    int rc = sqlite3_step(st), n = 0;
    if (rc == SQLITE_ROW)
        n = midkey(insertAfter, wlen(insertAfter), sqlite3_column_text16(st, 0), sqlite3_column_bytes16(st, 0) / 2, key);
    else if (rc == SQLITE_DONE)
        n = midkey(insertAfter, wlen(insertAfter), NULL, 0, key);
    sqlite3_finalize(st);
    if (rc != SQLITE_ROW && rc != SQLITE_DONE) return failrc(h, rc, NLCDE_READFAILED);
    return n ? ok(h) : fail(h, NLCDE_BADPARM);
}

/* Renames a record and its lock; cursors stay where they are. */
EXPORT int NLCDB_ChangeKey(Db *h, int idx, const wchar *oldKey, const wchar *newKey)
{
    int rc;
    if (!checkidx(h, idx, NINDEX) || !wlen(oldKey) || !wlen(newKey) || wlen(newKey) > KEYMAX) return fail(h, NLCDE_BADPARM);
    if (h->readOnly) return fail(h, NLCDE_WRITEFAILED);
    int n = exec2(h, "UPDATE rec SET key=?3 WHERE idx=?1 AND key=?2", idx, oldKey, newKey, &rc);
    if (n < 0) return failrc(h, rc, NLCDE_WRITEFAILED);
    if (n == 0) return fail(h, NLCDE_NOTFOUND);
    exec2(h, "UPDATE OR REPLACE lck SET key=?3 WHERE idx=?1 AND key=?2", idx, oldKey, newKey, &rc);
    return ok(h);
}

EXPORT int NLCDB_LastError(Db *h, wchar *buf, int size)
{
    int code = h ? h->error : lastOpenError;
    const char *msg = code >= 0 && code <= NLCDE_FLUSHFAILED ? messages[code] : "Unknown error";
    int i = 0;
    if (buf && size > 0) {
        for (; msg[i] && i < size - 1; i++) buf[i] = msg[i];
        buf[i] = 0;
    }
    return code;
}

EXPORT int NLCDB_UniqueNum(Db *h)
{
    if (!h) return fail(h, NLCDE_BADPARM);
    if (h->readOnly) return fail(h, NLCDE_WRITEFAILED);
    sqlite3_stmt *st = prep(h, "UPDATE meta SET value=value+1 WHERE name='uniquenum' RETURNING value");
    if (!st) return fail(h, NLCDE_WRITEFAILED);
    int rc = sqlite3_step(st), n = rc == SQLITE_ROW ? sqlite3_column_int(st, 0) : 0;
    if (rc == SQLITE_ROW) rc = sqlite3_step(st);
    sqlite3_finalize(st);
    return rc == SQLITE_DONE ? (ok(h), n) : failrc(h, rc, NLCDE_WRITEFAILED);
}

/* Writes the integrity check of oldFile into errFile (when given); 1 when it is sound. */
EXPORT int NLCDB_Check(const wchar *oldFile, const wchar *errFile)
{
    char *f = path8(oldFile), *e = errFile ? path8(errFile) : NULL;
    Db *h = f ? opendb(f, 0, 1) : NULL;
    int good = 0;
    if (h) {
        sqlite3_stmt *st = prep(h, "PRAGMA integrity_check");
        FILE *out = e ? fopen(e, "w") : NULL;
        while (st && sqlite3_step(st) == SQLITE_ROW) {
            const char *line = (const char *)sqlite3_column_text(st, 0);
            good = good || strcmp(line, "ok") == 0;
            if (out) fprintf(out, "%s\n", line);
        }
        sqlite3_finalize(st);
        if (out) fclose(out);
        NLCDB_Close(h);
    }
    free(f); free(e);
    return good ? 1 : fail(NULL, NLCDE_CHECKFAILED);
}

/* Copies the records and the unique number of oldFile into a new file newFile (no locks). */
static int copyfile(const wchar *oldFile, const wchar *newFile)
{
    char *o = path8(oldFile), *n = path8(newFile);
    int good = 0;
    if (o && n && validfile(o) && strcmp(o, n) != 0 && createfile(n)) {
        Db *h = opendb(n, 0, 0);
        sqlite3_stmt *st = h ? prep(h, "ATTACH ?1 AS old") : NULL;
        if (st) {
            sqlite3_bind_text(st, 1, o, -1, SQLITE_STATIC);
            good = sqlite3_step(st) == SQLITE_DONE;
            sqlite3_finalize(st);
        }
        good = good && sqlite3_exec(h->db, "BEGIN; INSERT INTO rec SELECT * FROM old.rec;"
            "UPDATE meta SET value=(SELECT value FROM old.meta WHERE name='uniquenum') WHERE name='uniquenum'; COMMIT;",
            NULL, NULL, NULL) == SQLITE_OK;
        if (h) NLCDB_Close(h);
    }
    free(o); free(n);
    return good;
}

EXPORT int NLCDB_Rebuild(const wchar *oldFile, const wchar *newFile) { return copyfile(oldFile, newFile) ? 1 : fail(NULL, NLCDE_REBUILDFAILED); }
/* There is one file format, so converting is a copy into a new file. */
EXPORT int NLCDB_Convert(const wchar *oldFile, const wchar *newFile) { return copyfile(oldFile, newFile) ? 1 : fail(NULL, NLCDE_OLDVER); }

/* zlib helpers. pDest must hold the result: compressBound(srcLen) bytes for Deflate, the raw
 * length for Inflate; *pDestLen receives the length written. */
EXPORT int NLCDB_Deflate(unsigned char *dest, uint32_t *destLen, const unsigned char *src, uint32_t srcLen, int level)
{
    uLongf n = compressBound(srcLen);
    int rc = compress2(dest, &n, src, srcLen, level < 0 || level > 9 ? Z_DEFAULT_COMPRESSION : level);
    *destLen = rc == Z_OK ? (uint32_t)n : 0;
    return rc == Z_OK ? 1 : fail(NULL, NLCDE_DEFLATEFAILED);
}

EXPORT int NLCDB_Inflate(unsigned char *dest, uint32_t *destLen, const unsigned char *src, uint32_t srcLen, int level)
{
    uLongf n = UINT32_MAX;
    int rc = uncompress(dest, &n, src, srcLen);
    *destLen = rc == Z_OK ? (uint32_t)n : 0;
    return rc == Z_OK ? 1 : fail(NULL, NLCDE_INFLATEFAILED);
}

EXPORT int NLCDB_IsReadOnly(Db *h) { return h ? (ok(h), h->readOnly) : fail(h, NLCDE_BADPARM); }
EXPORT int NLCDB_WasOpenedForWrite(Db *h) { return h ? (ok(h), h->openedForWrite) : fail(h, NLCDE_BADPARM); }

EXPORT int NLCDB_IsCIndexPC(const wchar *file)
{
    char *f = path8(file);
    int r = f && validfile(f);
    free(f);
    return r;
}
