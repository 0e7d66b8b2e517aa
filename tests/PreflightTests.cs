/*
 * Exercises the preflight engine end to end, using a small pipe-separated profile and a three-page
 * test PDF that each test instance writes into its own folder. Most tests call PTB_Preflight or a
 * sibling entry point with callbacks that append hit, fixup, progress or step strings to lists.
 * They then compare those lists with the exact order the engine must produce. A TResultID filled
 * by a run feeds later report, certify and release calls, so the producing call must come first
 * and PTB_PreflightRelease last. Saved files are checked through the string Record returns, which
 * carries the flags and hit limits the engine received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static ValdeVo.PDFEngine.CPreflight;
using static ValdeVo.PDFEngine.Tests.Helpers;

namespace ValdeVo.PDFEngine.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh folder, profile and
    /// document and no files are shared between tests.
    /// </summary>
    public class PreflightTests
    {
        /// <summary>
        /// Each line is a pipe-separated record. As the tests expect, page 0 ("DRAFT for ACME")
        /// hits Draft left in and Customer named, page 1 hits nothing, and page 2 ("DRAFT LOWRES")
        /// hits Draft left in and Low resolution. {customer} takes the param default ACME unless a
        /// dynamic-parameter callback replaces it. The fixup turns DRAFT into FINAL, and the meta
        /// profile runs Print check as its one step.
        /// </summary>
        const string ProfileText = "profile | Print check\n" +
            "rule | Draft left in | error | DRAFT\n" +
            "rule | Customer named | info | {customer}\n" +
            "rule | Low resolution | warning | LOWRES\n" +
            "fixup | Remove draft mark | DRAFT | FINAL\n" +
            "param | customer | ACME | Customer name\n" +
            "metaprofile | Full run\n" +
            "step | Print check\n";

        /// <summary>
        /// Field initializers run before the constructor body, so profile and doc can be placed
        /// inside this folder.
        /// </summary>
        readonly string folder = NewFolder();
        readonly string profile;
        readonly string doc;

        public PreflightTests()
        {
            profile = Path.Combine(folder, "print.prc");
            File.WriteAllText(profile, ProfileText);
            // Hits number pages from 0 in this array order, so page 2 is "DRAFT LOWRES".
            doc = Pdf(folder, "doc.pdf", new[] { "DRAFT for ACME", "clean for Globex", "DRAFT LOWRES" });
        }

        /// <summary>
        /// Runs a plain preflight with no fixup, progress or save callbacks, asserts it succeeds
        /// and returns the result so tests can report on it or certify it. hits may be null, which
        /// the null-conditional Add allows, and each hit is recorded as rule@page without severity.
        /// </summary>
        TResultID Preflight(string file, List<string> hits = null, uint flags = 0)
        {
            var result = new TResultID();
            Assert.Equal(OK, PTB_Preflight(file, profile, null, IntPtr.Zero, null, IntPtr.Zero,
                (id, rule, hit, sev, page, u) => { hits?.Add($"{rule}@{page}"); return PTB_EHitCBResult.PTB_ehcbrContinue; }, IntPtr.Zero,
                null, IntPtr.Zero, null, IntPtr.Zero, false, flags, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            return result;
        }

        [Fact]
        public void PreflightReportsHitsAndFixupsAndSavesTheFixedPdf()
        {
            var hits = new List<string>();
            var fixups = new List<string>();
            var parts = new List<CProgress.PTB_EPreflightPart>();
            string saved = Path.Combine(folder, "fixed.pdf");
            var result = new TResultID();
            // The booleans true, false, true are expected to reach the saved file as flags=6. The
            // save callback checks that it gets the source path and a fixup-success reason before
            // naming the target file.
            Assert.Equal(OK, PTB_Preflight(doc, profile, null, IntPtr.Zero,
                (name, state, reason, u) => fixups.Add($"{name}:{state}"), IntPtr.Zero,
                (id, rule, hit, sev, page, u) => { hits.Add($"{rule}@{page}:{sev}"); return PTB_EHitCBResult.PTB_ehcbrContinue; }, IntPtr.Zero,
                (max, current, part, id, u) => { parts.Add(part); return true; }, IntPtr.Zero,
                (id, reason, rx, vx, ra, va, path, u) => { Assert.Equal(PTB_ESaveAsReason.PTB_esarFixupSuccess, reason); Assert.Equal(doc, Text(path)); return saved; }, IntPtr.Zero,
                true, false, true, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));

            // Hits arrive page by page and, within a page, in profile order. Page 1 gives none
            // because its text has no DRAFT, LOWRES or ACME.
            Assert.Equal(new[] { "Draft left in@0:PTB_PRCErcsError", "Customer named@0:PTB_PRCErcsInfo", "Draft left in@2:PTB_PRCErcsError", "Low resolution@2:PTB_PRCErcsWarning" }, hits);
            Assert.Equal(new[] { "Remove draft mark:PTB_efsFixupSuccess" }, fixups);
            // The run goes prepare, check, fixup, with each stage closed by its Done part. This
            // exact list fails if progress parts are added, dropped or reordered.
            Assert.Equal(new[] { CProgress.PTB_EPreflightPart.PTB_eppPrepare, CProgress.PTB_EPreflightPart.PTB_eppPreCheck, CProgress.PTB_EPreflightPart.PTB_eppPreCheckDone, CProgress.PTB_EPreflightPart.PTB_eppFixup, CProgress.PTB_EPreflightPart.PTB_eppFixupDone }, parts);
            Assert.NotEqual(0UL, result.id);
            string fixedPdf = File.ReadAllText(saved);
            // Both DRAFT marks are replaced, so page 0 reads FINAL for ACME and no DRAFT remains
            // anywhere in the saved file.
            Assert.Contains("(FINAL for ACME) Tj", fixedPdf);
            Assert.DoesNotContain("DRAFT", fixedPdf);
            Assert.Contains(" flags=6 ", Record(saved));

            var again = new List<string>();
            // Preflighting the fixed file again drops both Draft left in hits, leaving only the
            // customer info and the low-resolution warning.
            Preflight(saved, again);
            Assert.Equal(new[] { "Customer named@0", "Low resolution@2" }, again);
        }

        [Fact]
        public void EveryPreflightOverloadPassesItsFlags()
        {
            string saved = Path.Combine(folder, "saved.pdf");
            PTB_SaveCB_Net save = (id, reason, rx, vx, ra, va, path, u) => saved;
            var result = new TResultID();
            // This overload takes two booleans, and true, false is expected to arrive as flags=2.
            Assert.Equal(OK, PTB_Preflight(doc, profile, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, save, IntPtr.Zero, true, false, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            Assert.Contains(" flags=2 ", Record(saved));
            // With no booleans, the overload passes flags=0.
            Assert.Equal(OK, PTB_Preflight(doc, profile, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, save, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            Assert.Contains(" flags=0 ", Record(saved));
            // With a boolean and a raw flags value of 1, the record shows flags=1, and both hit
            // limits the call does not take show as uint.MaxValue, 4294967295.
            Assert.Equal(OK, PTB_Preflight(doc, profile, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, save, IntPtr.Zero, false, 1u, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            Assert.Contains(" flags=1 hitsperpage=4294967295 hitsperdoc=4294967295 ", Record(saved));
        }

        [Fact]
        public void HitLimitsAnalyzeOnlyAndCancelAreKept()
        {
            var hits = new List<string>();
            bool fixupCalled = false, saveCalled = false;
            var result = new TResultID();
            // AnalyzeOnly with limits 1 and 2: page 0 keeps only Draft left in and drops Customer
            // named. Page 2 likewise keeps Draft left in and drops Low resolution, giving two
            // hits, which is within the document limit.
            Assert.Equal(OK, PTB_Preflight(doc, profile, null, IntPtr.Zero, (n, s, r, u) => fixupCalled = true, IntPtr.Zero,
                (id, rule, hit, sev, page, u) => { hits.Add($"{rule}@{page}"); return PTB_EHitCBResult.PTB_ehcbrContinue; }, IntPtr.Zero,
                null, IntPtr.Zero, (id, reason, rx, vx, ra, va, path, u) => { saveCalled = true; return null; }, IntPtr.Zero,
                false, (uint)PTB_EPreflightFlags.PTB_epfAnalyzeOnly, 1, 2, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            Assert.Equal(new[] { "Draft left in@0", "Draft left in@2" }, hits);
            // AnalyzeOnly must skip both the fixup and the save callback even though both are
            // supplied.
            Assert.False(fixupCalled);
            Assert.False(saveCalled);

            int calls = 0;
            // Returning cancel from the first hit stops the run with PTB_eerrCancel, so the
            // callback runs exactly once.
            Assert.Equal(CError.PTB_EError.PTB_eerrCancel, PTB_Preflight(doc, profile, null, IntPtr.Zero, null, IntPtr.Zero,
                (id, rule, hit, sev, page, u) => { calls++; return PTB_EHitCBResult.PTB_ehcbrCancel; }, IntPtr.Zero,
                null, IntPtr.Zero, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void DynamicParameterValueReachesTheRule()
        {
            var seen = new List<string>();
            var hits = new List<string>();
            var result = new TResultID();
            // The callback reads the key and the default before it overrides the value, so seen
            // records the profile's default ACME rather than Globex.
            Assert.Equal(OK, PTB_Preflight(doc, profile,
                (param, u) =>
                {
                    var key = new TStringID();
                    var value = new TStringID();
                    Assert.Equal(OK, PTB_PRCGetDynParamData(param, PTB_PRCEDataType.PTB_PRCEdtDynParamKey, key));
                    Assert.Equal(OK, PTB_PRCGetDynParamData(param, PTB_PRCEDataType.PTB_PRCEdtDynParamDefValue, value));
                    seen.Add(Text(key) + "=" + Text(value));
                    Assert.Equal(OK, PTB_PRCSetDynParamValueString(param, "Globex"));
                }, IntPtr.Zero, null, IntPtr.Zero,
                (id, rule, hit, sev, page, u) => { hits.Add($"{rule}@{page}"); return PTB_EHitCBResult.PTB_ehcbrContinue; }, IntPtr.Zero,
                null, IntPtr.Zero, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            Assert.Equal(new[] { "customer=ACME" }, seen);
            // With the value Globex, Customer named moves from page 0 to page 1, so the override
            // replaces the default rather than adding to it.
            Assert.Contains("Customer named@1", hits);
            Assert.DoesNotContain("Customer named@0", hits);
            // A dynamic-parameter ID of 0 is refused with an invalid-ID error instead of being
            // read.
            Assert.Equal(CError.PTB_EError.PTB_eerrPRCInvalidDynParamID, PTB_PRCGetDynParamData(new TDynParamID(0), PTB_PRCEDataType.PTB_PRCEdtDynParamKey, new TStringID()));
        }

        [Fact]
        public void ReportsListTheResultsHits()
        {
            TResultID result = Preflight(doc);
            string report = Path.Combine(folder, "report");
            Func<string> text = () => File.ReadAllText(report);

            // Text results in UTF-16LE with CRLF endings must be decoded with Encoding.Unicode
            // before matching.
            Assert.Equal(OK, PTB_PreflightReport(result, report, PTB_EReportType.PTB_eTextResults, PTB_ETextLineEndings.PTB_eCRLF, PTB_ETextEncoding.PTB_eUTF16LE, 0, PTB_EResultDetails.PTB_eAllDetails, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, IntPtr.Zero));
            string utf16 = Encoding.Unicode.GetString(File.ReadAllBytes(report));
            Assert.Contains("Error | Draft left in | page 2\r\n", utf16);
            Assert.Contains("Warning | Low resolution | page 2\r\n", utf16);

            // PTB_eHideErrors removes error hits from the summary, so the info line stays and
            // Draft left in disappears. CR-only endings give the trailing \r.
            Assert.Equal(OK, PTB_Report(result, report, PTB_EReportType.PTB_eTextSummary, PTB_ETextLineEndings.PTB_eCR, PTB_ETextEncoding.PTB_eUTF8, (uint)PTB_EResultParts.PTB_eHideErrors, PTB_EResultDetails.PTB_eNoDetails, null, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, IntPtr.Zero));
            Assert.Contains("Info | Customer named | page 0\r", text());
            Assert.DoesNotContain("Draft left in", text());

            // A page range of 1 to 2 keeps only page 2's hits, because page 1 has none, and drops
            // everything from page 0.
            Assert.Equal(OK, PTB_PreflightReport(result, report, PTB_EReportType.PTB_eXMLResults, PTB_ETextLineEndings.PTB_eLF, PTB_ETextEncoding.PTB_eUTF8, 0, PTB_EResultDetails.PTB_eAllDetails, null, IntPtr.Zero, 1, 2, IntPtr.Zero));
            Assert.Contains("<hit rule=\"Low resolution\" severity=\"Warning\" page=\"2\"/>", text());
            Assert.DoesNotContain("page=\"0\"", text());

            // A PDF summary is itself a PDF, and its report lines appear as text-show operators.
            Assert.Equal(OK, PTB_PreflightReport(result, report, PTB_EReportType.PTB_ePDFSummary, PTB_ETextLineEndings.PTB_eLF, PTB_ETextEncoding.PTB_eUTF8, 0, PTB_EResultDetails.PTB_eAllDetails, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, IntPtr.Zero));
            Assert.StartsWith("%PDF-", text());
            Assert.Contains("(Error | Draft left in | page 0) Tj", text());

            // PTB_eHTMLNoIcons still lists every hit as a plain list item.
            Assert.Equal(OK, PTB_PreflightReport(result, report, PTB_EReportType.PTB_eHTML, PTB_ETextLineEndings.PTB_eLF, PTB_ETextEncoding.PTB_eUTF8, (uint)PTB_EResultParts.PTB_eHTMLNoIcons, PTB_EResultDetails.PTB_eAllDetails, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, IntPtr.Zero));
            Assert.Contains("<li>Warning | Low resolution | page 2</li>", text());
            Assert.Contains("<li>Info | Customer named | page 0</li>", text());

            // The expected output holds page 0 entries and none from page 2.
            Assert.Equal(OK, PTB_ReportXML(result, report, 1, 0, 0, 0, 0, 0, 0, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, IntPtr.Zero));
            Assert.Contains("page=\"0\"", text());
            Assert.DoesNotContain("page=\"2\"", text());

            // Release invalidates the result ID, so a second release and any later report on it
            // fail with PTB_eerrPreflightInvalidID.
            Assert.Equal(OK, PTB_PreflightRelease(result, IntPtr.Zero));
            Assert.Equal(CError.PTB_EError.PTB_eerrPreflightInvalidID, PTB_PreflightRelease(result, IntPtr.Zero));
            Assert.Equal(CError.PTB_EError.PTB_eerrPreflightInvalidID, PTB_ReportXML(result, report, 1, 0, 0, 0, 0, 0, 0, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, IntPtr.Zero));
        }

        [Fact]
        public void ConvertPDFAWritesADocumentThatCheckPDFAFindsConforming()
        {
            var hits = new List<string>();
            PTB_HitCB_Net collect = (id, rule, hit, sev, page, u) => { hits.Add($"{rule}@{page}"); return PTB_EHitCBResult.PTB_ehcbrContinue; };
            var result = new TResultID();
            // Without a profile, CheckPDFA reports a single document-level hit on page 0 for the
            // test document.
            Assert.Equal(OK, PTB_CheckPDFA(doc, PTB_EPDFAVersion.PTB_epdfa2b, collect, IntPtr.Zero, null, IntPtr.Zero, null, result, IntPtr.Zero));
            Assert.Equal(new[] { "Document is not PDF/A-2B@0" }, hits);

            string saved = Path.Combine(folder, "pdfa.pdf");
            var fixups = new List<string>();
            // Conversion reports its own named fixup and saves with the PDF/A success reason and
            // version 2b. The saved record still shows flags=6.
            Assert.Equal(OK, PTB_ConvertPDFA(doc, PTB_EPDFAVersion.PTB_epdfa2b, (name, state, reason, u) => fixups.Add($"{name}:{state}"), IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero,
                (id, reason, rx, vx, ra, va, path, u) => { Assert.Equal(PTB_ESaveAsReasonPDFA.PTB_esaraSuccess, ra); Assert.Equal(PTB_EPDFAVersion.PTB_epdfa2b, va); return saved; }, IntPtr.Zero,
                null, null, null, null, false, false, null, result, IntPtr.Zero));
            Assert.Equal(new[] { "Convert to PDF/A-2B:PTB_efsFixupSuccess" }, fixups);
            Assert.Contains(" flags=6 ", Record(saved));

            hits.Clear();
            // Given the profile, the check on the converted file reports the profile's four hits
            // and no PDF/A hit, so conversion kept the page text.
            Assert.Equal(OK, PTB_CheckPDFA(saved, PTB_EPDFAVersion.PTB_epdfa2b, collect, IntPtr.Zero, null, IntPtr.Zero, profile, result, IntPtr.Zero));
            Assert.Equal(new[] { "Draft left in@0", "Customer named@0", "Draft left in@2", "Low resolution@2" }, hits);

            fixups.Clear();
            // Converting a file that already conforms reports FixupNotRequired.
            Assert.Equal(OK, PTB_ConvertPDFA(saved, PTB_EPDFAVersion.PTB_epdfa2b, (name, state, reason, u) => fixups.Add($"{name}:{state}"), IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero,
                null, null, null, null, true, true, null, result, IntPtr.Zero));
            Assert.Equal(new[] { "Convert to PDF/A-2B:PTB_efsFixupNotRequired" }, fixups);
        }

        [Fact]
        public void MetaProfileReportsEachStepAndSavesTheChangedDocument()
        {
            var steps = new List<string>();
            string saved = Path.Combine(folder, "meta.pdf");
            var result = new TResultID();
            // TrimEnd removes the trailing spaces left by empty fixup and action fields. Empty
            // inner fields remain, which is why a double space appears before Remove draft mark
            // when the rule is empty.
            Assert.Equal(OK, PTB_PreflightMetaProfile(doc, profile, null, IntPtr.Zero,
                (prof, rule, fixup, action, state, u) => steps.Add($"{state} {prof} {rule} {fixup} {action}".TrimEnd()), IntPtr.Zero,
                null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero,
                (reason, path, u) => { Assert.Equal(doc, Text(path)); return saved; }, IntPtr.Zero,
                false, 0, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            // Begin and End wrap the step, hits follow in plain-preflight order, and the fixup
            // success comes last.
            Assert.Equal(new[] {
                "PTB_essBegin Print check", "PTB_essError Print check Draft left in", "PTB_essInfo Print check Customer named",
                "PTB_essError Print check Draft left in", "PTB_essWarning Print check Low resolution",
                "PTB_essSuccess Print check  Remove draft mark", "PTB_essEnd Print check" }, steps);
            // Page 2's DRAFT became FINAL while LOWRES is left untouched.
            Assert.Contains("(FINAL LOWRES) Tj", File.ReadAllText(saved));
        }

        [Fact]
        public void CertificatesAreEmbeddedValidatedAndRemoved()
        {
            string certified = Path.Combine(folder, "certified.pdf");
            // The certificate is built from a fresh preflight result for doc, which has error
            // hits.
            Assert.Equal(OK, CCertify.PTB_PCertEmbed(Preflight(doc), certified));

            var seen = new List<string>();
            CCertify.PTB_PCertCB_Net validate = (status, name, creator, version, fingerprint, res, str, desc, date, u) => seen.Add($"{status} {Text(name)} {res}");
            Assert.Equal(OK, CCertify.PTB_PCertValidate(certified, validate, IntPtr.Zero));
            // Only the last callback entry is compared. With errors the certificate is invalid
            // even though the document is unchanged.
            Assert.Equal("PTB_ecsInvalidDocUnchanged Print check PTB_ecrErrors", seen.Last());

            // Editing page text after embedding flips the state to DocChanged, while the result
            // stays Errors.
            File.WriteAllText(certified, File.ReadAllText(certified).Replace("for ACME", "for ACMX"));
            Assert.Equal(OK, CCertify.PTB_PCertValidate(certified, validate, IntPtr.Zero));
            Assert.Equal("PTB_ecsInvalidDocChanged Print check PTB_ecrErrors", seen.Last());

            // A page with only LOWRES yields just a warning, and the certificate for it is valid.
            string clean = Pdf(folder, "clean.pdf", new[] { "LOWRES only" });
            string cleanCertified = Path.Combine(folder, "clean-certified.pdf");
            Assert.Equal(OK, CCertify.PTB_PCertEmbed(Preflight(clean), cleanCertified));
            Assert.Equal(OK, CCertify.PTB_PCertValidate(cleanCertified, validate, IntPtr.Zero));
            Assert.Equal("PTB_ecsValidDocUnchanged Print check PTB_ecrWarnings", seen.Last());

            string removed = Path.Combine(folder, "removed.pdf");
            Assert.Equal(OK, CCertify.PTB_PCertRemove(cleanCertified, removed));
            // Removing the certificate restores the exact text of the uncertified file.
            Assert.Equal(File.ReadAllText(clean), File.ReadAllText(removed));
            // Once the certificate is removed, both validating and removing again fail with a
            // certificate error.
            Assert.Equal(CError.PTB_EError.PTB_eerrPreflightCertificateError, CCertify.PTB_PCertValidate(removed, validate, IntPtr.Zero));
            Assert.Equal(CError.PTB_EError.PTB_eerrPreflightCertificateError, CCertify.PTB_PCertRemove(removed, certified));
        }

        [Fact]
        public void BadProfilesAndDocumentsAreRefused()
        {
            var result = new TResultID();
            string defect = Path.Combine(folder, "defect.prc");
            // A rule line with no severity field makes the profile repository defective.
            File.WriteAllText(defect, "profile | Broken\nrule | no severity\n");
            Assert.Equal(CError.PTB_EError.PTB_eerrPRCRepositoryDefect, PTB_Preflight(doc, defect, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));

            string metaOnly = Path.Combine(folder, "meta-only.prc");
            File.WriteAllText(metaOnly, "metaprofile | Nothing\n");
            // A file with a meta profile but no plain profile cannot drive PTB_Preflight, and the
            // reverse case fails for PTB_PreflightMetaProfile.
            Assert.Equal(CError.PTB_EError.PTB_eerrPRCInvalidProfID, PTB_Preflight(doc, metaOnly, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            string profileOnly = Path.Combine(folder, "profile-only.prc");
            File.WriteAllText(profileOnly, "profile | Lonely\n");
            Assert.Equal(CError.PTB_EError.PTB_eerrPRCInvalidMPrfID, PTB_PreflightMetaProfile(doc, profileOnly, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, false, 0, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));

            // A missing input is reported as a source-file error.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFileExist, PTB_Preflight(Path.Combine(folder, "missing.pdf"), profile, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
            // The profile text passed as the document is refused as not a PDF.
            Assert.Equal(CError.PTB_EError.PTB_eerrPreflightNoPDFFile, PTB_Preflight(profile, profile, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, 0, PTB_MAX_END_PAGE, result, IntPtr.Zero));
        }
    }
}
