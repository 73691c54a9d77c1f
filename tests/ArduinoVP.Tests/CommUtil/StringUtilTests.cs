/*
 * Exercises StringUtil's parsers, validators, formatters and byte-list helpers with one small case
 * each. Most cases check the fallback taken on text that does not parse.
 */
using System;
using CommUtil;
using Xunit;

namespace ArduinoVP.Tests.CommUtilTests
{
    // C8: parsing, formatting and hex dumps
    public class StringUtilTests
    {
        [Fact]
        public void ParsesNumbersWithDefaults()
        {
            Assert.Equal(12, StringUtil.ParseInt32("12"));
            // Text that does not parse returns the default, 0 unless one is given.
            Assert.Equal(0, StringUtil.ParseInt32("twelve"));
            Assert.Equal(-3, StringUtil.ParseInt32("x", -3));
            // A 0x prefix is accepted: 0x1F is 31.
            Assert.Equal(31, StringUtil.ParseInt32Ex("0x1F", 0));
            // FFFFFFFF is read as a 32-bit pattern, so it comes back as -1.
            Assert.Equal(-1, StringUtil.ParseInt32Hex("FFFFFFFF", 0));
            Assert.True(StringUtil.ParseBool("Yes"));
            Assert.False(StringUtil.ParseBool(null));
        }

        [Fact]
        public void ChecksTextKinds()
        {
            Assert.True(StringUtil.IsStrNull(""));
            Assert.True(StringUtil.IsIPAddress("192.168.0.1"));
            Assert.False(StringUtil.IsIPAddress("1.2.3"));
            // Each part must be 0 to 255, and a part too large for an int returns false without
            // throwing.
            Assert.False(StringUtil.IsIPAddress("1.2.3.256"));
            Assert.False(StringUtil.IsIPAddress("1.2.3.99999999999"));
            Assert.True(StringUtil.IsHex("0aF"));
            Assert.False(StringUtil.IsDigit("12a"));
        }

        [Fact]
        public void FormatsFixedLengthAndDates()
        {
            Assert.Equal("ab--", StringUtil.FixLength("ab", 4, '-', TextAlignment.Left));
            Assert.Equal("--ab", StringUtil.FixLength("ab", 4, '-', TextAlignment.Right));
            // Text longer than the width is returned whole, not cut.
            Assert.Equal("abcdef", StringUtil.FixLength("abcdef", 4, '-', TextAlignment.Center));
            Assert.Equal("0000001F", StringUtil.FixInt32HexLength(31));
            DateTime time = new DateTime(2026, 12, 18, 10, 5, 9);
            // The format is four-digit year, then month, day, hour, minute and second, two digits
            // each; text that does not fit gives DateTime.MinValue.
            Assert.Equal(time, StringUtil.ParseDatetimeString("20261218100509"));
            Assert.Equal(DateTime.MinValue, StringUtil.ParseDatetimeString("2026"));
        }

        [Fact]
        public void DumpsAndParsesByteLists()
        {
            Assert.Equal("01,FF", StringUtil.DumpByteArray(new byte[] { 1, 255 }));
            Assert.Equal("0x01,0xFF", StringUtil.DumpByteArray(new byte[] { 1, 255 }, true));
            // Entries may be hex with 0x or decimal, separated by a comma and optional spaces.
            Assert.Equal(new byte[] { 31, 10 }, StringUtil.ParseNumString("0x1F, 10", false));
            Assert.Equal(new byte[] { 0x1F, 0x0A }, StringUtil.ParseHexStringNoSeparator("1F0A"));
            // A trailing unpaired digit is dropped.
            Assert.Equal(new byte[] { 0x1F }, StringUtil.ParseHexStringNoSeparator("1F0"));
            Assert.Equal("", StringUtil.DumpByteArray(new byte[0]));
            // Starting at index 2 of a 2-byte array leaves nothing to dump.
            Assert.Equal("", StringUtil.DumpByteArray(new byte[] { 1, 255 }, 2, 1));
            // An empty string gives null here, unlike DumpByteArray's empty string.
            Assert.Null(StringUtil.ParseHexString(""));
            Assert.Equal(new byte[] { 0x41, 0x42 }, StringUtil.StrToByteArray("AB"));
            Assert.Equal(15, StringUtil.GetFixRandomStr(15, new Random(3)).Length);
        }
    }
}
