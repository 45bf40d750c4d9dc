/*
 * Check how ContextManager reads, defaults and validates its settings, strips characters that file
 * names or XML cannot hold, and turns the loglevel setting into a decision about which log lines
 * get written. Settings reach the constructor as a dictionary, directly or through NewContext, and
 * an invalid security or authentication mode makes construction itself throw. Each context that is
 * built gets disposed, by a using block or an explicit Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;
using Xunit;
using static AcceleratorTools.Tests.ExpressionEngineTests;

namespace AcceleratorTools.Tests
{
    public class ContextManagerTests
    {
        [Fact]
        public void SettingsDefaultsAndLookups()
        {
            // The constructor writes its defaults into this same dictionary, which is why
            // wcfsecuritymode can be read from it afterwards as none.
            var settings = new Dictionary<string, string> { { "username", "ann" }, { "empty", "" } };
            using (var context = new ContextManager(settings))
            {
                Assert.Equal("not defined", context.getApplicationVersion());
                Assert.Equal("none", settings["wcfsecuritymode"]);
                // qprauthenticationmode was not supplied, so password is its default value.
                Assert.Equal("password", context.getMandatoryApplicationSetting("qprauthenticationmode"));
                Assert.Equal("ann", context.getMandatoryNotEmptyApplicationSetting("username"));
                // The mandatory getter only requires the key to exist; an empty value passes here
                // but fails the NotEmpty getter on the next line.
                Assert.Equal("", context.getMandatoryApplicationSetting("empty"));
                Assert.Equal("Setting \"empty\" is empty although it must contain a value.", Assert.Throws<Exception>(() => context.getMandatoryNotEmptyApplicationSetting("empty")).Message);
                Assert.StartsWith("Setting \"missing\" is not found.", Assert.Throws<Exception>(() => context.getMandatoryApplicationSetting("missing")).Message);
                // An unknown key gives null from the optional getter instead of throwing, and
                // setApplicationSetting can add a key that was absent.
                Assert.Null(context.getOptionalApplicationSetting("missing"));
                context.setApplicationSetting("missing", "found");
                Assert.Equal("found", context.getOptionalApplicationSetting("missing"));
                Assert.Equal("1.6.0 (1.1.2016)", context.getExpressionLanguageVersion());
            }
        }

        [Fact]
        public void SecurityAndAuthenticationModesAreValidated()
        {
            // Unknown mode values are rejected while the context is being built, so NewContext
            // throws and no context is left to dispose.
            Assert.StartsWith("wcfsecuritymode is not configured properly.", Assert.Throws<Exception>(() => NewContext("wcfsecuritymode", "https")).Message);
            Assert.StartsWith("qprauthenticationmode is not configured properly.", Assert.Throws<Exception>(() => NewContext("qprauthenticationmode", "token")).Message);
            // Windows sign-in also needs message security; the default wcfsecuritymode, none, does
            // not satisfy it.
            Assert.Equal("When qprauthenticationmode is \"windows\", wcfsecuritymode must be \"message\".",
                Assert.Throws<Exception>(() => NewContext("qprauthenticationmode", "windows")).Message);
            Assert.Throws<Exception>(() => NewContext("qprauthenticationmode", "Windows", "wcfsecuritymode", "Transport"));
            NewContext("qprauthenticationmode", "windows", "wcfsecuritymode", "message").Dispose();
            // FixedCredentials and NotConfigured are accepted values of the two settings, and no
            // other rule ties them together.
            NewContext("qprauthenticationmode", "FixedCredentials", "wcfsecuritymode", "NotConfigured").Dispose();
        }

        [Fact]
        public void RemovesInvalidFileNameAndXmlCharacters()
        {
            using (ContextManager context = NewContext())
            {
                // The slash, colon, question mark, asterisk, bar, double quote, angle brackets and
                // backslash are all dropped, leaving abc.txt; null comes back as null, not as an
                // empty string.
                Assert.Equal("abc.txt", context.removeInvalidFileNameChars("a/b:c?*|\"<>\\.txt"));
                Assert.Null(context.removeInvalidFileNameChars(null));
                // U+0001, U+000B and U+001F are removed while tab, line feed and carriage return
                // stay, since XML 1.0 allows only those three characters below U+0020.
                Assert.Equal("a\tb\nc\rd", context.removeInvalidXMLChars("a\u0001\tb\n\u000Bc\r\u001Fd"));
            }
        }

        [Fact]
        public void LogLevelDecidesWhichLinesAreWritten()
        {
            // Each key is a loglevel setting and each array says, in the order of the comment,
            // whether a line of that level is written; an empty setting acts as information and an
            // unknown one as error.
            var expected = new Dictionary<string, bool[]>
            {
                // none, error, information, verbose lines
                { "verbose", new[] { true, true, true, true } },
                { "information", new[] { true, true, true, false } },
                { "", new[] { true, true, true, false } },
                { "error", new[] { true, true, false, false } },
                { "misspelled", new[] { true, true, false, false } },
                { "none", new[] { false, false, false, false } },
            };
            foreach (var level in expected)
            {
                using (ContextManager context = NewContext("loglevel", level.Key))
                {
                    var logger = (LoggerBase)context.getLogger();
                    // getLogger's result is cast to LoggerBase to reach doWriteLine; under error,
                    // for example, none and error lines pass while information and verbose do not,
                    // and under none even none lines are held back.
                    Assert.Equal(level.Value, new[] { LogLevel.none, LogLevel.error, LogLevel.information, LogLevel.verbose }.Select(logger.doWriteLine));
                }
            }
        }
    }
}
