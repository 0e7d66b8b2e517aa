// Stand-in for the native pdfEngine: page arrangement, split and merge, presentation layouts, layers
// and colours. The project's README says what it does and does not do.
#include "core.hpp"
#include <algorithm>
#include <cmath>
#include <dirent.h>

#define NEED_FILE(path) \
    if (!isFile(path)) return fail(eSrcFile, path);

// Writes a PDF of n pages: the source's pages where their count is kept, else blank ones.
static E writePdf(const std::string& dest, Rec& rec, const Pdf& pdf, uint32_t n, CommonCB cb, void* userData,
                  const std::vector<std::string>& extra = {}) {
    return writePdf(dest, rec, pdf, n == pdf.pages.size() ? pdf.pages : std::vector<std::string>(n), cb, userData, extra);
}

static uint32_t ceilDiv(uint32_t a, uint32_t b) { return (a + b - 1) / b; }

// ---- arrange ----

API E PTB_Impose(const uint16_t* src, const uint16_t* runList, const uint16_t* sheetConfig, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    NEED_FILE(u16(runList));
    NEED_FILE(u16(sheetConfig));
    Rec rec("PTB_Impose");
    rec("src", u16(src))("runList", u16(runList))("sheetConfig", u16(sheetConfig))("dest", u16(dest));
    return writePdf(u16(dest), rec, pdf, pdf.pages.size(), cb, ud);
}

API E PTB_Booklet(const uint16_t* src, bool cutmarks, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    Rec rec("PTB_Booklet");
    rec("src", u16(src))("cutmarks", cutmarks)("dest", u16(dest));
    return writePdf(u16(dest), rec, pdf, ceilDiv(pdf.pages.size(), 4) * 2, cb, ud);
}

API E PTB_NUp(const uint16_t* src, uint16_t vtimes, uint16_t htimes, double distance, bool cutmarks, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    if (!vtimes || !htimes) return fail(eParam, "vtimes and htimes must not be 0");
    Rec rec("PTB_NUp");
    rec("src", u16(src))("vtimes", vtimes)("htimes", htimes)("distance", distance)("cutmarks", cutmarks)("dest", u16(dest));
    return writePdf(u16(dest), rec, pdf, ceilDiv(pdf.pages.size(), vtimes * htimes), cb, ud);
}

API E PTB_FillPage(const uint16_t* src, double pagewidth, double pageheight, double distance, bool cutmarks, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    Rec rec("PTB_FillPage");
    rec("src", u16(src))("pagewidth", pagewidth)("pageheight", pageheight)("distance", distance)("cutmarks", cutmarks)("dest", u16(dest));
    return writePdf(u16(dest), rec, pdf, pdf.pages.size(), cb, ud);
}

API E PTB_ReaderSpreads(const uint16_t* src, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    Rec rec("PTB_ReaderSpreads");
    rec("src", u16(src))("dest", u16(dest));
    uint32_t n = pdf.pages.size();
    return writePdf(u16(dest), rec, pdf, n >= 2 ? n / 2 + 1 : n, cb, ud);
}

API E PTB_SplitHalf(const uint16_t* src, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    Rec rec("PTB_SplitHalf");
    rec("src", u16(src))("dest", u16(dest));
    return writePdf(u16(dest), rec, pdf, pdf.pages.size() * 2, cb, ud);
}

API E PTB_StepRepeat(const uint16_t* src, uint16_t vtimes, uint16_t htimes, double distance, bool cutmarks, const uint16_t* dest, CommonCB cb, void* ud) {
    LOAD(u16(src));
    if (!vtimes || !htimes) return fail(eParam, "vtimes and htimes must not be 0");
    Rec rec("PTB_StepRepeat");
    rec("src", u16(src))("vtimes", vtimes)("htimes", htimes)("distance", distance)("cutmarks", cutmarks)("dest", u16(dest));
    return writePdf(u16(dest), rec, pdf, pdf.pages.size(), cb, ud);
}

API E PTB_Slice(const uint16_t* src, const uint16_t* kfp, const uint16_t* destUpper, const uint16_t* destLower, CommonCB cb, void* ud) {
    LOAD(u16(src));
    Rec rec("PTB_Slice");
    rec("src", u16(src))("kfp", u16(kfp))("destUpper", u16(destUpper))("destLower", u16(destLower));
    if (E e = writePdf(u16(destUpper), rec, pdf, pdf.pages.size(), cb, ud)) return e;
    return writeFile(u16(destLower), makePdf(rec.line, pdf.pages, pdf.width, pdf.height));
}

API E PTB_SplitPDF(const uint16_t* src, const char* scheme, const uint16_t* destToken, uint16_t destDigits, const uint16_t* destFolder,
                   void (*cbSplit)(uint32_t idFile, int32_t page, void* ud), void* splitData, CommonCB cb, void* ud) {
    LOAD(u16(src));
    uint32_t each = atoi(str(scheme).c_str());
    if (!each) return fail(eParam, "split scheme: " + str(scheme));
    if (!isDir(u16(destFolder))) return fail(eDestFolder, u16(destFolder));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    for (uint32_t first = 0, number = 1; first < pdf.pages.size(); first += each, number++) {
        std::string num = std::to_string(number);
        std::string path = joinPath(u16(destFolder), u16(destToken) + std::string(destDigits > num.size() ? destDigits - num.size() : 0, '0') + num + ".pdf");
        std::vector<std::string> pages(pdf.pages.begin() + first, pdf.pages.begin() + std::min<size_t>(first + each, pdf.pages.size()));
        Rec rec("PTB_SplitPDF");
        rec("src", u16(src))("scheme", scheme)("destToken", u16(destToken))("destDigits", destDigits)("destFolder", u16(destFolder))
            ("firstPage", first)("pages", (uint32_t)pages.size());
        if (E e = writeFile(path, makePdf(rec.line, pages, pdf.width, pdf.height))) return e;
        if (cbSplit) cbSplit(newStr(path), first, splitData);
    }
    return eNone;
}

API E PTB_MergePDF(const uint16_t** srcFilesFolders, uint32_t count, const uint16_t* dest, CommonCB cb, void* ud) {
    std::vector<std::string> files;
    for (uint32_t i = 0; i < count; i++) {
        std::string path = u16(srcFilesFolders[i]);
        if (!isDir(path)) { files.push_back(path); continue; }
        std::vector<std::string> inFolder;
        if (DIR* d = opendir(path.c_str())) {
            while (dirent* entry = readdir(d)) {
                std::string name = entry->d_name;
                if (name.size() > 4 && name.compare(name.size() - 4, 4, ".pdf") == 0) inFolder.push_back(joinPath(path, name));
            }
            closedir(d);
        }
        std::sort(inFolder.begin(), inFolder.end());
        files.insert(files.end(), inFolder.begin(), inFolder.end());
    }
    Pdf merged;
    Rec rec("PTB_MergePDF");
    rec("count", count);
    for (const std::string& file : files) {
        Pdf pdf;
        if (E e = loadPdf(file, pdf)) return e;
        if (merged.pages.empty()) merged.width = pdf.width, merged.height = pdf.height;
        merged.pages.insert(merged.pages.end(), pdf.pages.begin(), pdf.pages.end());
        rec("src", file);
    }
    rec("dest", u16(dest));
    return writePdf(u16(dest), rec, merged, merged.pages.size(), cb, ud);
}

// ---- presentation ----

API E PTB_Presentation(const char* src, int32_t transition, uint32_t selfrunning, int32_t fullscreen, int32_t blackpage, int32_t progress_,
                       const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    Rec rec("PTB_Presentation");
    rec("src", src)("transition", transition)("selfrunning", selfrunning)("fullscreen", fullscreen)("blackpage", blackpage)
        ("progress", progress_)("dest", dest);
    return writePdf(str(dest), rec, pdf, pdf.pages.size(), cb, ud);
}

API E PTB_Handout(const char* src, int32_t slotconfig, int32_t notes, int32_t slidefirstpage, int32_t pageformat, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    static const uint32_t slots[] = {2, 3, 4, 6};
    if (slotconfig < 0 || slotconfig > 3) return fail(eParam, "slot configuration " + std::to_string(slotconfig));
    Rec rec("PTB_Handout");
    rec("src", src)("slotconfig", slotconfig)("notes", notes)("slidefirstpage", slidefirstpage)("pageformat", pageformat)("dest", dest);
    return writePdf(str(dest), rec, pdf, ceilDiv(pdf.pages.size(), slots[slotconfig]), cb, ud);
}

API E PTB_PassePartout(const char* src, const char* background, double borderwidth, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (background) NEED_FILE(str(background));
    Rec rec("PTB_PassePartout");
    rec("src", src)("background", background)("borderwidth", borderwidth)("dest", dest);
    return writePdf(str(dest), rec, pdf, pdf.pages.size(), cb, ud);
}

API E PTB_LightTable(const char* src, double pagewidth, double pageheight, uint32_t columns, const char* background, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (!columns) return fail(eParam, "columns must not be 0");
    if (background) NEED_FILE(str(background));
    Rec rec("PTB_LightTable");
    rec("src", src)("pagewidth", pagewidth)("pageheight", pageheight)("columns", columns)("background", background)("dest", dest);
    return writePdf(str(dest), rec, pdf, 1, cb, ud);
}

// ---- layers ----

static std::vector<std::string> layerNames(const Pdf& pdf) {
    std::vector<std::string> names;
    for (const char* key : {"/Type /OCG", "/Type/OCG"})
        for (size_t p = pdf.raw.find(key); p != std::string::npos; p = pdf.raw.find(key, p + 1)) {
            size_t start = pdf.raw.rfind("obj", p), end = pdf.raw.find("endobj", p);
            std::vector<std::string> name = pdfStrings(pdf.raw.substr(start, end - start), "/Name");
            if (!name.empty()) names.push_back(name[0]);
        }
    return names;
}

static std::string layer(const std::string& name) { return "<< /Type /OCG /Name (" + pdfEscape(name) + ") >>"; }

// Names written after a PDF key such as "/Separation /Name".
static std::vector<std::string> namesAfter(const std::string& raw, const std::string& key) {
    std::vector<std::string> out;
    for (size_t p = raw.find(key + " /"); p != std::string::npos; p = raw.find(key + " /", p + 1)) {
        size_t start = p + key.size() + 2, end = raw.find_first_of(" /[]<>()\r\n", start);
        std::string name = raw.substr(start, end - start);
        if (std::find(out.begin(), out.end(), name) == out.end()) out.push_back(name);
    }
    return out;
}

// The data of the ICC profile streams that "/ICCBased <num> 0 R" refers to, each object once; a missing object gives none.
static std::vector<std::string> iccProfiles(const std::string& raw) {
    std::vector<std::string> nums, out;
    for (size_t p = raw.find("/ICCBased"); p != std::string::npos; p = raw.find("/ICCBased", p + 1)) {
        std::string num = std::to_string(atoi(raw.c_str() + p + 9));
        size_t obj = raw.find("\n" + num + " 0 obj"), start = raw.find("stream\n", obj), end = raw.find("\nendstream", start);
        if (obj == std::string::npos || start == std::string::npos || end == std::string::npos ||
            std::find(nums.begin(), nums.end(), num) != nums.end())
            continue;
        nums.push_back(num);
        out.push_back(raw.substr(start + 7, end - start - 7));
    }
    return out;
}

API E PTB_EnumerateLayers(const char* src, int32_t spotnames, int32_t fontnames, int32_t iccnames, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    Rec rec("PTB_EnumerateLayers");
    rec("src", src)("spotnames", spotnames)("fontnames", fontnames)("iccnames", iccnames)("dest", dest);
    std::string out = rec.line + "\n";
    for (const std::string& name : layerNames(pdf)) out += "layer: " + name + "\n";
    for (const std::string& name : spotnames ? namesAfter(pdf.raw, "/Separation") : std::vector<std::string>()) out += "spot: " + name + "\n";
    for (const std::string& name : fontnames ? namesAfter(pdf.raw, "/BaseFont") : std::vector<std::string>()) out += "font: " + name + "\n";
    if (iccnames) out += "icc profiles: " + std::to_string(iccProfiles(pdf.raw).size()) + "\n";
    return writeFile(str(dest), out);
}

API E PTB_ImportAsLayer(const char* src, const char* importFile, const char* layername, const char* dest, CommonCB cb, void* ud) {
    LOAD(str(src));
    Pdf imported;
    if (E e = loadPdf(str(importFile), imported)) return e;
    std::vector<std::string> layers;
    for (const std::string& name : layerNames(pdf)) layers.push_back(layer(name));
    layers.push_back(layer(str(layername)));
    Rec rec("PTB_ImportAsLayer");
    rec("src", src)("importFile", importFile)("layername", layername)("dest", dest);
    return writePdf(str(dest), rec, pdf, pdf.pages.size(), cb, ud, layers);
}

API E PTB_SplitLayers(const char* src, int32_t singlePages, const char* destFolder,
                      void (*cbSplit)(uint32_t idFile, uint32_t idName, int32_t type, int32_t page, void* ud), void* splitData,
                      CommonCB cb, void* ud) {
    LOAD(str(src));
    if (!isDir(str(destFolder))) return fail(eDestFolder, str(destFolder));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    Rec rec("PTB_SplitLayers");
    rec("src", src)("singlePages", singlePages)("destFolder", destFolder);
    for (const std::string& name : layerNames(pdf)) {
        for (int32_t page = singlePages ? 0 : -1; page < (singlePages ? (int32_t)pdf.pages.size() : 0); page++) {
            std::string path = joinPath(destFolder, stem(src) + "_" + name + (page >= 0 ? "_" + std::to_string(page) : "") + ".pdf");
            std::vector<std::string> pages = page >= 0 ? std::vector<std::string>{pdf.pages[page]} : pdf.pages;
            if (E e = writeFile(path, makePdf(rec.line, pages, pdf.width, pdf.height, {layer(name)}))) return e;
            if (cbSplit) cbSplit(newStr(path), newStr(name), 0, page, splitData);
        }
    }
    return eNone;
}

// ---- colours ----

API E PTB_ConvertColors(const uint16_t** cfgFiles, uint32_t cfgFilesCount, const uint16_t* srcFile, const uint16_t* dstFile, CommonCB cb, void* ud) {
    LOAD(u16(srcFile));
    Rec rec("PTB_ConvertColors");
    rec("cfgFilesCount", cfgFilesCount);
    for (uint32_t i = 0; i < cfgFilesCount; i++) {
        NEED_FILE(u16(cfgFiles[i]));
        rec("cfgFile", u16(cfgFiles[i]));
    }
    rec("srcFile", u16(srcFile))("dstFile", u16(dstFile));
    return writePdf(u16(dstFile), rec, pdf, pdf.pages.size(), cb, ud);
}

API E PTB_ExtractICCProfile(const uint16_t* src, const uint16_t* (*cbSave)(uint32_t currentPath, void* ud), void* saveData, CommonCB cb, void* ud) {
    LOAD(u16(src));
    if (E e = progress(cb, ud, pdf.pages.size())) return e;
    int index = 0;
    for (const std::string& profile : iccProfiles(pdf.raw)) {
        const uint16_t* path = cbSave ? cbSave(newStr(stem(u16(src)) + "_" + std::to_string(index++) + ".icc"), saveData) : nullptr;
        if (!path) continue;
        if (E e = writeFile(u16(path), profile)) return e;
    }
    return eNone;
}
