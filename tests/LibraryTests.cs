/*
 * Covers the engine-wide calls: initialisation, languages, search paths, version, string IDs,
 * encoding conversion and PRC engines. String IDs are handles held by the engine. They stay valid
 * until a release call succeeds and are read through length and get calls sized with TSizeType.
 * When a buffer is too small, that TSizeType also carries back the needed size. Engine IDs follow
 * the same create-then-dispose rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using static ValdeVo.PDFEngine.Tests.Helpers;

namespace ValdeVo.PDFEngine.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void EngineSetupRefusesEveryKeyAndChecksLanguagesAndPaths()
        {
            // Every key is refused. Since initialisation never succeeded, release reports the
            // library as not initialised.
            Assert.Equal(CError.PTB_EError.PTB_eerrKeyCodeFail, CLib.PTB_LibInit("ANY-KEY", null, null));
            Assert.Equal(CError.PTB_EError.PTB_eerrKeyCodeFail, CLib.PTB_LibInit("ANY-KEY", null, "/tmp", "enUSenus"));
            Assert.Equal(CError.PTB_EError.PTB_eerrLibNotInitialized, CLib.PTB_LibRelease());

            var languages = new List<string>();
            // Returning false from the callback ends the enumeration, so it stops once two IDs
            // have been gathered. Each ID is eight characters long.
            Assert.Equal(OK, CLib.PTB_LanguageEnum((id, userData) => { languages.Add(Text(id)); return languages.Count < 2; }, IntPtr.Zero));
            Assert.Equal(2, languages.Count);
            Assert.Equal(8, languages[0].Length);
            Assert.Equal(OK, CLib.PTB_LanguageSet(languages[1]));
            Assert.Equal(CError.PTB_EError.PTB_eerrLangInvalidID, CLib.PTB_LanguageSet("xxXXxxxx"));

            string folder = NewFolder();
            Assert.Equal(OK, CLib.PTB_LibSetPath(CLib.PTB_EPathType.PTB_eptTemp, folder));
            Assert.Equal(OK, CLib.PTB_LibAddPath(CLib.PTB_EPathType.PTB_eptCache, folder));
            // Adding a path is checked like setting one: a folder that does not exist is refused.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFolderExist, CLib.PTB_LibAddPath(CLib.PTB_EPathType.PTB_eptTemp, Path.Combine(folder, "missing")));

            var version = new CLib.TVersion();
            Assert.Equal(OK, CLib.PTB_LibAPIGetVersion2(version));
            Assert.True(version.apiVersion > 0);
            // x64 must match the process, where IntPtr.Size is 8 in a 64-bit process.
            Assert.Equal(IntPtr.Size == 8, version.x64);
        }

        [Fact]
        public void StringsAndErrorMessagesReadBack()
        {
            string missing = Path.Combine(NewFolder(), "missing");
            CError.PTB_EError failed = CLib.PTB_LibSetPath(CLib.PTB_EPathType.PTB_eptTemp, missing);
            var message = new TStringID();
            var lastErr = new TStringID();
            // The message contains the numeric error code, and lastErr carries the path that
            // failed.
            Assert.Equal(OK, CError.PTB_GetErrorMessage2(failed, message, lastErr));
            Assert.Contains(((int)failed).ToString(), Text(message));
            Assert.Equal(missing, Text(lastErr));

            var size = new TSizeType();
            Assert.Equal(OK, CStrings.PTB_StringLength(lastErr, size));
            // The length counts UTF-8 bytes plus one for the terminating zero.
            Assert.Equal((ulong)Encoding.UTF8.GetByteCount(missing) + 1, size.size);
            var small = new TSizeType(3);
            // A buffer that is too small fails and leaves the output null. It also writes the
            // required size back into small.
            Assert.Equal(CError.PTB_EError.PTB_eerrStrBufferTooSmall, CStrings.PTB_StringGet(lastErr, out string none, small));
            Assert.Null(none);
            Assert.Equal(size.size, small.size);
            // A failing GetAndRelease must not release the ID, which stays valid until the
            // successful call below.
            Assert.Equal(CError.PTB_EError.PTB_eerrStrBufferTooSmall, CStrings.PTB_StringGetAndRelease(lastErr, out none, new TSizeType(1)));
            Assert.True(CStrings.PTB_IsValidStringID(lastErr));
            Assert.Equal(OK, CStrings.PTB_StringGetAndRelease(lastErr, out string text, size));
            Assert.Equal(missing, text);
            Assert.False(CStrings.PTB_IsValidStringID(lastErr));
            Assert.Equal(CError.PTB_EError.PTB_eerrInvalidStringID, CStrings.PTB_StringLength(lastErr, size));

            Assert.Equal(OK, CStrings.PTB_StringRelease(message));
            // A second release of the same ID is refused.
            Assert.Equal(CError.PTB_EError.PTB_eerrInvalidStringID, CStrings.PTB_StringRelease(message));
        }

        [Fact]
        public void TextEncodingConvertsBothWays()
        {
            // ü, ß and € are one UTF-16 unit each but two or three UTF-8 bytes. So the sizes
            // differ: 7 + 1 = 8 units against 11 + 1 = 12 bytes, each including the terminator.
            const string text = "Grüße €";
            foreach (var endian in new[] { CEncoding.PTB_ConvertEUTF16Endian.PTB_ConvertELittleEndian, CEncoding.PTB_ConvertEUTF16Endian.PTB_ConvertEBigEndian })
            {
                var utf16 = new TStringUTF16(32);
                var size = new TSizeType(32);
                Assert.Equal(OK, CEncoding.PTB_ConvertUTF8ToUTF16(text, utf16, size, endian));
                Assert.Equal((ulong)text.Length + 1, size.size);
                // The big-endian case expects the first unit byte-swapped, 'G' << 8, and the
                // little-endian case expects plain 'G'.
                ushort first = endian == CEncoding.PTB_ConvertEUTF16Endian.PTB_ConvertEBigEndian ? (ushort)('G' << 8) : 'G';
                Assert.Equal(first, utf16.str[0]);

                var utf8 = new StringBuilder(32);
                var size8 = new TSizeType(32);
                Assert.Equal(OK, CEncoding.PTB_ConvertUTF16ToUTF8(utf16, utf8, size8, endian));
                Assert.Equal(text, utf8.ToString());
                Assert.Equal((ulong)Encoding.UTF8.GetByteCount(text) + 1, size8.size);
            }

            var tooSmall = new TSizeType(2);
            // A two-unit buffer fails but still reports the 8 units needed.
            Assert.Equal(CError.PTB_EError.PTB_eerrStrBufferTooSmall, CEncoding.PTB_ConvertUTF8ToUTF16(text, new TStringUTF16(2), tooSmall, CEncoding.PTB_ConvertEUTF16Endian.PTB_ConvertEHostEndian));
            Assert.Equal((ulong)text.Length + 1, tooSmall.size);

            var sys = new StringBuilder(32);
            Assert.Equal(OK, CEncoding.PTB_ConvertSysToUTF8(text, sys, new TSizeType(32)));
            Assert.Equal(text, sys.ToString());
            var back = new StringBuilder(32);
            Assert.Equal(OK, CEncoding.PTB_ConvertUTF8ToSys(sys.ToString(), back, new TSizeType(32)));
            Assert.Equal(text, back.ToString());
            // A size of four is refused for this text.
            Assert.Equal(CError.PTB_EError.PTB_eerrStrBufferTooSmall, CEncoding.PTB_ConvertUTF8ToSys(text, new StringBuilder(32), new TSizeType(4)));
        }

        [Fact]
        public void PRCEnginesAreCreatedAndDisposed()
        {
            var first = new TEngineID();
            var second = new TEngineID();
            Assert.Equal(OK, CPRC.PTB_PRCEngineCreate(first));
            Assert.Equal(OK, CPRC.PTB_PRCEngineCreate(second));
            // Each create yields a distinct ID, and an ID already disposed is refused on a second
            // dispose.
            Assert.NotEqual(first.id, second.id);
            Assert.Equal(OK, CPRC.PTB_PRCEngineDispose(first));
            Assert.Equal(CError.PTB_EError.PTB_eerrPRCInvalidEngineID, CPRC.PTB_PRCEngineDispose(first));
            Assert.Equal(OK, CPRC.PTB_PRCEngineDispose(second));
        }
    }
}
