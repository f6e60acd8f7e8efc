using System.IO;
using PelroLor.Utils;
using Xunit;

namespace PelroLor.Tests
{
    public class ConfigAndEncryptTests
    {
        [Fact]
        public void AMissingConfigLoadsAsNull()
        {
            Assert.Null(Config.LoadConfig(Path.Combine(Path.GetTempPath(), "none", "AutoUpdater9.config")));
        }

        [Fact]
        public void RememberedPasswordsAreTripleDesWithTheCallersKey()
        {
            // openssl enc -des-ede3-cbc -K hex("REPLACE_WITH_24CHAR_KEY!") -iv hex("IV_PLCHD") -base64 of "111111"
            Assert.Equal("MY/4+8gw1/0=", MyEncrypt.Encrypt("111111", "REPLACE_WITH_24CHAR_KEY!", "IV_PLCHD"));
            Assert.Equal("111111", MyEncrypt.Decrypt("MY/4+8gw1/0=", "REPLACE_WITH_24CHAR_KEY!", "IV_PLCHD"));
        }

        [Fact]
        public void ShortCacheKeysAreZeroPaddedAndTheIvCut()
        {
            // the cache key and iv that FunctionHelp.SetCache passes are shorter and longer than 3DES takes
            Assert.Equal("p8Vgdnc9GUU=", MyEncrypt.Encrypt("abc", "YOUR_CACHE_KEY", "YOUR_CACHE_IV"));
            string cipher = MyEncrypt.Encrypt("{\"id\":\"7\"}", "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
            Assert.Equal("{\"id\":\"7\"}", MyEncrypt.Decrypt(cipher, "YOUR_CACHE_KEY", "YOUR_CACHE_IV"));
        }
    }
}
