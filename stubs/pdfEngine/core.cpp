// Stand-in for the native pdfEngine: strings, errors, library setup and text encoding. It renders
// nothing; the project's README says what it does and does not do.
#include "core.hpp"
#include <cstdio>
#include <cstring>
#include <map>
#include <fstream>
#include <sstream>
#include <sys/stat.h>

static std::map<uint64_t, std::string> g_strings;
static uint64_t g_nextString = 1;
static std::string g_lastDetail;
std::map<int32_t, std::vector<std::string>> g_fontPaths;

uint32_t newStr(const std::string& s) {
    g_strings[g_nextString] = s;
    return (uint32_t)g_nextString++;
}

E fail(E e, const std::string& detail) {
    g_lastDetail = detail;
    return e;
}

std::string str(const char* s) { return s ? s : ""; }

std::string toUTF8(const std::vector<uint16_t>& w) {
    std::string out;
    for (size_t i = 0; i < w.size(); i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < w.size()) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) out += (char)c;
        else if (c < 0x800) { out += (char)(0xC0 | c >> 6); out += (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out += (char)(0xE0 | c >> 12); out += (char)(0x80 | (c >> 6 & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
        else { out += (char)(0xF0 | c >> 18); out += (char)(0x80 | (c >> 12 & 0x3F)); out += (char)(0x80 | (c >> 6 & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
    }
    return out;
}

std::vector<uint16_t> toUTF16(const std::string& s) {
    std::vector<uint16_t> out;
    for (size_t i = 0; i < s.size();) {
        unsigned char b = s[i];
        int n = b < 0x80 ? 0 : b < 0xE0 ? 1 : b < 0xF0 ? 2 : 3;
        uint32_t c = n == 0 ? b : b & (0x3F >> n);
        for (int k = 1; k <= n && i + k < s.size(); k++) c = c << 6 | (s[i + k] & 0x3F);
        i += n + 1;
        if (c >= 0x10000) { c -= 0x10000; out.push_back(0xD800 + (c >> 10)); out.push_back(0xDC00 + (c & 0x3FF)); }
        else out.push_back((uint16_t)c);
    }
    return out;
}

std::string u16(const uint16_t* s) {
    std::vector<uint16_t> w;
    while (s && *s) w.push_back(*s++);
    return toUTF8(w);
}

bool isDir(const std::string& path) { struct stat st; return stat(path.c_str(), &st) == 0 && S_ISDIR(st.st_mode); }
bool isFile(const std::string& path) { struct stat st; return stat(path.c_str(), &st) == 0 && S_ISREG(st.st_mode); }

std::string readFile(const std::string& path) {
    std::ifstream f(path, std::ios::binary);
    std::stringstream ss;
    ss << f.rdbuf();
    return ss.str();
}

std::string baseName(const std::string& path) {
    size_t p = path.find_last_of('/');
    return p == std::string::npos ? path : path.substr(p + 1);
}

std::string stem(const std::string& path) {
    std::string b = baseName(path);
    size_t p = b.rfind('.');
    return p == std::string::npos ? b : b.substr(0, p);
}

std::string joinPath(const std::string& folder, const std::string& name) {
    return folder.empty() || folder.back() == '/' ? folder + name : folder + "/" + name;
}

std::string replaceAll(std::string s, const std::string& from, const std::string& to) {
    for (size_t p = 0; !from.empty() && (p = s.find(from, p)) != std::string::npos; p += to.size()) s.replace(p, from.size(), to);
    return s;
}

E writeFile(const std::string& path, const std::string& content) {
    size_t p = path.find_last_of('/');
    std::string folder = p == std::string::npos ? "." : path.substr(0, p ? p : 1);
    if (!isDir(folder)) return fail(eDestFolder, folder);
    std::ofstream f(path, std::ios::binary);
    if (!f || !f.write(content.data(), content.size())) return fail(eDestWrite, path);
    return eNone;
}

// The shortest form that reads back as d.
std::string fmtNum(double d) {
    char buf[64];
    for (int digits = 6; digits <= 17; digits++) {
        snprintf(buf, sizeof buf, "%.*g", digits, d);
        if (strtod(buf, nullptr) == d) break;
    }
    return buf;
}

Rec::Rec(const char* entry) : line(std::string("%PTB ") + entry) {}
Rec& Rec::operator()(const char* name, const std::string& value) { line += std::string(" ") + name + "=" + value; return *this; }
Rec& Rec::operator()(const char* name, const char* value) { return (*this)(name, value ? std::string(value) : std::string("(null)")); }
Rec& Rec::operator()(const char* name, double value) { return (*this)(name, fmtNum(value)); }
Rec& Rec::operator()(const char* name, int64_t value) { return (*this)(name, std::to_string(value)); }
Rec& Rec::operator()(const char* name, uint64_t value) { return (*this)(name, std::to_string(value)); }

std::string pdfEscape(const std::string& s) {
    std::string out;
    for (char c : s) {
        if (c == '(' || c == ')' || c == '\\') out += '\\';
        out += c;
    }
    return out;
}

std::string xmlEscape(const std::string& s) {
    return replaceAll(replaceAll(replaceAll(replaceAll(s, "&", "&amp;"), "<", "&lt;"), ">", "&gt;"), "\"", "&quot;");
}

// The PDF string that starts after the '(' at pos; pos ends after its ')'.
static std::string pdfString(const std::string& raw, size_t& pos) {
    std::string out;
    int depth = 1;
    for (; pos < raw.size(); pos++) {
        char c = raw[pos];
        if (c == '\\' && pos + 1 < raw.size()) { out += raw[++pos]; continue; }
        if (c == '(') depth++;
        if (c == ')' && --depth == 0) { pos++; break; }
        out += c;
    }
    return out;
}

std::vector<std::string> pdfStrings(const std::string& raw, const std::string& key) {
    std::vector<std::string> out;
    for (size_t p = raw.find(key); p != std::string::npos; p = raw.find(key, p + 1)) {
        size_t q = p + key.size();
        while (q < raw.size() && raw[q] == ' ') q++;
        if (q < raw.size() && raw[q] == '(') { q++; out.push_back(pdfString(raw, q)); }
    }
    return out;
}

// The text between "<num> 0 obj" and "endobj".
static std::string object(const std::string& raw, const std::string& num) {
    std::string head = num + " 0 obj";
    for (size_t p = raw.find(head); p != std::string::npos; p = raw.find(head, p + 1)) {
        if (p > 0 && isdigit((unsigned char)raw[p - 1])) continue;
        size_t end = raw.find("endobj", p);
        return raw.substr(p, end == std::string::npos ? std::string::npos : end - p);
    }
    return "";
}

// The strings of a content stream shown with Tj, a line each.
static std::string shownText(const std::string& content) {
    std::string text;
    for (size_t p = content.find('('); p != std::string::npos; p = content.find('(', p)) {
        p++;
        std::string s = pdfString(content, p);
        size_t q = content.find_first_not_of(" \r\n", p);
        if (q != std::string::npos && content.compare(q, 2, "Tj") == 0) text += (text.empty() ? "" : "\n") + s;
    }
    return text;
}

// Whether pos lies in the data of a stream (found by its /Length), such as an embedded file.
static bool inStream(const std::string& raw, size_t pos) {
    for (size_t p = raw.find("stream"); p != std::string::npos && p < pos; p = raw.find("stream", p + 1)) {
        size_t len = raw.rfind("/Length", p);
        if ((p >= 3 && raw.compare(p - 3, 3, "end") == 0) || len == std::string::npos || raw.find_first_of("\r\n", p) != p + 6) continue;
        size_t start = raw.find('\n', p) + 1;
        p = start + atoll(raw.c_str() + len + 7);
        if (pos < p) return true;
    }
    return false;
}

E loadPdf(const std::string& path, Pdf& pdf) {
    if (!isFile(path)) return fail(eSrcFile, path);
    pdf.raw = readFile(path);
    if (pdf.raw.compare(0, 5, "%PDF-") != 0) return fail(ePreflightNoPDF, path);
    for (const char* key : {"/Type /Page", "/Type/Page"}) {
        size_t len = strlen(key);
        for (size_t p = pdf.raw.find(key); p != std::string::npos; p = pdf.raw.find(key, p + 1)) {
            if ((p + len < pdf.raw.size() && pdf.raw[p + len] == 's') || inStream(pdf.raw, p)) continue;
            size_t start = pdf.raw.rfind("obj", p), end = pdf.raw.find("endobj", p);
            std::string page = pdf.raw.substr(start, end - start);
            std::string text;
            size_t c = page.find("/Contents");
            if (c != std::string::npos) {
                std::string num = page.substr(c + 9);
                num = num.substr(num.find_first_not_of(' '));
                text = shownText(object(pdf.raw, num.substr(0, num.find(' '))));
            }
            pdf.pages.push_back(text);
        }
    }
    size_t m = pdf.raw.find("/MediaBox");
    double x0, y0, x1, y1;
    if (m != std::string::npos && sscanf(pdf.raw.c_str() + m, "/MediaBox [%lf %lf %lf %lf]", &x0, &y0, &x1, &y1) == 4) {
        pdf.width = x1 - x0;
        pdf.height = y1 - y0;
    }
    return eNone;
}

std::string makePdf(const std::string& record, const std::vector<std::string>& pages, double width, double height,
                    const std::vector<std::string>& extra) {
    std::vector<std::string> objs;
    size_t n = pages.size();
    std::string kids;
    for (size_t i = 0; i < n; i++) kids += std::to_string(4 + 2 * i) + " 0 R ";
    objs.push_back("<< /Type /Catalog /Pages 2 0 R >>");
    objs.push_back("<< /Type /Pages /Kids [" + kids + "] /Count " + std::to_string(n) + " >>");
    objs.push_back("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
    for (size_t i = 0; i < n; i++) {
        objs.push_back("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + fmtNum(width) + " " + fmtNum(height) +
                       "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + std::to_string(5 + 2 * i) + " 0 R >>");
        std::string content = "BT /F1 12 Tf 72 720 Td";
        std::stringstream lines(pages[i]);
        for (std::string l; std::getline(lines, l);) content += " (" + pdfEscape(l) + ") Tj 0 -14 Td";
        content += " ET";
        objs.push_back("<< /Length " + std::to_string(content.size()) + " >>\nstream\n" + content + "\nendstream");
    }
    for (const std::string& x : extra) objs.push_back(x);
    std::string out = "%PDF-1.7\n" + record + "\n";
    std::vector<size_t> offsets;
    for (size_t i = 0; i < objs.size(); i++) {
        offsets.push_back(out.size());
        out += std::to_string(i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n";
    }
    size_t xref = out.size();
    out += "xref\n0 " + std::to_string(objs.size() + 1) + "\n0000000000 65535 f \n";
    char buf[32];
    for (size_t o : offsets) { snprintf(buf, sizeof buf, "%010zu 00000 n \n", o); out += buf; }
    out += "trailer\n<< /Size " + std::to_string(objs.size() + 1) + " /Root 1 0 R >>\nstartxref\n" + std::to_string(xref) + "\n%%EOF\n";
    return out;
}

E progress(CommonCB cb, void* userData, uint32_t pages) {
    for (uint32_t i = 1; cb && i <= pages; i++)
        if (!cb(pages, i, userData)) return fail(eCancel, "cancelled by the progress callback");
    return eNone;
}

E writePdf(const std::string& dest, Rec& rec, const Pdf& pdf, const std::vector<std::string>& pages, CommonCB cb, void* userData,
           const std::vector<std::string>& extra) {
    if (E e = progress(cb, userData, pdf.pages.size())) return e;
    rec("pages", (uint32_t)pages.size());
    return writeFile(dest, makePdf(rec.line, pages, pdf.width, pdf.height, extra));
}

std::vector<std::string> pageRange(const Pdf& pdf, uint32_t firstPage, uint32_t lastPage) {
    std::vector<std::string> out;
    for (uint32_t i = firstPage; i < pdf.pages.size() && i <= lastPage; i++) out.push_back(pdf.pages[i]);
    return out;
}

// ---- strings ----

API bool PTB_IsValidStringID(uint64_t id) { return g_strings.count(id) != 0; }

API E PTB_StringLength(uint64_t id, uint64_t* size) {
    auto it = g_strings.find(id);
    if (it == g_strings.end()) return fail(eInvalidStringID, std::to_string(id));
    *size = it->second.size() + 1;
    return eNone;
}

API E PTB_StringGet(uint64_t id, char* buf, uint64_t* size) {
    auto it = g_strings.find(id);
    if (it == g_strings.end()) return fail(eInvalidStringID, std::to_string(id));
    uint64_t need = it->second.size() + 1;
    if (!buf || *size < need) { *size = need; return fail(eStrBufferTooSmall, std::to_string(need)); }
    memcpy(buf, it->second.c_str(), need);
    *size = need;
    return eNone;
}

API E PTB_StringRelease(uint64_t id) {
    if (!g_strings.erase(id)) return fail(eInvalidStringID, std::to_string(id));
    return eNone;
}

API E PTB_StringGetAndRelease(uint64_t id, char* buf, uint64_t* size) {
    E e = PTB_StringGet(id, buf, size);
    if (e == eNone) g_strings.erase(id);
    return e;
}

API E PTB_GetErrorMessage2(E eerr, uint64_t* idStr, uint64_t* idLastErr) {
    *idStr = newStr("pdfEngine stand-in error " + std::to_string(eerr));
    *idLastErr = newStr(g_lastDetail);
    return eNone;
}

// ---- library ----

API E PTB_LibInit(const char*, const char*, const char*) { return fail(eKeyCode, "key code refused"); }
API E PTB_LibInit2(const char*, const char*, const char*, const char*) { return fail(eKeyCode, "key code refused"); }
API E PTB_LibRelease() { return fail(eLibNotInitialized, "not initialized"); }

static const char* g_languages[] = {"enUSenus", "deDEdede", "frFRfrfr", "esESeses", "itITitit", "jaJPjajp"};

API E PTB_LanguageEnum(bool (*cb)(uint32_t idLang, void* userData), void* userData) {
    for (const char* lang : g_languages)
        if (cb && !cb(newStr(lang), userData)) break;
    return eNone;
}

API E PTB_LanguageSet(const char* lang) {
    for (const char* l : g_languages)
        if (str(lang) == l) return eNone;
    return fail(eLangInvalidID, str(lang));
}

static E setPath(int32_t type, const char* path, bool add) {
    if (!isDir(str(path))) return fail(eSrcFolder, str(path));
    if (type == 3 || type == 4) {   // PTB_eptNormFonts, PTB_eptNormHostFonts
        if (!add) g_fontPaths[type].clear();
        g_fontPaths[type].push_back(path);
    }
    return eNone;
}
API E PTB_LibSetPath(int32_t type, const char* path) { return setPath(type, path, false); }
API E PTB_LibAddPath(int32_t type, const char* path) { return setPath(type, path, true); }

API E PTB_LibAPIGetVersion2(uint16_t* pdfEngineVersion, uint16_t* apiVersion, uint16_t* apiIteration, uint16_t* buildNumber,
                            int32_t* x64, int32_t* threadSafe) {
    *pdfEngineVersion = 1;
    *apiVersion = 2;
    *apiIteration = 0;
    *buildNumber = 7;
    *x64 = sizeof(void*) == 8;
    *threadSafe = 0;
    return eNone;
}

// ---- encoding ----

static E putUTF8(const std::string& s, char* buf, uint64_t* size) {
    uint64_t need = s.size() + 1;
    if (!buf || *size < need) { *size = need; return fail(eStrBufferTooSmall, std::to_string(need)); }
    memcpy(buf, s.c_str(), need);
    *size = need;
    return eNone;
}

static uint16_t swapped(uint16_t u, int32_t endian) { return endian == 2 ? (uint16_t)(u >> 8 | u << 8) : u; }

API E PTB_ConvertUTF8ToUTF16(const char* src, uint16_t* buf, uint64_t* size, int32_t endian) {
    std::vector<uint16_t> w = toUTF16(str(src));
    uint64_t need = w.size() + 1;
    if (!buf || *size < need) { *size = need; return fail(eStrBufferTooSmall, std::to_string(need)); }
    for (size_t i = 0; i < w.size(); i++) buf[i] = swapped(w[i], endian);
    buf[w.size()] = 0;
    *size = need;
    return eNone;
}

API E PTB_ConvertUTF16ToUTF8(const uint16_t* src, char* buf, uint64_t* size, int32_t endian) {
    std::vector<uint16_t> w;
    for (; src && *src; src++) w.push_back(swapped(*src, endian));
    return putUTF8(toUTF8(w), buf, size);
}

// The system encoding here is UTF-8.
API E PTB_ConvertSysToUTF8(const char* src, char* buf, uint64_t* size) { return putUTF8(str(src), buf, size); }
API E PTB_ConvertUTF8ToSys(const char* src, char* buf, uint64_t* size) { return putUTF8(str(src), buf, size); }

E pageFiles(const Pdf& pdf, const std::string& src, const std::string& folder, const std::string& ext, Rec& rec, uint32_t firstPage,
            uint32_t lastPage, CommonCB cb, void* userData, const std::function<void(uint32_t idPath, uint32_t page)>& report) {
    if (!isDir(folder)) return fail(eDestFolder, folder);
    std::vector<std::string> pages = pageRange(pdf, firstPage, lastPage);
    if (E e = progress(cb, userData, pages.size())) return e;
    for (uint32_t i = 0; i < pages.size(); i++) {
        uint32_t page = firstPage + i;
        std::string path = joinPath(folder, stem(src) + "_" + std::to_string(page) + "." + ext);
        std::string content = ext == "pdf" ? makePdf(rec.line, {pages[i]}, pdf.width, pdf.height) : rec.line + "\n";
        if (E e = writeFile(path, content)) return e;
        report(newStr(path), page);
    }
    return eNone;
}
