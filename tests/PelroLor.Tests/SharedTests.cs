using System.Collections;
using System.IO;
using Newtonsoft.Json.Linq;
using PelroLor.Utils;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// The pure FunctionHelp rules that every request and the shared dialogs rest on, and DownloadFile.
    /// </summary>
    public class SharedTests
    {
        [Fact]
        public void PostBodyIsValidJsonForTextWithQuotesBackslashesAndLineBreaks()
        {
            string body = FunctionHelp.f_get_postbody(
                new[] { "remark", "path", "word", "none" },
                new[] { "说 \"急\"\r\n第二行\t完", "C:\\temp\\new", "annulled null", null });

            JObject json = JObject.Parse(body);
            Assert.Equal("说 \"急\"\r\n第二行\t完", (string)json["remark"]);
            Assert.Equal("C:\\temp\\new", (string)json["path"]);
            Assert.Equal("annulled null", (string)json["word"]);
            Assert.Equal("", (string)json["none"]);
        }

        [Fact]
        public void PostBodyEmbedsJsonObjectsAndArraysRawWithTheirNullsAsEmptyStrings()
        {
            string body = FunctionHelp.f_get_postbody(
                new[] { "page", "goods", "user" },
                new[] { "2", "[{\"id\":\"7\",\"pos\":null}]", "{\"name\":\"a\",\"mobile\":null}" });

            JObject json = JObject.Parse(body);
            Assert.Equal("2", (string)json["page"]);
            Assert.Equal("7", (string)json["goods"][0]["id"]);
            Assert.Equal("", (string)json["goods"][0]["pos"]);
            Assert.Equal("", (string)json["user"]["mobile"]);
        }

        [Fact]
        public void SplitUsesWholeSeparatorsAndKeepsAtSigns()
        {
            Assert.Equal(new ArrayList { "a@b", "c", "" }, FunctionHelp.f_split("a@b,c,", ","));
            Assert.Empty(FunctionHelp.f_split("", ","));
        }

        [Fact]
        public void ContainMatchesWholeItemsAndEmergeAddsOrRemovesThem()
        {
            Assert.True(FunctionHelp.Contain("2", "1,2,3"));
            Assert.False(FunctionHelp.Contain("2", "12,3"));
            Assert.Equal("1,2,5", FunctionHelp.Emerge("5", "1,2", ",", 1));
            Assert.Equal("1,2", FunctionHelp.Emerge("2", "1,2", ",", 1));
            Assert.Equal("1", FunctionHelp.Emerge("2", "1,2", ",", 0));
            Assert.Equal("9", FunctionHelp.Emerge("9", "", ",", 1));
        }

        [Fact]
        public void CheckIdxFindsTheFirstPositionOrMinusOne()
        {
            var list = new ArrayList { "a", "b", "b" };
            Assert.Equal(1, FunctionHelp.checkIdx("b", list));
            Assert.Equal(-1, FunctionHelp.checkIdx("c", list));
        }

        [Fact]
        public void AddAListAddsWithOneRemovesWithZeroAndTogglesOtherwise()
        {
            var list = new ArrayList { "a.png" };
            FunctionHelp.AddAList(1, "a.png", list);
            Assert.Equal(new ArrayList { "a.png" }, list);
            FunctionHelp.AddAList(1, "b.png", list);
            FunctionHelp.AddAList(0, "a.png", list);
            Assert.Equal(new ArrayList { "b.png" }, list);
            FunctionHelp.AddAList(2, "b.png", list);
            FunctionHelp.AddAList(2, "c.png", list);
            Assert.Equal(new ArrayList { "c.png" }, list);
        }

        [Fact]
        public void MobilePhoneIsElevenDigitsStartingWithOneAndAKnownSecondDigit()
        {
            Assert.True(FunctionHelp.IsMobilePhone("13912345678"));
            Assert.False(FunctionHelp.IsMobilePhone("12912345678"));
            Assert.False(FunctionHelp.IsMobilePhone("1391234567"));
            Assert.False(FunctionHelp.IsMobilePhone("1,912345678"));
            Assert.False(FunctionHelp.IsMobilePhone(""));
        }

        [Fact]
        public void FormDateShowsUnixSecondsInBeijingTime()
        {
            Assert.Equal("2023-11-15 06:13:20", FunctionHelp.FormDate("1700000000"));
            Assert.Equal("1970-01-01 08:00:00", FunctionHelp.FormDate("0"));
        }

        [Fact]
        public void FileExtIsTakenFromTheLastPathPartOnly()
        {
            Assert.Equal(".7z", FunctionHelp.GetFileExt("http://files.example/a.b/scan.7z"));
            Assert.Equal("", FunctionHelp.GetFileExt("http://files.example/a.b/download"));
        }

        [Fact]
        public void DownloadWritesTheServedFile()
        {
            using var server = new LoopbackServer(200, "7z-bytes");
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.True(DownloadFile.Download(server.Address + "/data/scan.7z", file).Result);

            Assert.Equal("/data/scan.7z", server.PathAndQuery);
            Assert.Equal("7z-bytes", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void AFailedDownloadIsFalseAndWritesNothing()
        {
            using var server = new LoopbackServer(404, "missing");
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.False(DownloadFile.Download(server.Address + "/data/none.7z", file).Result);

            Assert.False(File.Exists(file));
        }
    }
}
