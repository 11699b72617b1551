/*
 * Checks the hex, binary and decimal value types: how they normalize text, convert between bases,
 * reject bad input, replace bit ranges and compare as equal. Each case feeds text in and checks
 * the normalized text or the exception that comes out.
 */
using System;
using System.Collections.Generic;
using CoreLibrary;
using CoreLibrary.NumberFormats;
using Xunit;

namespace Tests
{
    public class NumberFormatTests
    {
        [Fact]
        public void HexConvertsToBinaryAndBack()
        {
            // The 0x prefix and trailing CR LF are dropped, and lower case becomes upper. E083 in
            // bits is 1110 0000 1000 0011.
            var hex = new HexVal_2Byte("0xe083\r\n");
            Assert.Equal("E083", hex.HexVal);
            Assert.Equal("1110000010000011", hex.ToBin().BinVal);
            Assert.Equal("E083", hex.ToBin().ToHex().HexVal);
            // Binary 101101 is 45, which is 2D in hex, padded to four digits.
            Assert.Equal("002D", new BinVal_2Byte("101101").ToHex().HexVal);
        }

        [Fact]
        public void ShortValuesArePadded()
        {
            Assert.Equal("001F", new HexVal_2Byte("1f").HexVal);
            Assert.Equal("08", new HexVal_1Byte("0x8").HexVal);
            Assert.Equal("0000000000000101", new BinVal_2Byte("101").BinVal);
            Assert.Equal("07", new DeciVal_2Bit("7").DeciVal);
            Assert.Equal("07", new DeciVal_2Bit(7).DeciVal);
        }

        [Theory]
        [InlineData("12345")]
        [InlineData("12Z4")]
        [InlineData("0xG0")]
        public void InvalidTwoByteHexIsRejected(string text)
        {
            // 12345 has five digits, more than two bytes hold, and the other two contain a non-hex
            // character.
            Assert.Throws<ArgumentException>(() => new HexVal_2Byte(text));
        }

        [Theory]
        [InlineData("123")]
        [InlineData("1G")]
        [InlineData("-1")]
        public void InvalidOneByteHexIsRejected(string text)
        {
            // Three digits exceed one byte, and a sign is invalid.
            Assert.Throws<ArgumentException>(() => new HexVal_1Byte(text));
        }

        [Fact]
        public void InvalidBinaryAndDecimalValuesAreRejected()
        {
            // Seventeen bits are one too many, 1021 holds a non-binary digit, and 123 and 100 need
            // three decimal digits.
            Assert.Throws<ArgumentException>(() => new BinVal_2Byte("10000000000000000"));
            Assert.Throws<ArgumentException>(() => new BinVal_2Byte("1021"));
            Assert.Throws<ArgumentException>(() => new DeciVal_2Bit("123"));
            Assert.Throws<ArgumentException>(() => new DeciVal_2Bit("ab"));
            Assert.Throws<ArgumentException>(() => new DeciVal_2Bit(100));
        }

        [Fact]
        public void ExchangeBitfieldValuesReplacesOnlyTheField()
        {
            var bin = new BinVal_2Byte("1111000011110000");
            // Bit 15 is the leftmost character, so bits 7 to 4 are the fifth to eighth from the
            // left, and 1111 there becomes 0101. The new text must match the range length, 7-4+1 =
            // 4, so five characters are rejected.
            Assert.Equal("1111000001010000", bin.ExchangeBitfieldValues(7, 4, "0101").BinVal);
            Assert.Equal("0111000011110000", bin.ExchangeBitfieldValues(15, 15, "0").BinVal);
            Assert.Equal("1111000011110001", bin.ExchangeBitfieldValues(0, 0, "1").BinVal);
            Assert.Throws<ArgumentException>(() => bin.ExchangeBitfieldValues(7, 4, "01010"));
        }

        [Fact]
        public void EqualHexTextIsEqualInListsDictionariesAndOperators()
        {
            Assert.True(new HexVal_2Byte("1f") == new HexVal_2Byte("0x001F"));
            Assert.True(new HexVal_1Byte("1F") != new HexVal_1Byte("1E"));
            Assert.False(new HexVal_1Byte("1F") == null);
            Assert.Contains(new HexVal_1Byte("1f"), new List<HexVal_1Byte> { new HexVal_1Byte("1F") });
            // Both keys normalize to 0010 and 1F, so the second write replaces the first entry.
            // That needs equal hash codes as well as equality.
            var merged = new Dictionary<Tuple<HexVal_2Byte, HexVal_1Byte>, int>();
            merged[Tuple.Create(new HexVal_2Byte("10"), new HexVal_1Byte("1F"))] = 1;
            merged[Tuple.Create(new HexVal_2Byte("0010"), new HexVal_1Byte("1f"))] = 2;
            Assert.Single(merged);
            Assert.True(new DeciVal_2Bit(3) == new DeciVal_2Bit("03"));
        }

        [Fact]
        public void FullRegisterAddressNeedsBothPartsEqual()
        {
            var address = new FullRegisterAddress(new HexVal_1Byte("1F"), new HexVal_2Byte("0010"));
            var same = new FullRegisterAddress(new HexVal_1Byte("1f"), new HexVal_2Byte("10"));
            // Differences of case and padding in either part still give an equal address with an
            // equal hash.
            Assert.Equal(address, same);
            Assert.Equal(address.GetHashCode(), same.GetHashCode());
            Assert.NotEqual(address, new FullRegisterAddress(new HexVal_1Byte("1E"), new HexVal_2Byte("0010")));
            Assert.NotEqual(address, new FullRegisterAddress(new HexVal_1Byte("1F"), new HexVal_2Byte("0011")));
        }
    }
}
