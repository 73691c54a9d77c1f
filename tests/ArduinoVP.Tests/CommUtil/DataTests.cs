/*
 * Covers CommUtil's config files, FastLZ compression, the IMAP UTF-7 codec, byte-order helpers and
 * file and directory utilities. Every test runs in a fresh temporary directory that the
 * constructor creates and Dispose deletes with all its contents. Encryption is checked with a
 * reversible cipher defined here. Compressed output is decoded by a local level-1 FastLZ decoder,
 * so it is verified independently of the compressor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommUtil;
using CommUtil.Codec;
using CommUtil.Encrypt;
using Xunit;

namespace ArduinoVP.Tests.CommUtilTests
{
    // C4 config files, C6 codecs, C7 files and directories
    public class DataTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test its own directory, since xUnit creates a new class instance for
        /// every test.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "commutil-" + Guid.NewGuid().ToString("N"));

        public DataTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        // a test's own cipher: each line reversed and Base64 encoded
        private class ReverseEncryptor : Encryptor
        {
            public override string EncryptString(string plainText)
            {
                // Reversing and then Base64-encoding hides key names in the saved file, which the
                // test checks; the decryptor below undoes both steps in reverse order.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(new string(plainText.Reverse().ToArray())));
            }
        }

        private class ReverseDecryptor : Decryptor
        {
            public override string DecryptString(string cipherText)
            {
                return new string(Encoding.UTF8.GetString(Convert.FromBase64String(cipherText)).Reverse().ToArray());
            }
        }

        [Fact]
        public void ConfigSavesAndLoadsPlainAndEncrypted()
        {
            string plain = Path.Combine(mDir, "plain.cfg");
            string secret = Path.Combine(mDir, "secret.cfg");
            ConfigUtil config = new ConfigUtil();
            config.AddString("Name", "robot {0}");
            config.AddString("Count", "12");
            config.AddString("Flags", "5");
            // The same settings are saved in plain text and through the encryptor; the appended
            // line starting with ';' must be skipped on load, since Count still reads 12.
            config.SaveToFile(plain, null);
            config.SaveToFile(secret, new ReverseEncryptor());
            File.AppendAllText(plain, ";Count=99\n");

            ConfigUtil loaded = new ConfigUtil();
            loaded.LoadFromFile(plain, null);
            // The stored value is used as a format string: "robot {0}" with argument "A" gives
            // "robot A".
            Assert.Equal("robot A", loaded.GetString("Name", "A"));
            Assert.Equal(12, loaded.GetInt("Count"));
            // Flags is 5, binary 101: bit 2 is set and bit 1 is clear, so bit positions count from
            // 0.
            Assert.True(loaded.GetBitBool("Flags", 2));
            Assert.False(loaded.GetBitBool("Flags", 1));
            // A missing key with no default returns the key name itself.
            Assert.Equal("Missing", loaded.GetString("Missing"));

            Assert.DoesNotContain("Count", File.ReadAllText(secret));
            ConfigUtil decrypted = new ConfigUtil();
            decrypted.LoadFromFile(secret, new ReverseDecryptor());
            Assert.Equal(12, decrypted.GetInt("Count"));
            Assert.Equal("robot {0}", decrypted.GetString("Name"));
        }

        // FastLZ level 1 format: literal runs (header < 32) and back references
        private static byte[] Decompress(byte[] input)
        {
            List<byte> output = new List<byte>();
            int ip = 0;
            // The top three bits of the first byte hold the level marker, so they are masked off;
            // the first byte is always a literal-run header.
            int ctrl = input[ip++] & 31;
            while (true)
            {
                // A control byte of 32 or more is a back reference: the top three bits give the
                // match length minus 2, and the low five bits the high byte of the distance.
                if (ctrl >= 32)
                {
                    int len = (ctrl >> 5) - 1;
                    int ofs = (ctrl & 31) << 8;
                    // A length field of 7 means the length continues in the next byte: len becomes
                    // 6 plus that byte, so 7 plus a byte of 10 copies 19 bytes.
                    if (len == 6)
                    {
                        len += input[ip++];
                    }
                    // The distance counts back from the end of output, plus one more; byte-by-byte
                    // copying lets a match overlap what it writes, so distance 0 with length 5
                    // repeats the last byte five times.
                    int refPos = output.Count - ofs - input[ip++] - 1;
                    for (int i = 0; i < len + 3; i++)
                    {
                        output.Add(output[refPos + i]);
                    }
                }
                else
                {
                    // A literal run copies ctrl + 1 bytes: header 0 copies one byte and 31 copies
                    // 32.
                    for (int i = 0; i <= ctrl; i++)
                    {
                        output.Add(input[ip++]);
                    }
                }
                if (ip >= input.Length)
                {
                    break;
                }
                ctrl = input[ip++];
            }
            return output.ToArray();
        }

        [Fact]
        public void FastLZCompressesInFastLZLevel1Format()
        {
            byte[] text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("the robot moves forward; ", 400)));
            byte[] compressed = FastLZ.Compress(text);
            // The 25-byte phrase repeated 400 times is 10000 bytes, so the compressed form must be
            // under 1000 bytes.
            Assert.True(compressed.Length < text.Length / 10);
            Assert.Equal(text, Decompress(compressed));

            byte[] random = new byte[20000];
            // A fixed seed gives repeatable random input with few matches, which mostly exercises
            // literal runs.
            new Random(1).NextBytes(random);
            Assert.Equal(random, Decompress(FastLZ.Compress(random)));

            // Three bytes become one literal run: header 2 (three bytes, level marker 0) followed
            // by the bytes unchanged.
            Assert.Equal(new byte[] { 2, 7, 8, 9 }, FastLZ.Compress(new byte[] { 7, 8, 9 }));
        }

        [Fact]
        public void Utf7ImapAndEndianConverters()
        {
            string encoded = UTF7_ImapCodec.encode("Entwürfe & 日本");
            // A plain '&' is written as "&-", ü as "&APw-", and the two CJK characters as one
            // shifted run.
            Assert.Equal("Entw&APw-rfe &- &ZeVnLA-", encoded);
            Assert.Equal("Entwürfe & 日本", UTF7_ImapCodec.decode(encoded));

            byte[] buf = new byte[6];
            // By these results BitConverterEx stores the int low byte first, giving 4,3,2,1, while
            // BitConverterLE stores the high byte first: the short 0x0506 as 5,6 and
            // GetBytes(0x01020304) as 1,2,3,4.
            BitConverterEx.PutNumToArray(buf, 0, 0x01020304);
            BitConverterLE.PutNumToArray(buf, 4, (short)0x0506);
            Assert.Equal(new byte[] { 4, 3, 2, 1, 5, 6 }, buf);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, BitConverterLE.GetBytes(0x01020304));
        }

        [Fact]
        public void FilesAndDirectoriesAreListedAndRewritten()
        {
            string sub = Path.Combine(mDir, "sub");
            Directory.CreateDirectory(sub);
            Assert.True(FileUtil.SaveStringToFile(Path.Combine(mDir, "a.txt"), "héllo"));
            Assert.Equal("héllo", FileUtil.GetStringFromFile(Path.Combine(mDir, "a.txt")));
            File.WriteAllText(Path.Combine(sub, "archive.v2.log"), "0123456789");
            File.WriteAllText(Path.Combine(sub, "b.txt"), "x");

            List<string> all = new List<string>();
            // GetAllFiles recurses: a.txt plus the two files in sub gives 3.
            Assert.Equal(3, FileUtil.GetAllFiles(mDir, all));
            // The extension is given without a dot, and archive.v2.log matches it while b.txt does
            // not.
            ArrayList logs = DirectoryTool.GetSubFilesList(sub, "log");
            Assert.Equal(new[] { Path.Combine(sub, "archive.v2.log") }, logs.Cast<string>());
            Assert.Equal(2, DirectoryTool.GetSubFilesList(sub).Count);
            ArrayList dirs = new ArrayList();
            DirectoryTool.GetSubDirectoryList(mDir, dirs);
            // Subdirectories are listed before the starting directory itself.
            Assert.Equal(new[] { sub, mDir }, dirs.Cast<string>());

            string stripped = Path.Combine(mDir, "stripped.bin");
            // The first 4 bytes are skipped: 0123456789 becomes 456789; a missing source returns
            // false instead of throwing.
            Assert.True(FileUtil.RemoveHeaderFile(Path.Combine(sub, "archive.v2.log"), stripped, 4));
            Assert.Equal("456789", File.ReadAllText(stripped));
            Assert.False(FileUtil.RemoveHeaderFile(Path.Combine(mDir, "none"), stripped, 4));

            // a file that another reader holds open is read, and copied without its header
            using (new FileStream(Path.Combine(mDir, "a.txt"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The open handle permits only other readers, so these calls succeed only if
                // FileUtil opens the source for reading alone.
                Assert.Equal("héllo", FileUtil.GetStringFromFile(Path.Combine(mDir, "a.txt")));
                Assert.True(FileUtil.RemoveHeaderFile(Path.Combine(mDir, "a.txt"), stripped, 1));
            }
        }
    }
}
