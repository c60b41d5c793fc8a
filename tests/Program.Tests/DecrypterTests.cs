using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using zenmelor.decrypter;
using zenmelor.decrypter.utils;

namespace Program.Tests
{
    /// <summary>Temporary package folders and package files made the way the packager makes them.</summary>
    internal static class DecrypterFiles
    {
        public const string SecKey = "2B7E151628AED2A6ABF7158809CF4F3C"; // a package security key (16 bytes)
        public const string Mac = "7845C4061E59";
        public const string OtherMac = "0011223344AA";
        public const string PkgToken = "TKN42";
        public const int BlockSize = 64;                                // ciphertext per block: 48 bytes + 16 of padding

        public static byte[] Content() => Enumerable.Range(0, 3 * 48).Select(i => (byte)(i * 7 + 3)).ToArray();

        public static byte[] Thumbnail() => new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };

        /// <summary>A content whose last piece is shorter than 48 bytes: its block is shorter than BlockSize.</summary>
        public static byte[] ShortEndedContent() => Content().Concat(new byte[] { 1, 2, 3, 4, 5 }).ToArray();

        /// <summary>Each 48-byte piece of the content (the last may be shorter) as one AES/ECB/PKCS5 block, with the key.</summary>
        public static byte[][] EncryptedBlocks(byte[] content, string secKey = SecKey)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Enumerable.Range(0, 16).Select(i => Convert.ToByte(secKey.Substring(2 * i, 2), 16)).ToArray();
                return Enumerable.Range(0, (content.Length + 47) / 48)
                    .Select(i => aes.CreateEncryptor().TransformFinalBlock(content, i * 48, Math.Min(48, content.Length - i * 48))).ToArray();
            }
        }

        /// <summary>An original package file: "*=-", L, "title;thumbSize;token;blockSize", thumbnail, blocks behind per-block headers.</summary>
        public static string WriteOriginal(string dir, string name, string title, byte[] content = null)
        {
            var ms = new MemoryStream();
            byte[] header = Encoding.ASCII.GetBytes(title + ";" + Thumbnail().Length + ";" + PkgToken + ";" + BlockSize);
            ms.Write(Encoding.ASCII.GetBytes("*=-"), 0, 3);
            ms.WriteByte((byte)header.Length);
            ms.Write(header, 0, header.Length);
            ms.Write(Thumbnail(), 0, Thumbnail().Length);
            foreach (byte[] block in EncryptedBlocks(content ?? Content()))
            {
                ms.Write(Enumerable.Repeat((byte)0xEE, Constants.FILE_HEADER_SIZE).ToArray(), 0, Constants.FILE_HEADER_SIZE);
                ms.Write(block, 0, block.Length);
            }
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        /// <summary>A "*=/" file: header AES with the common key, blocks with the security key and no MAC.</summary>
        public static string WriteCommonHeaderFile(string dir, string name, byte[] content = null)
        {
            var ms = new MemoryStream();
            byte[] header = Utils.commonEncryptionToBytes("Lesson2;0;" + PkgToken + ";" + BlockSize);
            ms.Write(Encoding.ASCII.GetBytes("*=/"), 0, 3);
            ms.WriteByte((byte)header.Length);
            ms.Write(header, 0, header.Length);
            foreach (byte[] block in EncryptedBlocks(content ?? Content())) ms.Write(block, 0, block.Length);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        public static ConvertAndAdd NewConvertAndAdd(string dir) =>
            new ConvertAndAdd(dir, "STU_3", "pwd", "127.0.0.1", 5558, "Windows", "Windows-Build");
    }

    /// <summary>Gives each test its own package folders and removes them afterwards.</summary>
    public abstract class DecrypterTestBase : IDisposable
    {
        private readonly System.Collections.Generic.List<string> dirs = new System.Collections.Generic.List<string>();

        protected string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "decrypter-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            dirs.Add(dir);
            return dir;
        }

        public void Dispose() => dirs.ForEach(d => Directory.Delete(d, true));
    }

    public class DecrypterCommonKeyTests
    {
        [Fact]
        public void CommonEncryptionWithMac_DecryptsOnlyWithTheSameMac_AndRefusesABlankMac()
        {
            byte[] encrypted = Utils.commonEncryptionWithMac("1700000000000", DecrypterFiles.Mac);

            Assert.Equal("1700000000000", Utils.commonDecryptionWithMac((byte[])encrypted.Clone(), DecrypterFiles.Mac));
            Assert.NotEqual("1700000000000", Utils.commonDecryptionWithMac((byte[])encrypted.Clone(), DecrypterFiles.OtherMac));
            Assert.Null(Utils.commonEncryptionWithMac("1700000000000", "  "));
            Assert.Equal("", Utils.commonDecryptionWithMac((byte[])encrypted.Clone(), " "));
        }
    }

    // ConvertAndAdd, DecryptAndPlay and Token keep static state: these tests run one after another.
    [Collection("Decrypter static state")]
    public class DecrypterConvertAndPlayTests : DecrypterTestBase
    {
        [Fact]
        public void StartReEncryption_BindsAnOriginalFileToTheDevice_WritesTheThumbnail_AndRecordsTheMedia()
        {
            string dir = NewDir();
            string path = DecrypterFiles.WriteOriginal(dir, "lesson1.eum", "Lesson1");
            ConvertAndAdd convertAndAdd = DecrypterFiles.NewConvertAndAdd(dir);

            Assert.Equal(1, convertAndAdd.startReEncryption(DecrypterFiles.Mac, path, DecrypterFiles.PkgToken, "ABCD-EFGH-IJKL-MNOP"));

            byte[] converted = File.ReadAllBytes(path);
            string header = "Lesson1;" + DecrypterFiles.PkgToken + ";" + DecrypterFiles.BlockSize;
            Assert.Equal("*=*", Encoding.ASCII.GetString(converted, 0, 3));
            Assert.Equal(header.Length, converted[3]);
            Assert.Equal(header, Encoding.ASCII.GetString(converted, 4, header.Length));
            Assert.Equal(4 + header.Length + 3 * DecrypterFiles.BlockSize, converted.Length);
            Assert.Equal(DecrypterFiles.Thumbnail(), File.ReadAllBytes(Path.Combine(dir, ".thumbs", "Lesson1.png")));

            MediaRecord record = convertAndAdd.getMediaRecord();
            Assert.Same(record, convertAndAdd.getMediaRecord(path));
            Assert.Equal("Lesson1", record.getTitle());
            Assert.Equal(DecrypterFiles.PkgToken, record.getToken());
            Assert.Equal(DecrypterFiles.Mac, record.getKey());
            Assert.Equal(path, record.getFilePath());
            Assert.Equal(dir + "/.thumbs/Lesson1.png", record.getThumbname());
        }

        [Fact]
        public void StartReEncryption_KeepsAShortLastBlockAsItIs_AndDecryptFileGivesItBack()
        {
            string dir = NewDir();
            string path = DecrypterFiles.WriteOriginal(dir, "lesson1.eum", "Lesson1", DecrypterFiles.ShortEndedContent());

            Assert.Equal(1, DecrypterFiles.NewConvertAndAdd(dir).startReEncryption(DecrypterFiles.Mac, path, DecrypterFiles.PkgToken, null));

            string header = "Lesson1;" + DecrypterFiles.PkgToken + ";" + DecrypterFiles.BlockSize;
            Assert.Equal(4 + header.Length + 3 * DecrypterFiles.BlockSize + 16, new FileInfo(path).Length);
            java.io.File file = new DecryptAndPlay(path).decryptFile(Path.Combine(dir, "out.mp4"), DecrypterFiles.SecKey, DecrypterFiles.Mac, DecrypterFiles.Mac);
            Assert.Equal(DecrypterFiles.ShortEndedContent(), File.ReadAllBytes(file.getAbsolutePath()));
        }

        [Fact]
        public void StartReEncryption_RefusesATokenThatIsNotTheFiles_AndLeavesTheFileAsItWas()
        {
            string dir = NewDir();
            string path = DecrypterFiles.WriteOriginal(dir, "lesson1.eum", "Lesson1");
            byte[] before = File.ReadAllBytes(path);

            Assert.Equal(-15, DecrypterFiles.NewConvertAndAdd(dir).startReEncryption(DecrypterFiles.Mac, path, "TKN43", null));

            Assert.Equal(before, File.ReadAllBytes(path));
            Assert.Equal(DecrypterFiles.PkgToken, Token.getInstance().getToken());
        }

        [Fact]
        public void DecryptFile_GivesBackTheOriginalBytes_WithTheSecurityKeyAndTheMac_Only()
        {
            string dir = NewDir();
            string path = DecrypterFiles.WriteOriginal(dir, "lesson1.eum", "Lesson1");
            Assert.Equal(1, DecrypterFiles.NewConvertAndAdd(dir).startReEncryption(DecrypterFiles.Mac, path, DecrypterFiles.PkgToken, null));

            java.io.File file = new DecryptAndPlay(path).decryptFile(Path.Combine(dir, "out.mp4"), DecrypterFiles.SecKey, DecrypterFiles.Mac, DecrypterFiles.Mac);
            Assert.Equal(DecrypterFiles.Content(), File.ReadAllBytes(file.getAbsolutePath()));

            java.io.File other = new DecryptAndPlay(path).decryptFile(Path.Combine(dir, "other.mp4"), DecrypterFiles.SecKey, DecrypterFiles.OtherMac, DecrypterFiles.OtherMac);
            Assert.True(other == null || !DecrypterFiles.Content().SequenceEqual(File.ReadAllBytes(other.getAbsolutePath())));
        }

        [Fact]
        public void DecryptFile_ReadsACommonHeaderFile_AndRefusesUnknownOrOriginalHeaders()
        {
            string dir = NewDir();
            string common = DecrypterFiles.WriteCommonHeaderFile(dir, "lesson2.eum");
            java.io.File file = new DecryptAndPlay(common).decryptFile(Path.Combine(dir, "out2.mp4"), DecrypterFiles.SecKey, DecrypterFiles.Mac, DecrypterFiles.Mac);
            Assert.Equal(DecrypterFiles.Content(), File.ReadAllBytes(file.getAbsolutePath()));
            string shortEnded = DecrypterFiles.WriteCommonHeaderFile(dir, "lesson3.eum", DecrypterFiles.ShortEndedContent());
            file = new DecryptAndPlay(shortEnded).decryptFile(Path.Combine(dir, "out5.mp4"), DecrypterFiles.SecKey, DecrypterFiles.Mac, DecrypterFiles.Mac);
            Assert.Equal(DecrypterFiles.ShortEndedContent(), File.ReadAllBytes(file.getAbsolutePath()));

            string unknown = Path.Combine(dir, "plain.eum");
            File.WriteAllBytes(unknown, Encoding.ASCII.GetBytes("ID3 not a package file"));
            var play = new DecryptAndPlay(unknown);
            Assert.Null(play.decryptFile(Path.Combine(dir, "out3.mp4"), DecrypterFiles.SecKey, DecrypterFiles.Mac, DecrypterFiles.Mac));
            Assert.Equal(-2, play.getError());

            var original = new DecryptAndPlay(DecrypterFiles.WriteOriginal(dir, "lesson1.eum", "Lesson1"));
            Assert.Null(original.decryptFile(Path.Combine(dir, "out4.mp4"), DecrypterFiles.SecKey, DecrypterFiles.Mac, DecrypterFiles.Mac));
            Assert.Equal(-2, original.getError());
        }

        [Fact]
        public void PackageConfiguration_GivesStartAndExpiryDates_AndKeepsTheActivationDates()
        {
            string dir = NewDir();
            ConvertAndAdd convertAndAdd = DecrypterFiles.NewConvertAndAdd(dir);

            convertAndAdd.writePackageConfiguration(dir, "StartDate:1700000000000-ExpiryDate:1800000000000", DecrypterFiles.SecKey);
            Assert.True(ConvertAndAdd.setPkgValidity(dir, DecrypterFiles.SecKey));
            Assert.Equal("1700000000000", ConvertAndAdd.getStartDate());
            Assert.Equal("1800000000000", ConvertAndAdd.getExpiryDate());
            Assert.False(ConvertAndAdd.setPkgValidity(dir, "5A7E151628AED2A6ABF7158809CF4F3C"));

            convertAndAdd.writePackageConfiguration(dir, "FromActivation:3", DecrypterFiles.SecKey);
            long before = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Assert.True(ConvertAndAdd.setPkgValidity(dir, DecrypterFiles.SecKey));
            long start = long.Parse(ConvertAndAdd.getStartDate());
            Assert.InRange(start, before, DateTimeOffset.Now.ToUnixTimeMilliseconds());
            // Java's lenient calendar: month + 3 (a day past the month's end rolls over), then day - 1
            DateTime s = DateTimeOffset.FromUnixTimeMilliseconds(start).LocalDateTime;
            DateTime expiry = new DateTime(s.Year, s.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(3).AddDays(s.Day - 2).Add(s.TimeOfDay);
            Assert.Equal(new DateTimeOffset(expiry).ToUnixTimeMilliseconds(), long.Parse(ConvertAndAdd.getExpiryDate()));

            string expiryMillis = ConvertAndAdd.getExpiryDate();
            Assert.True(ConvertAndAdd.setPkgValidity(dir, DecrypterFiles.SecKey)); // the conf now holds the activation dates
            Assert.Equal(start.ToString(), ConvertAndAdd.getStartDate());
            Assert.Equal(expiryMillis, ConvertAndAdd.getExpiryDate());
        }

        [Fact]
        public void AKeyWithAHighOrAZeroFirstByte_ReadsThePackageConfiguration()
        {
            string dir = NewDir();
            foreach (string secKey in new[] { "9A7E151628AED2A6ABF7158809CF4F3C", "007E151628AED2A6ABF7158809CF4F3C" })
            {
                File.WriteAllBytes(Path.Combine(dir, "conf"), DecrypterFiles.EncryptedBlocks(Encoding.ASCII.GetBytes("NoExpiry:0"), secKey)[0]);
                Assert.Equal("NoExpiry:0", Decrypter.getConfiguration(dir, secKey));
                Assert.True(ConvertAndAdd.setPkgValidity(dir, secKey));
            }
        }

        [Fact]
        public void License_IsReadBackOnlyAsA19CharacterCode()
        {
            string dir = NewDir();
            ConvertAndAdd convertAndAdd = DecrypterFiles.NewConvertAndAdd(dir);

            convertAndAdd.writeLicense(dir, "ABCD-EFGH-IJKL-MNOP");
            Assert.Equal("ABCD-EFGH-IJKL-MNOP", convertAndAdd.getLicense(Path.Combine(dir, "license")));

            convertAndAdd.writeLicense(dir, "ABCD-EFGH-IJKL");
            Assert.Null(convertAndAdd.getLicense(Path.Combine(dir, "license")));
            Assert.Null(convertAndAdd.getLicense(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void OpenLimitUpgradeAndOverWrite_AreReadFromTheirPackageFiles()
        {
            string dir = NewDir();
            ConvertAndAdd convertAndAdd = DecrypterFiles.NewConvertAndAdd(dir);
            File.WriteAllBytes(Path.Combine(dir, "openlimit"), Utils.commonEncryptionToBytes("5"));
            File.WriteAllBytes(Path.Combine(dir, "upgrade"), Utils.commonEncryptionToBytes("true"));
            File.WriteAllBytes(Path.Combine(dir, "overwrite"), Utils.commonEncryptionToBytes("media=true,.Tests=false"));

            Assert.Equal("5", convertAndAdd.getOpenLimit(Path.Combine(dir, "openlimit")));
            Assert.True(Convert.ToBoolean(convertAndAdd.getUpgrade(Path.Combine(dir, "upgrade"))));
            Assert.Equal("media=true,.Tests=false", convertAndAdd.getOverWrite(Path.Combine(dir, "overwrite")));
            Assert.Equal("-1", convertAndAdd.getOpenLimit(Path.Combine(dir, "missing")));
            Assert.False(Convert.ToBoolean(convertAndAdd.getUpgrade(Path.Combine(dir, "missing"))));
        }
    }

    public class DecrypterOfflineTokenVerificationTests : DecrypterTestBase
    {
        [Fact]
        public void VerifyToken_RefusesAWrongTokenOrMac_AFileNotMadeWithTheKey_AndNoFile()
        {
            string dir = NewDir();
            string json = "{\"studentInfo\":{\"name\":\"A\",\"emailId\":\"a@example.com\",\"contactNumber\":\"1\"},"
                + "\"deviceInfo\":{\"brand\":\"b\",\"model\":\"m\",\"os\":\"Windows\",\"macAddress\":\"00-00-00-00-00-00\"},"
                + "\"securityInfo\":{\"token\":\"TKN42\",\"secretKey\":\"" + DecrypterFiles.SecKey + "\"}}";
            File.WriteAllBytes(Path.Combine(dir, "pkginfo"), Utils.commonEncryptionToBytes(json));
            var verification = new OfflineTokenVerification("pkginfo");

            // bound to an all-zero MAC, which Utils.GetMACAddress never gives: no device can pass this file
            Assert.Equal("", verification.verifyToken(dir, "TKN43", "000000000000"));
            Assert.Equal("", verification.verifyToken(dir, "TKN42", DecrypterFiles.Mac));
            Assert.Equal("", verification.verifyToken(dir, "TKN42", ""));

            File.WriteAllText(Path.Combine(dir, "pkginfo"), json); // not made with the key: refused
            Assert.Equal("", verification.verifyToken(dir, "TKN42", "000000000000"));
            Assert.Equal("", new OfflineTokenVerification("missing").verifyToken(dir, "TKN42", DecrypterFiles.Mac));
        }
    }
}
