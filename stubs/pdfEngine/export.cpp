// Stand-in for the native pdfEngine: export to EPS, images, PostScript, HTML and EPUB, and the
// conversion of Office documents and e-mails to PDF. The project's README says what it does and does not do.
#include "core.hpp"
#include <map>
#include <sstream>

typedef void (*PageFileCB)(uint32_t idPath, uint32_t page, void* userData);

extern std::map<int32_t, std::vector<std::string>> g_fontPaths;

static const char* imageExt(int32_t format) {
    static const char* ext[] = {"jpg", "png", "tif", "pdf"};
    return ext[format & 3];
}

static E pageFilesTo(const Pdf& pdf, const char* src, const char* folder, const char* ext, Rec& rec, uint32_t firstPage, uint32_t lastPage,
                     CommonCB cb, void* ud, PageFileCB cbFile, void* fileData) {
    return pageFiles(pdf, str(src), str(folder), ext, rec, firstPage, lastPage, cb, ud, [&](uint32_t id, uint32_t page) {
        if (cbFile) cbFile(id, page, fileData);
    });
}

// ---- EPS and images ----

API E PTB_SaveAsEPS(const char* src, int32_t level, uint32_t flags, double lineWeight, const char* simulationProfile, uint16_t transparencyQuality,
                    uint32_t gradientResolution, uint32_t bitmapResolution, uint32_t firstPage, uint32_t lastPage, const char* destFolder,
                    PageFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_SaveAsEPS");
    rec("src", src)("level", level)("flags", flags)("lineWeight", lineWeight)("simulationProfile", simulationProfile)
        ("transparencyQuality", transparencyQuality)("gradientResolution", gradientResolution)("bitmapResolution", bitmapResolution)
        ("firstPage", firstPage)("lastPage", lastPage)("destFolder", destFolder);
    return pageFilesTo(pdf, src, destFolder, "eps", rec, firstPage, lastPage, cb, ud, cbFile, fileData);
}

API E PTB_CreateEPS(const char* src, int32_t level, int32_t pageInfo, int32_t colorbars, int32_t registrationMarks, int32_t cutmarks,
                    double lineWeight, int32_t colormanagement, int32_t applyOutputPreviewSettings, const char* simulationProfile,
                    uint16_t transparencyQuality, uint32_t gradientResolution, uint32_t bitmapResolution, int32_t simulateOverprint,
                    uint32_t firstPage, uint32_t lastPage, const char* destFolder, PageFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_CreateEPS");
    rec("src", src)("level", level)("pageInfo", pageInfo)("colorbars", colorbars)("registrationMarks", registrationMarks)("cutmarks", cutmarks)
        ("lineWeight", lineWeight)("colormanagement", colormanagement)("applyOutputPreviewSettings", applyOutputPreviewSettings)
        ("simulationProfile", simulationProfile)("transparencyQuality", transparencyQuality)("gradientResolution", gradientResolution)
        ("bitmapResolution", bitmapResolution)("simulateOverprint", simulateOverprint)("firstPage", firstPage)("lastPage", lastPage)
        ("destFolder", destFolder);
    return pageFilesTo(pdf, src, destFolder, "eps", rec, firstPage, lastPage, cb, ud, cbFile, fileData);
}

API E PTB_SaveAsImage(const char* src, int32_t format, const char* resolution, int32_t jpegFormat, int32_t compression, uint32_t firstPage,
                      uint32_t lastPage, const char* destFolder, PageFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_SaveAsImage");
    rec("src", src)("format", format)("resolution", resolution)("jpegFormat", jpegFormat)("compression", compression)("firstPage", firstPage)
        ("lastPage", lastPage)("destFolder", destFolder);
    return pageFilesTo(pdf, src, destFolder, imageExt(format), rec, firstPage, lastPage, cb, ud, cbFile, fileData);
}

API E PTB_SaveAsImage5(const char* src, int32_t format, uint32_t resolution, uint32_t width, uint32_t height, int32_t jpegFormat,
                       int32_t compression, int32_t colorspace, const char* simulationProfile, uint32_t flags, int32_t pagebox, const char* rect,
                       uint32_t firstPage, uint32_t lastPage, const char* destFolder, PageFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_SaveAsImage5");
    rec("src", src)("format", format)("resolution", resolution)("width", width)("height", height)("jpegFormat", jpegFormat)
        ("compression", compression)("colorspace", colorspace)("simulationProfile", simulationProfile)("flags", flags)("pagebox", pagebox)
        ("rect", rect)("firstPage", firstPage)("lastPage", lastPage)("destFolder", destFolder);
    return pageFilesTo(pdf, src, destFolder, imageExt(format), rec, firstPage, lastPage, cb, ud, cbFile, fileData);
}

API E PTB_SaveAsImage3(const char* src, int32_t format, uint32_t resolution, uint32_t width, uint32_t height, int32_t jpegFormat,
                       int32_t compression, int32_t colorspace, uint32_t flags, uint32_t firstPage, uint32_t lastPage, const char* destFolder,
                       PageFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_SaveAsImage3");
    rec("src", src)("format", format)("resolution", resolution)("width", width)("height", height)("jpegFormat", jpegFormat)
        ("compression", compression)("colorspace", colorspace)("flags", flags)("firstPage", firstPage)("lastPage", lastPage)("destFolder", destFolder);
    return pageFilesTo(pdf, src, destFolder, imageExt(format), rec, firstPage, lastPage, cb, ud, cbFile, fileData);
}

API E PTB_SaveAsImage2(const char* src, int32_t format, uint32_t resolution, uint32_t width, uint32_t height, int32_t jpegFormat,
                       int32_t compression, int32_t colorspace, uint32_t firstPage, uint32_t lastPage, const char* destFolder,
                       PageFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_SaveAsImage2");
    rec("src", src)("format", format)("resolution", resolution)("width", width)("height", height)("jpegFormat", jpegFormat)
        ("compression", compression)("colorspace", colorspace)("firstPage", firstPage)("lastPage", lastPage)("destFolder", destFolder);
    return pageFilesTo(pdf, src, destFolder, imageExt(format), rec, firstPage, lastPage, cb, ud, cbFile, fileData);
}

// ---- other sources to PDF ----

// The "font: <name>" lines of a source whose font lies in no font path.
static std::vector<std::string> missingFonts(const std::string& text) {
    std::vector<std::string> missing;
    std::stringstream lines(text);
    for (std::string line; std::getline(lines, line);) {
        if (line.compare(0, 6, "font: ") != 0) continue;
        std::string font = line.substr(6, line.find_last_not_of('\r') - 5);
        bool found = false;
        for (auto& paths : g_fontPaths)
            for (const std::string& folder : paths.second)
                found |= isFile(joinPath(folder, font + ".ttf")) || isFile(joinPath(folder, font + ".otf"));
        if (!found) missing.push_back(font);
    }
    return missing;
}

static E toPdf(Rec& rec, const char* src, const char* dest, const char* logfile, CommonCB cb, void* ud, std::vector<std::string>& missing) {
    if (!isFile(str(src))) return fail(eSrcFile, str(src));
    std::string text = readFile(src);
    missing = missingFonts(text);
    for (const std::string& font : missing) rec("missingFont", font);
    if (E e = progress(cb, ud, 1)) return e;
    rec("pages", (uint32_t)1);
    if (logfile)
        if (E e = writeFile(logfile, rec.line + "\n")) return e;
    return writeFile(str(dest), makePdf(rec.line, {text}));
}

API E PTB_SaveAsPDF4(const char* src, uint32_t firstPage, uint32_t lastPage, uint32_t flags, const char* pdfsetting, const char* password,
                     const char* dest, bool* fontsubstitution, CommonCB cb, void* ud) {
    Rec rec("PTB_SaveAsPDF4");
    rec("src", src)("firstPage", firstPage)("lastPage", lastPage)("flags", flags)("pdfsetting", pdfsetting)("password", password)("dest", dest);
    std::vector<std::string> missing;
    E e = toPdf(rec, src, dest, nullptr, cb, ud, missing);
    if (fontsubstitution) *fontsubstitution = !missing.empty();
    return e;
}

API E PTB_SaveAsPDF7(const char* src, uint32_t firstPage, uint32_t lastPage, uint32_t flags, const char* pdfsetting, const char* password,
                     const char* prologue, const char* epilogue, const char* logfile, const char* dest,
                     void (*cbFont)(uint32_t idMissingFont, uint32_t idSubstitutedFont, void* ud), void* fontData, CommonCB cb, void* ud) {
    Rec rec("PTB_SaveAsPDF7");
    rec("src", src)("firstPage", firstPage)("lastPage", lastPage)("flags", flags)("pdfsetting", pdfsetting)("password", password)
        ("prologue", prologue)("epilogue", epilogue)("logfile", logfile)("dest", dest);
    std::vector<std::string> missing;
    E e = toPdf(rec, src, dest, logfile, cb, ud, missing);
    for (const std::string& font : e == eNone && cbFont ? missing : std::vector<std::string>()) cbFont(newStr(font), newStr("Helvetica"), fontData);
    return e;
}

API E PTB_SaveEmailAsPDF(const char* src, const char* templateFolder, int32_t level, uint32_t attachments, uint32_t flags, int32_t onerror,
                         const char* noconvert, const char* noembed, const char* dest,
                         void (*cbAttachment)(uint32_t idAttachment, int32_t onerror, void* ud), void* attachmentData, CommonCB cb, void* ud) {
    if (!isFile(str(src))) return fail(eSrcFile, str(src));
    std::string mail = readFile(src);
    std::vector<std::string> pages = {mail}, names;
    for (size_t p = mail.find("filename="); p != std::string::npos; p = mail.find("filename=", p + 1)) {
        std::string name = mail.substr(p + 9, mail.find_first_of("\r\n;", p) - p - 9);
        if (name.size() > 1 && name.front() == '"') name = name.substr(1, name.size() - 2);
        names.push_back(name);
        if (attachments & 0x08) pages.push_back(name);   // PTB_eEmailAddPages
    }
    Rec rec("PTB_SaveEmailAsPDF");
    rec("src", src)("templateFolder", templateFolder)("level", level)("attachments", attachments)("flags", flags)("onerror", onerror)
        ("noconvert", noconvert)("noembed", noembed)("dest", dest)("pages", (uint32_t)pages.size());
    if (E e = progress(cb, ud, pages.size())) return e;
    if (E e = writeFile(str(dest), makePdf(rec.line, pages))) return e;
    for (const std::string& name : cbAttachment ? names : std::vector<std::string>()) cbAttachment(newStr(name), onerror, attachmentData);
    return eNone;
}

// ---- PostScript, HTML, EPUB ----

API E PTB_SaveAsPostScript(const char* src, int32_t level, uint32_t flags, double lineWeight, const char* simulationProfile,
                           uint16_t transparencyQuality, uint32_t gradientResolution, uint32_t bitmapResolution, uint32_t firstPage,
                           uint32_t lastPage, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    std::vector<std::string> pages = pageRange(pdf, firstPage, lastPage);
    if (E e = progress(cb, ud, pages.size())) return e;
    Rec rec("PTB_SaveAsPostScript");
    rec("src", src)("level", level)("flags", flags)("lineWeight", lineWeight)("simulationProfile", simulationProfile)
        ("transparencyQuality", transparencyQuality)("gradientResolution", gradientResolution)("bitmapResolution", bitmapResolution)
        ("firstPage", firstPage)("lastPage", lastPage)("dest", dest)("pages", (uint32_t)pages.size());
    return writeFile(str(dest), rec.line + "\n");
}

API E PTB_SaveAsHTML(const char* src, const char* styleFolder, const char* destFolder, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (!isDir(str(destFolder))) return fail(eDestFolder, str(destFolder));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    Rec rec("PTB_SaveAsHTML");
    rec("src", src)("styleFolder", styleFolder)("destFolder", destFolder);
    std::string html = "<!-- " + rec.line + " -->\n<html><body>\n";
    for (const std::string& page : pdf.pages)
        html += "<div class=\"page\"><p>" + replaceAll(replaceAll(replaceAll(page, "&", "&amp;"), "<", "&lt;"), "\n", "</p><p>") + "</p></div>\n";
    return writeFile(joinPath(destFolder, "index.html"), html + "</body></html>\n");
}

API E PTB_SaveAsEPUB(const char* src, const char* styleFolder, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    Rec rec("PTB_SaveAsEPUB");
    rec("src", src)("styleFolder", styleFolder)("dest", dest)("pages", (uint32_t)pdf.pages.size());
    return writeFile(str(dest), rec.line + "\n");
}
