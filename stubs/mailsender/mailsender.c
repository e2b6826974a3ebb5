/*
 * Stand-in for the vendor's native mail library mailsender.dll, which can't be had.
 * It exports every entry point that 001_MailSenderInterop declares and sends the mail by SMTP
 * through libcurl. Strings arrive as UTF-16 (LPWStr), results are the ErrorCode values of the
 * Interop classes, the encryption is Types.EncryptionType.
 */
#include <curl/curl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
#else
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif

enum { RESULT_OK = 0, LOGIN_FAILED = 1, SEND_FAILED = 2, ABORTED_BY_CALLBACK = 3, UNKNOWN = 4 };
enum { ENCRYPTION_NONE = 0, ENCRYPTION_STARTTLS = 1, ENCRYPTION_SSL = 2 };

typedef uint16_t wchar16;
typedef int (CALL *progress_callback)(int64_t total_bytes, int64_t current_bytes);

/* ---- strings ---- */

typedef struct { char *data; size_t len, cap; } buffer;

static void put(buffer *b, const char *s, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        b->cap = (b->len + n + 1) * 2;
        b->data = realloc(b->data, b->cap);
    }
    memcpy(b->data + b->len, s, n);
    b->len += n;
    b->data[b->len] = 0;
}

static void puts_(buffer *b, const char *s) { put(b, s, strlen(s)); }

/* UTF-16 to a new UTF-8 string; NULL gives "". */
static char *utf8(const wchar16 *s)
{
    buffer b = {0};
    puts_(&b, "");
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        char o[4];
        size_t n;
        if (c < 0x80) { o[0] = (char)c; n = 1; }
        else if (c < 0x800) { o[0] = (char)(0xC0 | c >> 6); o[1] = (char)(0x80 | (c & 0x3F)); n = 2; }
        else if (c < 0x10000) { o[0] = (char)(0xE0 | c >> 12); o[1] = (char)(0x80 | (c >> 6 & 0x3F)); o[2] = (char)(0x80 | (c & 0x3F)); n = 3; }
        else { o[0] = (char)(0xF0 | c >> 18); o[1] = (char)(0x80 | (c >> 12 & 0x3F)); o[2] = (char)(0x80 | (c >> 6 & 0x3F)); o[3] = (char)(0x80 | (c & 0x3F)); n = 4; }
        put(&b, o, n);
    }
    return b.data;
}

static void set(char **field, const wchar16 *value)
{
    free(*field);
    *field = utf8(value);
}

static void base64(buffer *b, const unsigned char *s, size_t n, int wrap)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    for (size_t i = 0; i < n; i += 3) {
        uint32_t v = (uint32_t)s[i] << 16 | (i + 1 < n ? s[i + 1] << 8 : 0) | (i + 2 < n ? s[i + 2] : 0);
        char o[4] = { t[v >> 18], t[v >> 12 & 63], i + 1 < n ? t[v >> 6 & 63] : '=', i + 2 < n ? t[v & 63] : '=' };
        put(b, o, 4);
        if (wrap && (i / 3 + 1) % 19 == 0 && i + 3 < n)
            puts_(b, "\r\n");
    }
}

/* Header text: plain when it is printable ASCII, else RFC 2047 encoded words of whole characters. */
static void header_text(buffer *b, const char *s)
{
    size_t n = strlen(s), i;
    for (i = 0; i < n && s[i] >= 0x20 && s[i] < 0x7F; i++) {}
    if (i == n && !strstr(s, "=?")) {
        puts_(b, s);
        return;
    }
    for (i = 0; i < n;) {
        size_t k = n - i > 45 ? 45 : n - i;
        while (i + k < n && (s[i + k] & 0xC0) == 0x80)
            k--;
        if (i)
            puts_(b, "\r\n ");
        puts_(b, "=?UTF-8?B?");
        base64(b, (const unsigned char *)s + i, k, 0);
        puts_(b, "?=");
        i += k;
    }
}

static void address(buffer *b, const char *name, const char *mail)
{
    if (*name) {
        header_text(b, name);
        puts_(b, " ");
    }
    puts_(b, "<");
    puts_(b, mail);
    puts_(b, ">");
}

/* "file:///C:/a%20b.jpg" or "file:///tmp/a.jpg" to the native path. */
static char *uri_to_path(const char *uri)
{
    const char *p = uri;
    if (strncmp(p, "file://", 7) == 0)
        p += 7;
    buffer b = {0};
    puts_(&b, "");
    for (; *p; p++) {
        unsigned int c;
        if (*p == '%' && sscanf(p + 1, "%2x", &c) == 1) {
            char o = (char)c;
            put(&b, &o, 1);
            p += 2;
        } else
            put(&b, p, 1);
    }
#ifdef _WIN32
    if (b.data[0] == '/' && b.data[1] && b.data[2] == ':')
        memmove(b.data, b.data + 1, b.len);
#endif
    return b.data;
}

static int read_file(const char *path, buffer *out)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return 0;
    char chunk[65536];
    size_t n;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
        put(out, chunk, n);
    fclose(f);
    return 1;
}

/* ---- SMTP ---- */

static CURL *open_server(const char *hostname, int port, int encryption, const char *username, const char *password)
{
    char url[1024];
    snprintf(url, sizeof url, "%s://%s:%d", encryption == ENCRYPTION_SSL ? "smtps" : "smtp", hostname, port);
    CURL *curl = curl_easy_init();
    curl_easy_setopt(curl, CURLOPT_URL, url);
    if (encryption == ENCRYPTION_STARTTLS)
        curl_easy_setopt(curl, CURLOPT_USE_SSL, (long)CURLUSESSL_ALL);
    if (*username) {
        curl_easy_setopt(curl, CURLOPT_USERNAME, username);
        curl_easy_setopt(curl, CURLOPT_PASSWORD, password);
    }
    curl_easy_setopt(curl, CURLOPT_CONNECTTIMEOUT, 30L);
    return curl;
}

static int result_of(CURLcode code, int failure)
{
    switch (code) {
    case CURLE_OK: return RESULT_OK;
    case CURLE_LOGIN_DENIED: return LOGIN_FAILED;
    case CURLE_ABORTED_BY_CALLBACK: return ABORTED_BY_CALLBACK;
    default: return failure;
    }
}

/* ---- start-up entry points ---- */

EXPORT int CALL MAILSENDER_InitStartup(void)
{
    return curl_global_init(CURL_GLOBAL_DEFAULT) == CURLE_OK ? 0 : 1;
}

EXPORT int CALL MAILSENDER_ShutDown(void)
{
    curl_global_cleanup();
    return 0;
}

EXPORT int MAILSENDER_OnWindowShown(void *window_handle)
{
    (void)window_handle;
    return 1;
}

EXPORT void MAILSENDER_AddProxyLogManager(void *log_manager)
{
    (void)log_manager;
}

EXPORT void CALL MAILSENDER_Init_Crashhandler(const wchar16 *crash_file_path, const wchar16 *application, const wchar16 *version)
{
    (void)crash_file_path;
    (void)application;
    (void)version;
}

EXPORT int32_t MAILSENDER_InitGui(const wchar16 *application, const wchar16 *product, const wchar16 *version,
                                  int32_t is_beta, const wchar16 *registry_key, const wchar16 *language)
{
    (void)application;
    (void)product;
    (void)version;
    (void)is_beta;
    (void)registry_key;
    (void)language;
    return 0;
}

/* ---- login test ---- */

typedef struct {
    char *username, *password, *hostname, *email;
    int port, encryption;
} login_test;

EXPORT void *CALL LOGINTESTER_createLoginTestParameters(void)
{
    login_test *t = calloc(1, sizeof *t);
    t->username = utf8(NULL);
    t->password = utf8(NULL);
    t->hostname = utf8(NULL);
    t->email = utf8(NULL);
    return t;
}

EXPORT void CALL LOGINTESTER_CLoginTestParameters_setUsername(login_test *t, const wchar16 *s) { set(&t->username, s); }
EXPORT void CALL LOGINTESTER_CLoginTestParameters_setPassword(login_test *t, const wchar16 *s) { set(&t->password, s); }
EXPORT void CALL LOGINTESTER_CLoginTestParameters_setHostname(login_test *t, const wchar16 *s) { set(&t->hostname, s); }
EXPORT void CALL LOGINTESTER_CLoginTestParameters_setEmail(login_test *t, const wchar16 *s) { set(&t->email, s); }
EXPORT void CALL LOGINTESTER_CLoginTestParameters_setPort(login_test *t, int port) { t->port = port; }
EXPORT void CALL LOGINTESTER_CLoginTestParameters_setEncryption(login_test *t, int encryption) { t->encryption = encryption; }

/* Connects, starts TLS as set and authenticates; no mail is sent. */
EXPORT int CALL LOGINTESTER_CLoginTestParameters_loginTest(login_test *t)
{
    CURL *curl = open_server(t->hostname, t->port, t->encryption, t->username, t->password);
    curl_easy_setopt(curl, CURLOPT_CONNECT_ONLY, 1L);
    CURLcode code = curl_easy_perform(curl);
    curl_easy_cleanup(curl);
    return result_of(code, code == CURLE_COULDNT_CONNECT ? UNKNOWN : LOGIN_FAILED);
}

/* ---- send mail ---- */

typedef struct {
    char *username, *password, *hostname, *from, *from_name, *subject, *body;
    int port, encryption;
    size_t recipients, attachments;
    char **recipient, **recipient_name, **attachment_uri, **attachment_name;
    progress_callback progress;
} send_mail;

EXPORT void *CALL MAILSENDER_createSendMailParameters(void)
{
    send_mail *m = calloc(1, sizeof *m);
    char **texts[] = { &m->username, &m->password, &m->hostname, &m->from, &m->from_name, &m->subject, &m->body };
    for (size_t i = 0; i < sizeof texts / sizeof *texts; i++)
        *texts[i] = utf8(NULL);
    return m;
}

EXPORT void CALL MAILSENDER_CSendMailParameters_setUsername(send_mail *m, const wchar16 *s) { set(&m->username, s); }
EXPORT void CALL MAILSENDER_CSendMailParameters_setPassword(send_mail *m, const wchar16 *s) { set(&m->password, s); }
EXPORT void CALL MAILSENDER_CSendMailParameters_setHostname(send_mail *m, const wchar16 *s) { set(&m->hostname, s); }
EXPORT void CALL MAILSENDER_CSendMailParameters_setPort(send_mail *m, int port) { m->port = port; }
EXPORT void CALL MAILSENDER_CSendMailParameters_setEncryption(send_mail *m, int encryption) { m->encryption = encryption; }
EXPORT void CALL MAILSENDER_CSendMailParameters_setSubject(send_mail *m, const wchar16 *s) { set(&m->subject, s); }
EXPORT void CALL MAILSENDER_CSendMailParameters_setBody(send_mail *m, const wchar16 *s) { set(&m->body, s); }
EXPORT void CALL MAILSENDER_CSendMailParameters_setProgressCallback(send_mail *m, progress_callback callback) { m->progress = callback; }

EXPORT void CALL MAILSENDER_CSendMailParameters_setFrom(send_mail *m, const wchar16 *from, const wchar16 *display_name)
{
    set(&m->from, from);
    set(&m->from_name, display_name);
}

static void append(char ***list, size_t count, const wchar16 *value)
{
    *list = realloc(*list, (count + 1) * sizeof **list);
    (*list)[count] = utf8(value);
}

EXPORT void CALL MAILSENDER_CSendMailParameters_addRecipient(send_mail *m, const wchar16 *address, const wchar16 *display_name)
{
    append(&m->recipient, m->recipients, address);
    append(&m->recipient_name, m->recipients++, display_name);
}

EXPORT void CALL MAILSENDER_CSendMailParameters_addAttachment(send_mail *m, const wchar16 *uri, const wchar16 *filename)
{
    append(&m->attachment_uri, m->attachments, uri);
    append(&m->attachment_name, m->attachments++, filename);
}

/* The MIME message: text/plain UTF-8 body and each attachment, all base64. */
static int build_message(const send_mail *m, buffer *b)
{
    const char *boundary = "=_mailsender_part_boundary";
    char date[64];
    time_t now = time(NULL);
    strftime(date, sizeof date, "%a, %d %b %Y %H:%M:%S +0000", gmtime(&now));
    puts_(b, "Date: ");
    puts_(b, date);
    puts_(b, "\r\nFrom: ");
    address(b, m->from_name, m->from);
    puts_(b, "\r\nTo: ");
    for (size_t i = 0; i < m->recipients; i++) {
        if (i)
            puts_(b, ",\r\n ");
        address(b, m->recipient_name[i], m->recipient[i]);
    }
    puts_(b, "\r\nSubject: ");
    header_text(b, m->subject);
    puts_(b, "\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"");
    puts_(b, boundary);
    puts_(b, "\"\r\n\r\n--");
    puts_(b, boundary);
    puts_(b, "\r\nContent-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: base64\r\n\r\n");
    buffer body = {0};
    puts_(&body, "");
    for (const char *p = m->body; *p; p++) {
        if (*p == '\n' && (p == m->body || p[-1] != '\r'))
            puts_(&body, "\r");
        put(&body, p, 1);
    }
    base64(b, (const unsigned char *)body.data, body.len, 1);
    free(body.data);
    for (size_t i = 0; i < m->attachments; i++) {
        char *path = uri_to_path(m->attachment_uri[i]);
        buffer file = {0};
        int ok = read_file(path, &file);
        free(path);
        if (!ok)
            return 0;
        buffer name = {0};
        header_text(&name, m->attachment_name[i]);
        puts_(b, "\r\n--");
        puts_(b, boundary);
        puts_(b, "\r\nContent-Type: application/octet-stream; name=\"");
        puts_(b, name.data);
        puts_(b, "\"\r\nContent-Disposition: attachment; filename=\"");
        puts_(b, name.data);
        puts_(b, "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
        base64(b, (const unsigned char *)file.data, file.len, 1);
        free(name.data);
        free(file.data);
    }
    puts_(b, "\r\n--");
    puts_(b, boundary);
    puts_(b, "--\r\n");
    return 1;
}

typedef struct {
    const buffer *message;
    size_t sent;
    progress_callback progress;
} upload;

static size_t read_message(char *out, size_t size, size_t count, void *user)
{
    upload *u = user;
    size_t n = u->message->len - u->sent;
    if (n > size * count)
        n = size * count;
    memcpy(out, u->message->data + u->sent, n);
    u->sent += n;
    if (n && u->progress && !u->progress((int64_t)u->message->len, (int64_t)u->sent))
        return CURL_READFUNC_ABORT;
    return n;
}

EXPORT int CALL MAILSENDER_CSendMailParameters_sendMail(send_mail *m)
{
    buffer message = {0};
    if (!build_message(m, &message)) {
        free(message.data);
        return SEND_FAILED;
    }
    /* A report of 0 sent bytes tells the caller that a new mail starts. */
    if (m->progress && !m->progress((int64_t)message.len, 0)) {
        free(message.data);
        return ABORTED_BY_CALLBACK;
    }
    char *from = malloc(strlen(m->from) + 3);
    sprintf(from, "<%s>", m->from);
    struct curl_slist *recipients = NULL;
    for (size_t i = 0; i < m->recipients; i++) {
        char *to = malloc(strlen(m->recipient[i]) + 3);
        sprintf(to, "<%s>", m->recipient[i]);
        recipients = curl_slist_append(recipients, to);
        free(to);
    }
    upload u = { &message, 0, m->progress };
    CURL *curl = open_server(m->hostname, m->port, m->encryption, m->username, m->password);
    curl_easy_setopt(curl, CURLOPT_MAIL_FROM, from);
    curl_easy_setopt(curl, CURLOPT_MAIL_RCPT, recipients);
    curl_easy_setopt(curl, CURLOPT_UPLOAD, 1L);
    curl_easy_setopt(curl, CURLOPT_INFILESIZE_LARGE, (curl_off_t)message.len);
    curl_easy_setopt(curl, CURLOPT_READFUNCTION, read_message);
    curl_easy_setopt(curl, CURLOPT_READDATA, &u);
    CURLcode code = curl_easy_perform(curl);
    curl_easy_cleanup(curl);
    curl_slist_free_all(recipients);
    free(from);
    free(message.data);
    return result_of(code, SEND_FAILED);
}
