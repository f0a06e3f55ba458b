/*
 * Checks library helpers directly, with no frames or server. It covers ZipUtil's zipping and its
 * two extraction routes, the JSON converters for Unity vectors, and CONSTS's conversions between
 * settings values and indexes. The conversion tests pin down both the mapping and the fallback for
 * out-of-range input.
 */
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class LibraryTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void ZipThenUnzipAndExtractFileGiveTheFilesBack() {
        string first = Path.Combine(folder, "a.txt"), second = Path.Combine(folder, "b.txt");
        File.WriteAllText(first, "alpha");
        File.WriteAllText(second, "beta");
        // The out folder doesn't exist yet, so Zip must create the archive's parent.
        string zip = Path.Combine(folder, "out", "files.zip");
        // Files are stored by name alone, since both extractions put a.txt directly under the
        // target.
        ZipUtil.Zip(zip, first, second);

        ZipUtil.Unzip(zip, Path.Combine(folder, "unzipped"));
        ZipUtil.ExtractFile(zip, Path.Combine(folder, "extracted"));
        foreach (string target in new[] { "unzipped", "extracted" }) {
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(folder, target, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(folder, target, "b.txt")));
        }
    }

    [Fact]
    public void AnEntryThatLeavesTheTargetIsRefusedAndUnzipWritesNothing() {
        string zip = Path.Combine(folder, "bad.zip");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create)) {
            using (var writer = new StreamWriter(archive.CreateEntry("a.txt").Open())) writer.Write("alpha");
            // ../x resolves one level above the target, into folder itself.
            using (var writer = new StreamWriter(archive.CreateEntry("../x").Open())) writer.Write("outside");
        }
        string target = Path.Combine(folder, "target");

        // Unzip must throw and leave the target existing but empty, so every entry is checked
        // before a.txt is written. ExtractFile must refuse as well, and no x may appear in folder.
        Assert.Throws<IOException>(() => ZipUtil.Unzip(zip, target));
        Assert.Empty(Directory.GetFileSystemEntries(target));
        Assert.Throws<IOException>(() => ZipUtil.ExtractFile(zip, Path.Combine(folder, "other")));
        Assert.False(File.Exists(Path.Combine(folder, "x")));
    }

    [Fact]
    public void VectorConvertersWriteTheVectorsFields() {
        // Floats are written with a decimal, so 2 becomes 2.0, and Vector4 writes w first.
        Assert.Equal("{\"x\":1.5,\"y\":2.0}", JsonConvert.SerializeObject(new Vector2(1.5f, 2), new Vector2Converter()));
        Assert.Equal("{\"x\":1.0,\"y\":2.0,\"z\":3.0}", JsonConvert.SerializeObject(new Vector3(1, 2, 3), new Vector3Converter()));
        Assert.Equal("{\"w\":4.0,\"x\":1.0,\"y\":2.0,\"z\":3.0}", JsonConvert.SerializeObject(new Vector4(1, 2, 3, 4), new Vector4Converter()));
    }

    [Fact]
    public void PointsToWinMapBothWaysForBothRuleSets() {
        // Under rules 0, index 0 maps to 1505 like index 1, so 1505 maps back to index 1.
        // int.MinValue at index 3 maps both ways.
        int[][] points = { new[] { 1505, 1505, 2000, int.MinValue }, new[] { 1005, 1505, 2005, int.MinValue } };
        for (int rules = 0; rules < 2; rules++) {
            for (int index = 0; index < 4; index++) {
                Assert.Equal(points[rules][index], CONSTS.PointsToWinIndexToValue(index, rules));
                Assert.Equal(rules == 0 && index == 0 ? 1 : index, CONSTS.PointsToWinValueToIndex(points[rules][index], rules));
            }
        }
        // An unknown value falls back to index 1 under rules 0 and to 0 under rules 1. Rules 5
        // gives rules 0's 2000 for index 2, not rules 1's 2005.
        Assert.Equal(1, CONSTS.PointsToWinValueToIndex(7, 0));
        Assert.Equal(0, CONSTS.PointsToWinValueToIndex(7, 1));
        Assert.Equal(2000, CONSTS.PointsToWinIndexToValue(2, 5));
        Assert.Equal(2, CONSTS.PointsToWinValueToIndex(2000, 5));
    }

    [Fact]
    public void RoundTimeGameRuleAndGameSpeedConvertBothWays() {
        string[] seconds = { "60", "45", "30" };
        for (int index = 0; index < 3; index++) {
            Assert.Equal(seconds[index], CONSTS.RoundTimeToString(index));
            // The index comes back as a string. 99 falls back to "0", and index 9 to "60".
            Assert.Equal(index.ToString(), CONSTS.RoundTimeToIndex(seconds[index]));
        }
        Assert.Equal("60", CONSTS.RoundTimeToString(9));
        Assert.Equal("0", CONSTS.RoundTimeToIndex("99"));

        // Only Italian maps to 1; Qatari and any other name give 0.
        Assert.Equal(1, CONSTS.GameRuleToInt("Italian"));
        Assert.Equal(0, CONSTS.GameRuleToInt("Qatari"));
        Assert.Equal(0, CONSTS.GameRuleToInt("Other"));

        float[] speeds = { 1f, 2f, 4f };
        for (int index = 0; index < 3; index++) {
            Assert.Equal(speeds[index], CONSTS.Convert_GameSpeedIdxToValue(index));
            Assert.Equal(index, CONSTS.Convert_GameSpeedValueToIdx(speeds[index]));
        }
        // Out-of-range index 7 gives speed 2, and the unlisted speed 3 gives index 1.
        Assert.Equal(2f, CONSTS.Convert_GameSpeedIdxToValue(7));
        Assert.Equal(1, CONSTS.Convert_GameSpeedValueToIdx(3f));
    }

    [Fact]
    public void RemoveSpecialCharactersKeepsAsciiLettersDigitsAndSpaces() {
        // The accented letter, the comma and the ! are dropped without replacement, while the
        // spaces stay.
        Assert.Equal("Ol mundo 42", CONSTS.RemoveSpecialCharacters("Olá, mundo 42!"));
    }

    [Fact]
    public void UtcMillisecondsCountFromTheEpoch() {
        // The two values are read one after the other and may differ by the time in between, so a
        // second either way is allowed.
        Assert.InRange(CONSTS._D_UTCTime_Mils - CONSTS._L_UTCTime_Mils, -1000, 1000);
    }
}
