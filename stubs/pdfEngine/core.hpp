// Stand-in for the native pdfEngine: shared helpers of its exports. The project's README says what it does and does not do.
#pragma once
#include <cstdint>
#include <functional>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

typedef int32_t E;   // CError.PTB_EError
enum : int32_t {
    eNone = 0, eParam = 4102, eCancel = 4104, eKeyCode = 4105,
    eInvalidStringID = 6145, eStrBufferTooSmall = 6146,
    eDestFolder = 8195, eDestWrite = 8197, eSrcFolder = 8199, eSrcFile = 8200,
    eLibNotInitialized = 10243, eLangInvalidID = 14338,
    ePreflightInvalidID = 18433, ePreflightNoPDF = 18434, ePreflightCertificate = 18447,
    ePRCRepositoryDefect = 21003, ePRCInvalidEngineID = 21512, ePRCInvalidDataType = 22032,
    ePRCInvalidRuleID = 22152, ePRCInvalidFxupID = 22280, ePRCInvalidProfID = 22472,
    ePRCInvalidActnID = 22474, ePRCInvalidMPrfID = 22475, ePRCInvalidDynParamID = 22540
};

// The common progress callback; a false answer cancels.
typedef bool (*CommonCB)(uint32_t max, uint32_t current, void* userData);

// Strings handed out by id.
uint32_t newStr(const std::string& s);
// Keeps the detail of a failing call for PTB_GetErrorMessage2.
E fail(E e, const std::string& detail);

std::string str(const char* s);
std::string u16(const uint16_t* s);
std::string toUTF8(const std::vector<uint16_t>& units);
std::vector<uint16_t> toUTF16(const std::string& s);

bool isDir(const std::string& path);
bool isFile(const std::string& path);
std::string readFile(const std::string& path);
std::string baseName(const std::string& path);
std::string stem(const std::string& path);
std::string joinPath(const std::string& folder, const std::string& name);
std::string replaceAll(std::string s, const std::string& from, const std::string& to);
// Writes a file: PTB_eerrFileDestFolderExist without its folder, PTB_eerrFileDestWrite when it fails.
E writeFile(const std::string& path, const std::string& content);

// The record line of an output: "%PTB <entry point> name=value ...".
struct Rec {
    std::string line;
    explicit Rec(const char* entry);
    Rec& operator()(const char* name, const std::string& value);
    Rec& operator()(const char* name, const char* value);
    Rec& operator()(const char* name, double value);
    Rec& operator()(const char* name, int64_t value);
    Rec& operator()(const char* name, uint64_t value);
    Rec& operator()(const char* name, int32_t value) { return (*this)(name, (int64_t)value); }
    Rec& operator()(const char* name, uint32_t value) { return (*this)(name, (uint64_t)value); }
    Rec& operator()(const char* name, uint16_t value) { return (*this)(name, (uint64_t)value); }
    Rec& operator()(const char* name, bool value) { return (*this)(name, (uint64_t)value); }
};

// A PDF as the stand-in reads it: page texts (one line a Tj string), the first MediaBox, the raw text.
struct Pdf {
    std::string raw;
    std::vector<std::string> pages;
    double width = 612, height = 792;
};
// Missing file: PTB_eerrFileSourceFileExist; no "%PDF-": PTB_eerrPreflightNoPDFFile.
E loadPdf(const std::string& path, Pdf& pdf);
// Loads the source into a local "pdf", returning the error of a failing load.
#define LOAD(path)                             \
    Pdf pdf;                                   \
    if (E e = loadPdf(path, pdf)) return e;
// A small valid PDF holding the record line, a page a text, and extra objects (dictionaries or streams).
std::string makePdf(const std::string& record, const std::vector<std::string>& pages, double width = 612, double height = 792,
                    const std::vector<std::string>& extra = {});
// Calls the progress callback once a page; a false answer gives PTB_eerrCancel.
E progress(CommonCB cb, void* userData, uint32_t pages);
// Reports progress over the source's pages, then writes a PDF of the given pages holding the record.
E writePdf(const std::string& dest, Rec& rec, const Pdf& pdf, const std::vector<std::string>& pages, CommonCB cb, void* userData,
           const std::vector<std::string>& extra = {});
// The texts of a page range; lastPage past the end means the last page.
std::vector<std::string> pageRange(const Pdf& pdf, uint32_t firstPage, uint32_t lastPage);
// Every "<key>(value)" or "<key> (value)" in a text, with the PDF string escapes undone.
std::vector<std::string> pdfStrings(const std::string& raw, const std::string& key);
std::string pdfEscape(const std::string& s);
std::string xmlEscape(const std::string& s);
std::string fmtNum(double d);
// A file a page in range in folder, named "<source name>_<page>.<ext>": a one-page PDF for "pdf", else
// a text file with the record. Each is reported through report with a new string id of its path.
E pageFiles(const Pdf& pdf, const std::string& src, const std::string& folder, const std::string& ext, Rec& rec, uint32_t firstPage,
            uint32_t lastPage, CommonCB cb, void* userData, const std::function<void(uint32_t idPath, uint32_t page)>& report);
