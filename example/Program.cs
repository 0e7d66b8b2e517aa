/*
 * The result handle filled by PTB_Preflight is what PTB_PreflightReport reads. So the report is
 * written only after a preflight without error, and the handle is released after the report
 * whatever the report returned. The exit code is 2 for wrong usage, 0 for success and 1 for any
 * engine error.
 */
using System;
using ValdeVo.PDFEngine;

// Preflights a PDF with a profile, prints each hit and writes a text report.
if (args.Length != 3)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <pdf> <profile> <report>");
    return 2;
}

var result = new TResultID();
CError.PTB_EError err = CPreflight.PTB_Preflight(args[0], args[1], null, IntPtr.Zero, null, IntPtr.Zero,
    (id, rule, hit, severity, page, userData) =>
    {
        Console.WriteLine($"{severity}: {rule} on page {page}");
        // Returning Continue lets the preflight go on after every hit instead of stopping at the
        // first one.
        return CPreflight.PTB_EHitCBResult.PTB_ehcbrContinue;
    }, IntPtr.Zero, null, IntPtr.Zero, null, IntPtr.Zero, 0, CPreflight.PTB_MAX_END_PAGE, result, IntPtr.Zero);
if (err == CError.PTB_EError.PTB_eerrNone)
{
    err = CPreflight.PTB_PreflightReport(result, args[2], CPreflight.PTB_EReportType.PTB_eTextResults, CPreflight.PTB_ETextLineEndings.PTB_eLF,
        CPreflight.PTB_ETextEncoding.PTB_eUTF8, 0, CPreflight.PTB_EResultDetails.PTB_eAllDetails, null, IntPtr.Zero, 0, CPreflight.PTB_MAX_END_PAGE, IntPtr.Zero);
    CPreflight.PTB_PreflightRelease(result, IntPtr.Zero);
}
// err holds the report's status when preflight succeeded, otherwise the preflight's own error.
Console.WriteLine($"Result: {err}");
return err == CError.PTB_EError.PTB_eerrNone ? 0 : 1;
