// Stand-in for the native pdfEngine: PRC engines, profiles in the stand-in's own text format,
// preflight, PDF/A, reports and preflight certificates. The project's README says what it does and does not do.
#include "core.hpp"
#include <map>
#include <ctime>
#include <sstream>

struct Rule { std::string name, severity, text; uint64_t profile; };
struct Fixup { std::string name, from, to; };
struct Param { std::string key, value, name, current; };
struct Profile { std::string name; std::vector<uint64_t> rules, fixups, params; };
struct Meta { std::string name; std::vector<std::string> steps; };
struct Engine { std::vector<uint64_t> profiles, metas; };
struct Hit { std::string rule; int32_t severity; uint32_t page; };
struct Result { std::string doc, profile; std::vector<Hit> hits; std::vector<std::pair<std::string, int32_t>> fixups; };

static uint64_t g_nextId = 1;
static std::map<uint64_t, Engine> g_engines;
static std::map<uint64_t, Profile> g_profiles;
static std::map<uint64_t, Meta> g_metas;
static std::map<uint64_t, Rule> g_rules;
static std::map<uint64_t, Fixup> g_fixups;
static std::map<uint64_t, Param> g_params;
static std::map<uint64_t, Result> g_results;

typedef bool (*PRCCB)(uint32_t max, uint32_t current, uint32_t idStr, void* userData);
typedef bool (*PreflightCB)(uint32_t max, uint32_t current, int32_t part, uint32_t idStr, void* userData);
typedef void (*EnumCB)(uint64_t idEng, uint64_t id, void* userData);
typedef void (*DynParamCB)(uint64_t idParam, void* userData);
typedef void (*FixupCB)(uint64_t idEng, uint64_t idFxup, int32_t state, uint64_t idReason, void* userData);
typedef int32_t (*HitCB)(uint64_t idEng, uint64_t idProf, uint64_t idRule, uint64_t idResult, uint64_t idHit, int32_t sev,
                         uint32_t page, void* userData);
typedef const char* (*SaveCB)(uint64_t idResult, int32_t reason, int32_t reasonPDFX, int32_t versionPDFX, int32_t reasonPDFA,
                              int32_t versionPDFA, uint64_t currentPath, void* userData);
typedef void (*SequenceCB)(uint64_t idEng, uint64_t idProf, uint64_t idRule, uint64_t idFxup, uint64_t idActn, int32_t state,
                           void* userData);
typedef const char* (*SequenceSaveCB)(int32_t reason, uint64_t idCurrentPath, void* userData);

static const uint32_t edtName = 0x01000001, edtDynParamKey = 0xA0000001, edtDynParamDefValue = 0xA0000002,
                      edtDynParamName = 0xA0000003;
static const int32_t fsSuccess = 0, fsNotRequired = 2;
static const char* severityName(int32_t s) { return s == 3 ? "Error" : s == 2 ? "Warning" : "Info"; }

static std::vector<std::string> fields(const std::string& line) {
    std::vector<std::string> out;
    size_t p = 0;
    for (size_t q; (q = line.find(" | ", p)) != std::string::npos; p = q + 3) out.push_back(line.substr(p, q - p));
    out.push_back(line.substr(p));
    return out;
}

API E PTB_PRCEngineCreate(uint64_t* idEng) {
    *idEng = g_nextId++;
    g_engines[*idEng];
    return eNone;
}

API E PTB_PRCEngineDispose(uint64_t idEng) {
    if (!g_engines.erase(idEng)) return fail(ePRCInvalidEngineID, std::to_string(idEng));
    return eNone;
}

API E PTB_PRCEngineImportPackageFromFile2(uint64_t idEng, const char* file, bool ignoreHash, PRCCB cb, void* userData) {
    auto eng = g_engines.find(idEng);
    if (eng == g_engines.end()) return fail(ePRCInvalidEngineID, std::to_string(idEng));
    if (!isFile(str(file))) return fail(eSrcFile, str(file));
    std::vector<std::string> lines;
    std::stringstream ss(readFile(file));
    for (std::string l; std::getline(ss, l);)
        if (!l.empty() && l != "\r") lines.push_back(l);
    Profile* prof = nullptr;
    Meta* meta = nullptr;
    for (size_t i = 0; i < lines.size(); i++) {
        if (cb && !cb(lines.size(), i + 1, newStr(lines[i]), userData)) return fail(eCancel, "cancelled by the PRC callback");
        std::vector<std::string> f = fields(lines[i]);
        uint64_t id = g_nextId++;
        if (f[0] == "profile" && f.size() == 2) {
            g_profiles[id] = {f[1]};
            prof = &g_profiles[id];
            eng->second.profiles.push_back(id);
        } else if (f[0] == "metaprofile" && f.size() == 2) {
            g_metas[id] = {f[1]};
            meta = &g_metas[id];
            eng->second.metas.push_back(id);
        } else if (f[0] == "rule" && f.size() == 4 && prof && (f[2] == "info" || f[2] == "warning" || f[2] == "error")) {
            g_rules[id] = {f[1], f[2], f[3], eng->second.profiles.back()};
            prof->rules.push_back(id);
        } else if (f[0] == "fixup" && f.size() == 4 && prof) {
            g_fixups[id] = {f[1], f[2], f[3]};
            prof->fixups.push_back(id);
        } else if (f[0] == "param" && f.size() == 4 && prof) {
            g_params[id] = {f[1], f[2], f[3], f[2]};
            prof->params.push_back(id);
        } else if (f[0] == "step" && f.size() == 2 && meta) {
            meta->steps.push_back(f[1]);
        } else {
            return fail(ePRCRepositoryDefect, std::string(file) + " line " + std::to_string(i + 1) + ": " + lines[i]);
        }
    }
    return eNone;
}

API E PTB_PRCEnumProfiles(uint64_t idEng, EnumCB cb, void* userData) {
    auto eng = g_engines.find(idEng);
    if (eng == g_engines.end()) return fail(ePRCInvalidEngineID, std::to_string(idEng));
    for (uint64_t id : eng->second.profiles) cb(idEng, id, userData);
    return eNone;
}

API E PTB_PRCEnumMetaProfiles(uint64_t idEng, EnumCB cb, void* userData) {
    auto eng = g_engines.find(idEng);
    if (eng == g_engines.end()) return fail(ePRCInvalidEngineID, std::to_string(idEng));
    for (uint64_t id : eng->second.metas) cb(idEng, id, userData);
    return eNone;
}

template <class T>
static E nameData(const std::map<uint64_t, T>& objects, uint64_t id, uint32_t edt, uint64_t* idStr, E invalid) {
    auto it = objects.find(id);
    if (it == objects.end()) return fail(invalid, std::to_string(id));
    if (edt != edtName) return fail(ePRCInvalidDataType, std::to_string(edt));
    *idStr = newStr(it->second.name);
    return eNone;
}

API E PTB_PRCGetProfileData(uint64_t, uint64_t idProf, uint32_t edt, uint32_t*, uint64_t* idStr) {
    return nameData(g_profiles, idProf, edt, idStr, ePRCInvalidProfID);
}
API E PTB_PRCGetRuleData(uint64_t, uint64_t idRule, uint32_t edt, uint32_t*, uint64_t* idStr) {
    return nameData(g_rules, idRule, edt, idStr, ePRCInvalidRuleID);
}
API E PTB_PRCGetFixupData(uint64_t, uint64_t idFixup, uint32_t edt, uint32_t*, uint64_t* idStr) {
    return nameData(g_fixups, idFixup, edt, idStr, ePRCInvalidFxupID);
}
// The stand-in's profiles hold no actions.
API E PTB_PRCGetActionData(uint64_t, uint64_t idAction, uint32_t edt, uint32_t*, uint64_t* idStr) {
    return nameData(std::map<uint64_t, Rule>(), idAction, edt, idStr, ePRCInvalidActnID);
}

static std::vector<uint64_t> metaProfiles(uint64_t idEng, uint64_t idMPrf) {
    std::vector<uint64_t> out;
    for (const std::string& step : g_metas[idMPrf].steps)
        for (uint64_t id : g_engines[idEng].profiles)
            if (g_profiles[id].name == step) out.push_back(id);
    return out;
}

API E PTB_PRCEngineProfileEnumDynParams(uint64_t, uint64_t idProf, DynParamCB cb, void* userData) {
    if (!g_profiles.count(idProf)) return fail(ePRCInvalidProfID, std::to_string(idProf));
    for (uint64_t id : g_profiles[idProf].params) cb(id, userData);
    return eNone;
}

API E PTB_PRCEngineMetaProfileEnumDynParams(uint64_t idEng, uint64_t idMPrf, DynParamCB cb, void* userData) {
    if (!g_metas.count(idMPrf)) return fail(ePRCInvalidMPrfID, std::to_string(idMPrf));
    for (uint64_t prof : metaProfiles(idEng, idMPrf)) PTB_PRCEngineProfileEnumDynParams(idEng, prof, cb, userData);
    return eNone;
}

API E PTB_PRCGetDynParamData(uint64_t idParam, uint32_t edt, uint64_t* idStr) {
    auto it = g_params.find(idParam);
    if (it == g_params.end()) return fail(ePRCInvalidDynParamID, std::to_string(idParam));
    const Param& p = it->second;
    if (edt != edtDynParamKey && edt != edtDynParamDefValue && edt != edtDynParamName)
        return fail(ePRCInvalidDataType, std::to_string(edt));
    *idStr = newStr(edt == edtDynParamKey ? p.key : edt == edtDynParamDefValue ? p.value : p.name);
    return eNone;
}

API E PTB_PRCSetDynParamValueString(uint64_t idParam, const char* value) {
    auto it = g_params.find(idParam);
    if (it == g_params.end()) return fail(ePRCInvalidDynParamID, std::to_string(idParam));
    it->second.current = str(value);
    return eNone;
}

// Reports the preflight parts in their order; a false answer cancels.
static E parts(PreflightCB cb, void* userData, std::initializer_list<int32_t> list) {
    static const char* names[] = {"Prepare", "PreCheck", "PreCheckDone", "PreCheckHitProblems", "Fixup", "FixupDone",
                                  "PostCheck", "PostCheckDone", "FixupSuccess", "FixupFailure", "FixupNotRequired", "ExternalCheck"};
    uint32_t i = 0;
    for (int32_t part : list)
        if (cb && !cb(list.size(), ++i, part, newStr(names[part]), userData)) return fail(eCancel, "cancelled by the progress callback");
    return eNone;
}

struct Run {
    uint64_t eng = 0, result = 0;
    HitCB hit = nullptr; void* hitData = nullptr;
    FixupCB fixup = nullptr; void* fixupData = nullptr;
    SequenceCB sequence = nullptr; void* sequenceData = nullptr;
    uint32_t perPage = UINT32_MAX, perDoc = UINT32_MAX, first = 0, last = UINT32_MAX;
};

static E reportHit(Run& run, uint64_t idProf, uint64_t idRule, int32_t sev, uint32_t page) {
    Result& res = g_results[run.result];
    res.hits.push_back({g_rules[idRule].name, sev, page});
    if (run.sequence) run.sequence(run.eng, idProf, idRule, 0, 0, sev + 1, run.sequenceData);
    if (run.hit && run.hit(run.eng, idProf, idRule, run.result, res.hits.size(), sev, page, run.hitData) == 0)
        return fail(eCancel, "cancelled by the hit callback");
    return eNone;
}

// Checks the profile's rules on the pages in range, then (unless only analysing) runs its fixups.
static E runProfile(Run& run, uint64_t idProf, Pdf& pdf, bool fixups, bool& changed) {
    const Profile& prof = g_profiles[idProf];
    uint32_t inDoc = 0;
    for (uint32_t page = run.first; page < pdf.pages.size() && page <= run.last; page++) {
        uint32_t inPage = 0;
        for (uint64_t idRule : prof.rules) {
            std::string text = g_rules[idRule].text;
            for (uint64_t idParam : prof.params) text = replaceAll(text, "{" + g_params[idParam].key + "}", g_params[idParam].current);
            if (pdf.pages[page].find(text) == std::string::npos || inPage >= run.perPage || inDoc >= run.perDoc) continue;
            inPage++, inDoc++;
            const std::string& s = g_rules[idRule].severity;
            E e = reportHit(run, idProf, idRule, s == "error" ? 3 : s == "warning" ? 2 : 1, page);
            if (e != eNone) return e;
        }
    }
    for (uint64_t idFxup : fixups ? prof.fixups : std::vector<uint64_t>()) {
        const Fixup& fx = g_fixups[idFxup];
        int count = 0;
        for (uint32_t page = run.first; page < pdf.pages.size() && page <= run.last; page++)
            if (pdf.pages[page].find(fx.from) != std::string::npos) pdf.pages[page] = replaceAll(pdf.pages[page], fx.from, fx.to), count++;
        int32_t state = count ? fsSuccess : fsNotRequired;
        changed |= count > 0;
        g_results[run.result].fixups.push_back({fx.name, state});
        if (run.fixup)
            run.fixup(run.eng, idFxup, state, newStr(count ? "replaced on " + std::to_string(count) + " pages" : "text not found"), run.fixupData);
        if (run.sequence && count) run.sequence(run.eng, idProf, 0, idFxup, 0, 5, run.sequenceData);
    }
    return eNone;
}

static uint64_t newResult(const std::string& doc, const std::string& profile) {
    uint64_t id = g_nextId++;
    g_results[id] = {doc, profile};
    return id;
}

static E saveTo(const char* path, const std::string& record, const Pdf& pdf, const std::vector<std::string>& extra = {}) {
    if (!path) return eNone;
    return writeFile(path, makePdf(record, pdf.pages, pdf.width, pdf.height, extra));
}

API E PTB_Preflight6(const char* doc, uint64_t idEng, uint64_t idProf, DynParamCB cbDynParam, void* dynParamData, FixupCB cbFixup,
                     void* fixupData, HitCB cbHit, void* hitData, PreflightCB cbProgress, void* progressData, SaveCB cbSave,
                     void* saveData, uint32_t flags, uint32_t hitsperpage, uint32_t hitsperdoc, uint32_t firstPage,
                     uint32_t lastPage, uint64_t* idResult, void*) {
    if (!g_engines.count(idEng)) return fail(ePRCInvalidEngineID, std::to_string(idEng));
    if (!g_profiles.count(idProf)) return fail(ePRCInvalidProfID, std::to_string(idProf));
    Pdf pdf;
    E e = loadPdf(str(doc), pdf);
    if (e != eNone) return e;
    for (uint64_t idParam : g_profiles[idProf].params)
        if (cbDynParam) cbDynParam(idParam, dynParamData);
    Run run;
    run.eng = idEng, run.result = newResult(doc, g_profiles[idProf].name);
    run.hit = cbHit, run.hitData = hitData, run.fixup = cbFixup, run.fixupData = fixupData;
    run.perPage = hitsperpage, run.perDoc = hitsperdoc, run.first = firstPage, run.last = lastPage;
    bool analyzeOnly = flags & 8, changed = false;
    if ((e = parts(cbProgress, progressData, {0, 1})) != eNone || (e = runProfile(run, idProf, pdf, !analyzeOnly, changed)) != eNone ||
        (e = parts(cbProgress, progressData, {2, 4, 5})) != eNone)
        return e;
    *idResult = run.result;
    if (changed && cbSave) {
        const char* path = cbSave(run.result, 3, 0, 0, 0, 0, newStr(doc), saveData);
        Rec rec("PTB_Preflight6");
        rec("doc", doc)("profile", g_profiles[idProf].name)("flags", flags)("hitsperpage", hitsperpage)("hitsperdoc", hitsperdoc)
            ("firstPage", firstPage)("lastPage", lastPage);
        return saveTo(path, rec.line, pdf);
    }
    return eNone;
}

// ---- PDF/A ----

static const char* pdfaPart(int32_t version) { return version <= 1 ? "1" : version <= 4 ? "2" : "3"; }

static std::string conformance(int32_t v) {
    static const char* letters[] = {"A", "B", "A", "B", "U", "A", "B", "U"};
    return v >= 0 && v < 8 ? letters[v] : "B";
}
static bool conforms(const Pdf& pdf, int32_t v) {
    return pdf.raw.find(std::string("<pdfaid:part>") + pdfaPart(v) + "</pdfaid:part>") != std::string::npos &&
           pdf.raw.find("<pdfaid:conformance>" + conformance(v) + "</pdfaid:conformance>") != std::string::npos;
}

// The built-in rule and fixup of the PDF/A calls, made once a version.
static uint64_t builtIn(std::map<int32_t, uint64_t>& ids, int32_t v, bool rule) {
    if (!ids.count(v)) {
        ids[v] = g_nextId++;
        std::string version = std::string("PDF/A-") + pdfaPart(v) + conformance(v);
        if (rule) g_rules[ids[v]] = {"Document is not " + version, "error", "", 0};
        else g_fixups[ids[v]] = {"Convert to " + version, "", ""};
    }
    return ids[v];
}

// Loads the document and checks it against the PDF/A version (and the custom profile's rules),
// reporting the preflight parts before and those given after.
static E checkPDFA(const char* doc, int32_t version, uint64_t idEng, uint64_t idProf, HitCB cbHit, void* hitData, PreflightCB cbProgress,
                   void* progressData, std::initializer_list<int32_t> after, Pdf& pdf, Run& run) {
    static std::map<int32_t, uint64_t> rules;
    if (E e = loadPdf(str(doc), pdf)) return e;
    run.eng = idEng, run.result = newResult(doc, g_profiles.count(idProf) ? g_profiles[idProf].name : "PDF/A");
    run.hit = cbHit, run.hitData = hitData;
    if (E e = parts(cbProgress, progressData, {0, 1})) return e;
    if (!conforms(pdf, version))
        if (E e = reportHit(run, 0, builtIn(rules, version, true), 3, 0)) return e;
    bool changed = false;
    if (g_profiles.count(idProf))
        if (E e = runProfile(run, idProf, pdf, false, changed)) return e;
    return parts(cbProgress, progressData, after);
}

API E PTB_CheckPDFA(const char* doc, int32_t version, HitCB cbHit, void* hitData, PreflightCB cbProgress, void* progressData,
                    uint64_t idEng, uint64_t idProf, uint64_t* idResult, void*) {
    Pdf pdf;
    Run run;
    if (E e = checkPDFA(doc, version, idEng, idProf, cbHit, hitData, cbProgress, progressData, {2}, pdf, run)) return e;
    *idResult = run.result;
    return eNone;
}

API E PTB_ConvertPDFA8(const char* doc, int32_t version, FixupCB cbFixup, void* fixupData, HitCB cbHit, void* hitData,
                       PreflightCB cbProgress, void* progressData, SaveCB cbSave, void* saveData, uint32_t flags,
                       const char* fontfolder, const char* fontcachefolder, const char* fontsubstitutionfile,
                       const char* outputintentfile, const char* defaultprofile_gray, const char* defaultprofile_rgb,
                       const char* defaultprofile_cmyk, const char* bookmarkfile, const char* xmpfile,
                       uint32_t forceconv_resolution, bool topdf_print, uint32_t topdf_firstPage, uint32_t topdf_lastPage,
                       uint64_t idEng, uint64_t idProf, uint64_t* idResult, void*) {
    static std::map<int32_t, uint64_t> fixups;
    Pdf pdf;
    Run run;
    if (E e = checkPDFA(doc, version, idEng, idProf, cbHit, hitData, cbProgress, progressData, {2, 4, 5}, pdf, run)) return e;
    bool convert = !conforms(pdf, version);
    uint64_t idFxup = builtIn(fixups, version, false);
    int32_t state = convert ? fsSuccess : fsNotRequired;
    g_results[run.result].fixups.push_back({g_fixups[idFxup].name, state});
    if (cbFixup) cbFixup(idEng, idFxup, state, newStr(convert ? "PDF/A identification added" : "already conforming"), fixupData);
    *idResult = run.result;
    if (!convert || !cbSave) return eNone;
    const char* path = cbSave(run.result, 3, 0, 0, 1, version, newStr(doc), saveData);
    Rec rec("PTB_ConvertPDFA8");
    rec("doc", doc)("version", version)("flags", flags)("fontfolder", fontfolder)("fontcachefolder", fontcachefolder)
        ("fontsubstitutionfile", fontsubstitutionfile)("outputintentfile", outputintentfile)("defaultprofile_gray", defaultprofile_gray)
        ("defaultprofile_rgb", defaultprofile_rgb)("defaultprofile_cmyk", defaultprofile_cmyk)("bookmarkfile", bookmarkfile)
        ("xmpfile", xmpfile)("forceconv_resolution", forceconv_resolution)("topdf_print", topdf_print)
        ("topdf_firstPage", topdf_firstPage)("topdf_lastPage", topdf_lastPage);
    std::string xmp = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><pdfaid:part>" + std::string(pdfaPart(version)) +
                      "</pdfaid:part><pdfaid:conformance>" + conformance(version) + "</pdfaid:conformance></x:xmpmeta>";
    return saveTo(path, rec.line, pdf, {"<< /Type /Metadata /Subtype /XML /Length " + std::to_string(xmp.size()) + " >>\nstream\n" + xmp + "\nendstream"});
}

// ---- meta profiles ----

API E PTB_PreflightMetaProfile(const char* doc, uint64_t idEng, uint64_t idMPrf, DynParamCB cbDynParam, void* dynParamData,
                               SequenceCB cbSequence, void* sequenceData, FixupCB cbFixup, void* fixupData, HitCB cbHit,
                               void* hitData, PreflightCB cbProgress, void* progressData, SequenceSaveCB cbSequenceSave,
                               void* sequenceSaveData, uint32_t flags, uint32_t firstPage, uint32_t lastPage, uint64_t* idResult,
                               void*) {
    if (!g_engines.count(idEng)) return fail(ePRCInvalidEngineID, std::to_string(idEng));
    if (!g_metas.count(idMPrf)) return fail(ePRCInvalidMPrfID, std::to_string(idMPrf));
    Pdf pdf;
    E e = loadPdf(str(doc), pdf);
    if (e != eNone) return e;
    if (cbDynParam) PTB_PRCEngineMetaProfileEnumDynParams(idEng, idMPrf, cbDynParam, dynParamData);
    Run run;
    run.eng = idEng, run.result = newResult(doc, g_metas[idMPrf].name);
    run.hit = cbHit, run.hitData = hitData, run.fixup = cbFixup, run.fixupData = fixupData;
    run.sequence = cbSequence, run.sequenceData = sequenceData, run.first = firstPage, run.last = lastPage;
    bool changed = false;
    if ((e = parts(cbProgress, progressData, {0, 1})) != eNone) return e;
    for (uint64_t idProf : metaProfiles(idEng, idMPrf)) {
        if (cbSequence) cbSequence(idEng, idProf, 0, 0, 0, 0, sequenceData);
        if ((e = runProfile(run, idProf, pdf, !(flags & 8), changed)) != eNone) return e;
        if (cbSequence) cbSequence(idEng, idProf, 0, 0, 0, 7, sequenceData);
    }
    *idResult = run.result;
    if (!changed || !cbSequenceSave) return eNone;
    Rec rec("PTB_PreflightMetaProfile");
    rec("doc", doc)("metaprofile", g_metas[idMPrf].name)("flags", flags)("firstPage", firstPage)("lastPage", lastPage);
    return saveTo(cbSequenceSave(0, newStr(doc), sequenceSaveData), rec.line, pdf);
}

// ---- reports ----

static std::vector<Hit> shownHits(const Result& res, uint32_t parts, uint32_t firstPage, uint32_t lastPage) {
    std::vector<Hit> out;
    for (const Hit& h : res.hits) {
        if ((h.severity == 3 && (parts & 0x01000000)) || (h.severity == 2 && (parts & 0x00800000)) ||
            (h.severity == 1 && (parts & 0x00400000)) || h.page < firstPage || h.page > lastPage)
            continue;
        out.push_back(h);
    }
    return out;
}

static std::string xmlReport(const Result& res, const std::vector<Hit>& hits) {
    std::string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<report document=\"" + xmlEscape(res.doc) + "\" profile=\"" +
                      xmlEscape(res.profile) + "\">\n";
    for (const Hit& h : hits)
        xml += "  <hit rule=\"" + xmlEscape(h.rule) + "\" severity=\"" + severityName(h.severity) + "\" page=\"" + std::to_string(h.page) + "\"/>\n";
    return xml + "</report>\n";
}

static std::vector<std::string> reportLines(const Result& res, const std::vector<Hit>& hits) {
    std::vector<std::string> lines = {"Document: " + res.doc, "Profile: " + res.profile, "Hits: " + std::to_string(hits.size())};
    for (const Hit& h : hits) lines.push_back(std::string(severityName(h.severity)) + " | " + h.rule + " | page " + std::to_string(h.page));
    return lines;
}

API E PTB_Report(uint64_t idResult, const char* dest, int32_t type, int32_t txtending, int32_t txtencode, uint32_t parts_,
                 int32_t details, const char* externalResource, PreflightCB cbProgress, void* progressData, uint32_t firstPage,
                 uint32_t lastPage, void*) {
    auto it = g_results.find(idResult);
    if (it == g_results.end()) return fail(ePreflightInvalidID, std::to_string(idResult));
    E e = parts(cbProgress, progressData, {0});
    if (e != eNone) return e;
    std::vector<Hit> hits = shownHits(it->second, parts_, firstPage, lastPage);
    std::vector<std::string> lines = reportLines(it->second, hits);
    std::string out;
    if (type >= 256 && type < 512) {
        out = xmlReport(it->second, hits);
    } else if (type >= 512 && type < 768) {
        std::string text;
        for (const std::string& l : lines) text += l + "\n";
        Rec rec("PTB_Report");
        rec("type", type)("parts", parts_)("details", details)("externalResource", externalResource);
        out = makePdf(rec.line, {text});
    } else if (type >= 768 && type < 1024) {
        out = "<html><body><h1>" + xmlEscape(lines[0]) + "</h1>\n<ul>\n";
        for (size_t i = 1; i < lines.size(); i++) out += "<li>" + xmlEscape(lines[i]) + "</li>\n";
        out += "</ul></body></html>\n";
    } else {
        const char* ending = txtending == 0 ? "\r" : txtending == 1 ? "\n" : "\r\n";
        std::string text;
        for (const std::string& l : lines) text += l + ending;
        if (txtencode == 0) {
            out = text;
        } else {
            for (uint16_t u : toUTF16(text)) {
                char hi = (char)(u >> 8), lo = (char)(u & 0xFF);
                out += txtencode == 1 ? std::string{hi, lo} : std::string{lo, hi};
            }
        }
    }
    return writeFile(str(dest), out);
}

API E PTB_ReportXML(uint64_t idResult, const char* dest, uint32_t maxNumPages, uint32_t, uint32_t, uint32_t, uint32_t, uint32_t,
                    uint32_t, PreflightCB cbProgress, void* progressData, uint32_t firstPage, uint32_t lastPage, void*) {
    auto it = g_results.find(idResult);
    if (it == g_results.end()) return fail(ePreflightInvalidID, std::to_string(idResult));
    E e = parts(cbProgress, progressData, {0});
    if (e != eNone) return e;
    std::vector<Hit> hits;
    for (const Hit& h : shownHits(it->second, 0, firstPage, lastPage))
        if (h.page - firstPage < maxNumPages) hits.push_back(h);
    return writeFile(str(dest), xmlReport(it->second, hits));
}

API E PTB_PreflightRelease(uint64_t idResult, void*) {
    if (!g_results.erase(idResult)) return fail(ePreflightInvalidID, std::to_string(idResult));
    return eNone;
}

// ---- certificates ----

typedef void (*PCertCB)(int32_t status, uint64_t profile_name, uint64_t profile_creator, uint64_t profile_creator_version,
                        uint64_t profile_fingerprint, int32_t result, uint64_t results_string, uint64_t results_description,
                        uint64_t executed_date, void* userData);

static const std::string certMark = "%PTBCERT | ";

static std::string checksum(const std::string& bytes) {
    uint64_t h = 1469598103934665603ull;
    for (unsigned char c : bytes) h = (h ^ c) * 1099511628211ull;
    char buf[20];
    snprintf(buf, sizeof buf, "%016llx", (unsigned long long)h);
    return buf;
}

API E PTB_PCertEmbed(uint64_t idResult, const uint16_t* dest) {
    auto it = g_results.find(idResult);
    if (it == g_results.end()) return fail(ePreflightInvalidID, std::to_string(idResult));
    const Result& res = it->second;
    if (!isFile(res.doc)) return fail(eSrcFile, res.doc);
    std::string doc = readFile(res.doc);
    int32_t worst = 0, counts[4] = {0, 0, 0, 0};
    for (const Hit& h : res.hits) worst = std::max(worst, h.severity), counts[h.severity]++;
    char date[32];
    time_t now = time(nullptr);
    strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%SZ", gmtime(&now));
    std::string line = certMark + res.profile + " | pdfEngine stand-in | 1.2.0 | " + checksum(doc) + " | " + std::to_string(worst) +
                       " | " + std::to_string(counts[3]) + " errors, " + std::to_string(counts[2]) + " warnings, " +
                       std::to_string(counts[1]) + " infos | " + date + "\n";
    return writeFile(u16(dest), doc + line);
}

static E findCert(const std::string& path, std::string& doc, size_t& at) {
    if (!isFile(path)) return fail(eSrcFile, path);
    doc = readFile(path);
    at = doc.rfind(certMark);
    if (at == std::string::npos) return fail(ePreflightCertificate, "no preflight certificate in " + path);
    return eNone;
}

API E PTB_PCertValidate(const uint16_t* doc, PCertCB cb, void* userData) {
    std::string bytes;
    size_t at;
    E e = findCert(u16(doc), bytes, at);
    if (e != eNone) return e;
    std::string line = bytes.substr(at + certMark.size());
    std::vector<std::string> f = fields(line.substr(0, line.find('\n')));
    if (f.size() != 7) return fail(ePreflightCertificate, "defect preflight certificate");
    int32_t worst = atoi(f[4].c_str());
    bool changed = checksum(bytes.substr(0, at)) != f[3], valid = worst < 3;
    int32_t status = valid ? (changed ? 1 : 2) : (changed ? 3 : 4);
    if (cb)
        cb(status, newStr(f[0]), newStr(f[1]), newStr(f[2]), newStr(f[3]), worst == 3 ? 0 : worst == 2 ? 1 : 2,
           newStr(worst ? severityName(worst) : "None"), newStr(f[5]), newStr(f[6]), userData);
    return eNone;
}

API E PTB_PCertRemove(const uint16_t* doc, const uint16_t* dest) {
    std::string bytes;
    size_t at;
    E e = findCert(u16(doc), bytes, at);
    if (e != eNone) return e;
    size_t end = bytes.find('\n', at);
    return writeFile(u16(dest), bytes.erase(at, end == std::string::npos ? std::string::npos : end - at + 1));
}
