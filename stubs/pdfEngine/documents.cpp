// Stand-in for the native pdfEngine: document operations (overlay, content, visualizer, compare,
// embedded files, ZUGFeRD, CxF, redistill, tiling). The project's README says what it does and does not do.
#include "core.hpp"
#include <cmath>
#include <fnmatch.h>
#include <sstream>

typedef void (*CreatedFileCB)(uint32_t idPath, void* userData);
typedef const char* (*CompareCB)(double differences, void* userData);

static E overlay(const char* entry, const char* src, const char* file, int32_t placement, double hoffset, double voffset, const char* dest,
                 CommonCB cb, void* ud) {
    LOAD(str(src));
    Pdf over;
    if (E e = loadPdf(str(file), over)) return e;
    Rec rec(entry);
    rec("src", src)("file", file)("placement", placement)("hoffset", hoffset)("voffset", voffset)("dest", dest);
    return writePdf(str(dest), rec, pdf, pdf.pages, cb, ud);
}

API E PTB_Overlay(const char* src, const char* overlayFile, int32_t placement, double hoffset, double voffset, const char* dest, CommonCB cb, void* ud) {
    return overlay("PTB_Overlay", src, overlayFile, placement, hoffset, voffset, dest, cb, ud);
}

API E PTB_Underlay(const char* src, const char* underlayFile, int32_t placement, double hoffset, double voffset, const char* dest, CommonCB cb, void* ud) {
    return overlay("PTB_Underlay", src, underlayFile, placement, hoffset, voffset, dest, cb, ud);
}

// ---- content ----

static std::string xmp(const Pdf& pdf) {
    size_t start = pdf.raw.find("<x:xmpmeta"), end = pdf.raw.find("</x:xmpmeta>", start);
    return start == std::string::npos || end == std::string::npos ? "" : pdf.raw.substr(start, end + 12 - start);
}

// The "/Key (value)" entries of the trailer's /Info dictionary.
static std::vector<std::pair<std::string, std::string>> info(const Pdf& pdf) {
    std::vector<std::pair<std::string, std::string>> out;
    size_t ref = pdf.raw.rfind("/Info ");
    if (ref == std::string::npos) return out;
    std::string head = "\n" + std::to_string(atoi(pdf.raw.c_str() + ref + 6)) + " 0 obj";
    size_t start = pdf.raw.find(head), end = pdf.raw.find("endobj", start);
    if (start == std::string::npos) return out;
    std::string dict = pdf.raw.substr(start + head.size(), end - start - head.size());
    for (size_t p = dict.find('/'); p != std::string::npos; p = dict.find('/', p + 1)) {
        size_t nameEnd = dict.find_first_of(" (", p);
        std::string key = dict.substr(p + 1, nameEnd - p - 1);
        std::vector<std::string> value = pdfStrings(dict.substr(p), "/" + key);
        if (!value.empty()) out.push_back({key, value[0]}), p = dict.find(')', p);
    }
    return out;
}

API E PTB_ExtractXMPMetadata(const char* src, const char* cfg, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    return writeFile(str(dest), xmp(pdf));
}

API E PTB_ExtractText(const char* src, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    std::string text;
    for (size_t i = 0; i < pdf.pages.size(); i++) text += (i ? "\f" : "") + pdf.pages[i] + "\n";
    return writeFile(str(dest), text);
}

API E PTB_ExtractContent(const char* src, uint32_t parts, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    std::string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<content parts=\"" + std::to_string(parts) + "\">\n";
    for (size_t i = 0; i < pdf.pages.size(); i++) {
        xml += " <page number=\"" + std::to_string(i) + "\">\n";
        std::stringstream lines(pdf.pages[i]);
        double y = 720;
        for (std::string line; std::getline(lines, line); y -= 14) {
            for (size_t start = 0, end; (parts & 7) && start < line.size(); start = end + 1) {
                end = std::min(line.find(' ', start), line.size());
                if (end == start) continue;
                std::string x0 = fmtNum(72 + 6.0 * start), x1 = fmtNum(72 + 6.0 * end), y0 = fmtNum(y), y1 = fmtNum(y + 12);
                xml += "  <word";
                if (parts & 1) xml += " text=\"" + xmlEscape(line.substr(start, end - start)) + "\"";
                if (parts & 2) xml += " bbox=\"" + x0 + " " + y0 + " " + x1 + " " + y1 + "\"";
                if (parts & 4) xml += " quad=\"" + x0 + " " + y0 + " " + x1 + " " + y0 + " " + x1 + " " + y1 + " " + x0 + " " + y1 + "\"";
                xml += "/>\n";
            }
        }
        xml += " </page>\n";
    }
    if (parts & 0x20)
        for (auto& entry : info(pdf)) xml += " <info key=\"" + xmlEscape(entry.first) + "\" value=\"" + xmlEscape(entry.second) + "\"/>\n";
    if (parts & 0x40) xml += " <xmp>" + xmlEscape(xmp(pdf)) + "</xmp>\n";
    return writeFile(str(dest), xml + "</content>\n");
}

API E PTB_QuickInfo(const char* src, void (*cbInfo)(uint32_t idKey, uint32_t idValue, void* ud), void* infoData, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    std::vector<std::pair<std::string, std::string>> entries = {
        {"PDFVersion", pdf.raw.substr(5, pdf.raw.find_first_of("\r\n") - 5)},
        {"Pages", std::to_string(pdf.pages.size())},
        {"PageSize", fmtNum(pdf.width) + " x " + fmtNum(pdf.height)},
        {"Encrypted", pdf.raw.find("/Encrypt") == std::string::npos ? "no" : "yes"}};
    for (auto& entry : info(pdf)) entries.push_back(entry);
    for (auto& entry : entries)
        if (cbInfo) cbInfo(newStr(entry.first), newStr(entry.second), infoData);
    return eNone;
}

API E PTB_Visualizer(const char* src, int32_t format, int32_t smlobj, uint32_t inkcov, uint32_t bmpres, uint32_t imgres, uint32_t parts,
                     uint32_t resolution, uint32_t width, uint32_t height, uint32_t firstPage, uint32_t lastPage, const char* destFolder,
                     CreatedFileCB cbVisualizer, void* visualizerData, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_Visualizer");
    rec("src", src)("format", format)("smlobj", smlobj)("inkcov", inkcov)("bmpres", bmpres)("imgres", imgres)("parts", parts)
        ("resolution", resolution)("width", width)("height", height)("firstPage", firstPage)("lastPage", lastPage)("destFolder", destFolder);
    return pageFiles(pdf, str(src), str(destFolder), format == 0 ? "pdf" : "png", rec, firstPage, lastPage, cb, ud,
                     [&](uint32_t id, uint32_t) { if (cbVisualizer) cbVisualizer(id, visualizerData); });
}

API E PTB_Redistill(const char* src, const char* pdfsetting, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (!isFile(str(pdfsetting))) return fail(eSrcFile, str(pdfsetting));
    Rec rec("PTB_Redistill");
    rec("src", src)("pdfsetting", pdfsetting)("dest", dest);
    return writePdf(str(dest), rec, pdf, pdf.pages, cb, ud);
}

// ---- compare ----

static E differingPages(const char* src1, const char* src2, std::vector<uint32_t>& pages, Pdf& first) {
    Pdf second;
    if (E e = loadPdf(str(src1), first)) return e;
    if (E e = loadPdf(str(src2), second)) return e;
    for (size_t i = 0; i < std::max(first.pages.size(), second.pages.size()); i++)
        if (i >= first.pages.size() || i >= second.pages.size() || first.pages[i] != second.pages[i]) pages.push_back(i);
    return eNone;
}

static E compare(Rec& rec, const char* src1, const char* src2, const char* templateFolder, CompareCB cbCompare, void* compareData,
                 CommonCB cb, void* ud) {
    std::vector<uint32_t> pages;
    Pdf pdf;
    if (E e = differingPages(src1, src2, pages, pdf)) return e;
    if (templateFolder && !isDir(templateFolder)) return fail(eSrcFolder, templateFolder);
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    const char* path = cbCompare ? cbCompare(pages.size(), compareData) : nullptr;
    if (!path) return eNone;
    std::string report = "Differences: " + std::to_string(pages.size()) + "\n";
    for (uint32_t page : pages) report += "page " + std::to_string(page) + "\n";
    rec("differences", (uint32_t)pages.size());
    return writeFile(path, templateFolder ? makePdf(rec.line, {report}) : report);
}

API E PTB_Compare(const char* src1, const char* src2, int32_t sensitivity, CompareCB cbCompare, void* compareData, CommonCB cb, void* ud) {
    Rec rec("PTB_Compare");
    rec("src1", src1)("src2", src2)("sensitivity", sensitivity);
    return compare(rec, src1, src2, nullptr, cbCompare, compareData, cb, ud);
}

API E PTB_CompareAsReport(const char* src1, const char* src2, int32_t channels, double threshold, double areathreshold, uint32_t diffresolution,
                          uint32_t flags, const char* templateFolder, CompareCB cbCompare, void* compareData, CommonCB cb, void* ud) {
    Rec rec("PTB_CompareAsReport");
    rec("src1", src1)("src2", src2)("channels", channels)("threshold", threshold)("areathreshold", areathreshold)("diffresolution", diffresolution)
        ("flags", flags)("templateFolder", templateFolder);
    return compare(rec, src1, src2, templateFolder ? templateFolder : "", cbCompare, compareData, cb, ud);
}

API E PTB_CompareAsImage(const char* src1, const char* src2, int32_t channels, double threshold, double areathreshold, uint32_t diffresolution,
                         uint32_t compareFlags, int32_t imageFormat, uint32_t resolution, int32_t jpegFormat, int32_t compression,
                         int32_t colorspace, const char* simulationProfile, uint32_t imageFlags, const char* destFolder,
                         void (*cbSave)(uint32_t idPath, uint32_t page, void* ud), void* saveData, CommonCB cb, void* ud) {
    std::vector<uint32_t> pages;
    Pdf pdf;
    if (E e = differingPages(src1, src2, pages, pdf)) return e;
    static const char* ext[] = {"jpg", "png", "tif", "pdf"};
    Rec rec("PTB_CompareAsImage");
    rec("src1", src1)("src2", src2)("channels", channels)("threshold", threshold)("areathreshold", areathreshold)("diffresolution", diffresolution)
        ("compareFlags", compareFlags)("imageFormat", imageFormat)("resolution", resolution)("jpegFormat", jpegFormat)("compression", compression)
        ("colorspace", colorspace)("simulationProfile", simulationProfile)("imageFlags", imageFlags);
    if (!isDir(str(destFolder))) return fail(eDestFolder, str(destFolder));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    for (uint32_t page : pages) {
        std::string path = joinPath(str(destFolder), stem(str(src1)) + "_" + std::to_string(page) + "." + ext[imageFormat & 3]);
        if (E e = writeFile(path, rec.line + "\n")) return e;
        if (cbSave) cbSave(newStr(path), page, saveData);
    }
    return eNone;
}

// ---- embedded files ----

struct Embedded { std::string name, bytes; };

static std::string embed(const std::string& name, const std::string& bytes) {
    return "<< /Type /EmbeddedFile /F (" + pdfEscape(name) + ") /Length " + std::to_string(bytes.size()) + " >>\nstream\n" + bytes + "\nendstream";
}

static std::vector<Embedded> embedded(const Pdf& pdf) {
    std::vector<Embedded> out;
    for (size_t p = pdf.raw.find("/Type /EmbeddedFile"); p != std::string::npos; p = pdf.raw.find("/Type /EmbeddedFile", p + 1)) {
        std::vector<std::string> name = pdfStrings(pdf.raw.substr(p, 400), "/F");
        size_t len = pdf.raw.find("/Length ", p), start = pdf.raw.find("stream\n", p);
        if (name.empty() || len == std::string::npos || start == std::string::npos) continue;
        out.push_back({name[0], pdf.raw.substr(start + 7, atoll(pdf.raw.c_str() + len + 8))});
    }
    return out;
}

// Writes src's pages with the files embedded, each under its file name (or the given name).
static E embedFiles(Rec& rec, const char* src, const std::vector<std::string>& files, const std::string& asName, const char* dest,
                    CommonCB cb, void* ud) {
    Pdf pdf;
    if (!src) pdf.pages = {""};   // a blank cover page
    else if (E e = loadPdf(src, pdf)) return e;
    std::vector<std::string> objects;
    for (const Embedded& old : embedded(pdf)) objects.push_back(embed(old.name, old.bytes));
    for (const std::string& file : files) {
        if (!isFile(file)) return fail(eSrcFile, file);
        objects.push_back(embed(asName.empty() ? baseName(file) : asName, readFile(file)));
        rec("file", file);
    }
    rec("dest", dest);
    return writePdf(str(dest), rec, pdf, pdf.pages, cb, ud, objects);
}

static std::vector<std::string> paths(const char** files, uint32_t count) {
    std::vector<std::string> out;
    for (uint32_t i = 0; i < count; i++) out.push_back(str(files[i]));
    return out;
}

API E PTB_CreateCollection(const char** srcFiles, uint32_t srcFilesCount, const char* src, int32_t version, const char* relationship,
                           uint32_t flags, const char* dest, CommonCB cb, void* ud) {
    Rec rec("PTB_CreateCollection");
    rec("src", src)("version", version)("relationship", relationship)("flags", flags)("count", srcFilesCount);
    return embedFiles(rec, src, paths(srcFiles, srcFilesCount), "", dest, cb, ud);
}

API E PTB_EmbedCxF(const char* src, const char** cxfFiles, uint32_t cxfFilesCount, const char* dest, CommonCB cb, void* ud) {
    Rec rec("PTB_EmbedCxF");
    rec("src", src)("count", cxfFilesCount);
    return embedFiles(rec, src, paths(cxfFiles, cxfFilesCount), "", dest, cb, ud);
}

API E PTB_CreateZUGFeRD(const char* src, const char* xml, const char* dest, CommonCB cb, void* ud) {
    Rec rec("PTB_CreateZUGFeRD");
    rec("src", src);
    return embedFiles(rec, src, {str(xml)}, "factur-x.xml", dest, cb, ud);
}

// Writes the embedded files whose names fit the pattern and that accept() takes into destFolder, then hands each path to written().
static E extractFiles(const char* src, const char* pattern, const char* destFolder, CommonCB cb, void* ud,
                      const std::function<bool(const std::string& name)>& accept, const std::function<void(const std::string& path)>& written) {
    LOAD(str(src));
    if (!isDir(str(destFolder))) return fail(eDestFolder, str(destFolder));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    for (const Embedded& file : embedded(pdf)) {
        std::string path = joinPath(destFolder, file.name);
        if (fnmatch(pattern, file.name.c_str(), 0) != 0 || !accept(file.name)) continue;
        if (E e = writeFile(path, file.bytes)) return e;
        written(path);
    }
    return eNone;
}

API E PTB_ExtractEmbeddedFiles(const char* src, const char* filter, bool plain, const char* destFolder,
                               bool (*cbFile)(uint32_t idFile, void* ud), void* fileData, CommonCB cb, void* ud) {
    return extractFiles(src, filter ? filter : "*", destFolder, cb, ud,
                        [&](const std::string& name) { return !cbFile || cbFile(newStr(name), fileData); }, [](const std::string&) {});
}

API E PTB_ExtractCxF(const char* src, const char* destFolder, CreatedFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    return extractFiles(src, "*.[cC][xX][fF]", destFolder, cb, ud, [](const std::string&) { return true; }, [&](const std::string& path) {
        if (cbFile) cbFile(newStr(path), fileData);
    });
}

API E PTB_ExportZUGFeRD(const char* src, uint32_t parts, const char* destFolder, CreatedFileCB cbFile, void* fileData, CommonCB cb, void* ud) {
    LOAD(str(src));
    std::string xml;
    for (const Embedded& file : embedded(pdf))
        if (file.name == "factur-x.xml") xml = file.bytes;
    if (xml.empty()) return fail(18449, "no factur-x.xml in " + str(src));   // PTB_eerrPreflightZUGFeRDFailure
    if (!isDir(str(destFolder))) return fail(eDestFolder, str(destFolder));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    Rec rec("PTB_ExportZUGFeRD");
    rec("src", src)("parts", parts)("destFolder", destFolder);
    const std::vector<std::pair<uint32_t, std::pair<std::string, std::string>>> outputs = {
        {0x01, {stem(src) + "_images.txt", rec.line + "\n"}},
        {0x02, {"factur-x.xml", xml}},
        {0x04, {"factur-x.html", "<html><body><pre>" + xmlEscape(xml) + "</pre></body></html>\n"}},
        {0x08, {"synopsis.html", rec.line + "\n"}},
        {0x10, {"validation.txt", rec.line + "\n"}}};
    for (auto& out : outputs) {
        if (!(parts & out.first)) continue;
        std::string path = joinPath(destFolder, out.second.first);
        if (E e = writeFile(path, out.second.second)) return e;
        if (cbFile) cbFile(newStr(path), fileData);
    }
    return eNone;
}

// ---- tiling ----

static E tile(Rec& rec, const Pdf& pdf, const std::vector<uint32_t>& tiles, const char* dest, CommonCB cb, void* ud) {
    uint32_t n = 0;
    for (uint32_t t : tiles) n += t;
    return writePdf(str(dest), rec, pdf, std::vector<std::string>(n), cb, ud);
}

API E PTB_TilingByNumber(const char* src, uint32_t hNumber, uint32_t vNumber, int32_t hConstruction, int32_t vConstruction, double hOverlap,
                         double vOverlap, uint32_t flags, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (!hNumber || !vNumber) return fail(eParam, "hNumber and vNumber must not be 0");
    Rec rec("PTB_TilingByNumber");
    rec("src", src)("hNumber", hNumber)("vNumber", vNumber)("hConstruction", hConstruction)("vConstruction", vConstruction)
        ("hOverlap", hOverlap)("vOverlap", vOverlap)("flags", flags)("dest", dest);
    return tile(rec, pdf, std::vector<uint32_t>(pdf.pages.size(), hNumber * vNumber), dest, cb, ud);
}

API E PTB_TilingBySize(const char* src, double hSize, double vSize, int32_t hConstruction, int32_t vConstruction, double hOverlap,
                       double vOverlap, uint32_t flags, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (hSize <= 0 || vSize <= 0) return fail(eParam, "hSize and vSize must be above 0");
    Rec rec("PTB_TilingBySize");
    rec("src", src)("hSize", hSize)("vSize", vSize)("hConstruction", hConstruction)("vConstruction", vConstruction)
        ("hOverlap", hOverlap)("vOverlap", vOverlap)("flags", flags)("dest", dest);
    uint32_t perPage = (uint32_t)(std::ceil(pdf.width / hSize) * std::ceil(pdf.height / vSize));
    return tile(rec, pdf, std::vector<uint32_t>(pdf.pages.size(), perPage), dest, cb, ud);
}
