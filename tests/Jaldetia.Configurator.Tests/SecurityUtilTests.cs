/*
 * Checks SecurityUtil.ValidateRelease on a signed two-script report pack. The pack passes
 * untouched, then fails once a script is rewritten, and fails again when only the hash is brought
 * back in line with the new text.
 */
using Jaldetia.Configurator.Release;
using Jaldetia.Configurator.Utils;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    public class SecurityUtilTests
    {
        [Fact]
        public void ValidateRelease_AcceptsSignedScriptsAndRefusesAChangedOne()
        {
            string message;
            JaldetiaSQLScriptRelease pack = ReportPack.Signed("UPDATE Report SET Name = 'a'", "SELECT 1");
            Assert.Equal(RecordStatus.Success, SecurityUtil.ValidateRelease(out message, pack));

            // Row 1 holds "SELECT 1". Its Hash column still holds the digest of that text, so the
            // new text fails at the hash check, before the signature is looked at.
            pack.Release.Rows[1]["SQLScript"] = "DROP TABLE Report";
            Assert.Equal(RecordStatus.Error, SecurityUtil.ValidateRelease(out message, pack));
            Assert.Equal("Hash values do not match.", message);

            // A script re-hashed without the private key keeps a signature that no longer fits.
            pack.Release.Rows[1]["Hash"] = System.Convert.ToBase64String(SecurityUtil.ComputeHash("DROP TABLE Report"));
            Assert.Equal(RecordStatus.Error, SecurityUtil.ValidateRelease(out message, pack));
            Assert.Equal("Sig does not match hash.", message);
        }
    }
}
