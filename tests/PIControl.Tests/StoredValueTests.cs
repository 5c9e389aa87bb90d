/*
 * Checks StoredValue's encoding and decoding on their own, with no device involved: each format is
 * decoded from hex and encoded back, and text that fails to convert is expected to leave Value
 * unchanged.
 */
using Common;
using PIControl;
using Xunit;

public class StoredValueTests
{
    [Fact]
    public void RegisterValueDecodesByScaleAndEncodesBackForWrite()
    {
        // Two decimal places read 04D2 = 1234 as 12.34, and write 12 as 1200 = 04B0.
        StoredValue number = new StoredValue(0x16, 2, 2);
        number.SetDisplayValue("04D2");
        Assert.Equal("12.34", number.DisplayValue);
        number.DisplayToHexValue = "12";
        Assert.Equal("04B0", number.Value);

        // Format -1 takes one byte per character: 48 69 gives "Hi".
        StoredValue text = new StoredValue(0x50, 2, -1);
        text.SetDisplayValue("4869");
        Assert.Equal("Hi", text.DisplayValue);
        text.DisplayToHexValue = "OK";
        Assert.Equal("4F4B", text.Value);

        StoredValue bits = new StoredValue(0x30, 2, -2, "VFBSettings1", CommandAndControl.VFBSettingsBits);
        bits.SetDisplayValue("0005");
        Assert.Equal("0000000000000101", bits.DisplayValue);
        Assert.Contains("Enable VFB: On\n", bits.WordyDisplay);
        Assert.Contains("LDD Selector LSB: Off\n", bits.WordyDisplay);
        Assert.Contains("LDD Selector MSB: On\n", bits.WordyDisplay);
        bits.DisplayToHexValue = "0000000000000010";
        Assert.Equal("0002", bits.Value);

        // Two two-byte fields, 0064 and 0032, read as 100 and 50.
        StoredValue fields = new StoredValue(0x60, 4, -3, 2, 0, "Fields");
        fields.SetDisplayValue("00640032");
        Assert.Equal("100, 50, ", fields.DisplayValue);
    }

    [Fact]
    public void DecimalDisplayIsRoundedAfterScaling()
    {
        StoredValue limit = new StoredValue(0x16, 2, 1);
        limit.DisplayToHexValue = "12.5";
        Assert.Equal("007D", limit.Value);
        limit.DisplayToHexValue = "1.26";
        // Scaling gives 12.6, which rounds to 13, or 000D.
        Assert.Equal("000D", limit.Value);
    }

    [Fact]
    public void WritesStayInsideTheRegister()
    {
        StoredValue number = new StoredValue(0x14, 2, 0);
        number.DisplayToHexValue = "-1";
        // Only the low two bytes of -1 are kept.
        Assert.Equal("FFFF", number.Value);
    }

    [Fact]
    public void UnreadableTextChangesNothing()
    {
        StoredValue limit = new StoredValue(0x16, 2, 1);
        limit.DisplayToHexValue = "4";
        Assert.Throws<System.FormatException>(() => limit.DisplayToHexValue = "four");
        // The failed write keeps the earlier 4, stored as 40 = 0028.
        Assert.Equal("0028", limit.Value);

        StoredValue bits = new StoredValue(0x10, 2, -2);
        bits.SetDisplayValue("XYZ");
        Assert.Equal("", bits.DisplayValue);
        // This text is not all 0 and 1, so Value stays as it was read.
        bits.DisplayToHexValue = "0102";
        Assert.Equal("XYZ", bits.Value);

        StoredValue fields = new StoredValue(0x60, 4, -3, 2, 0, "Fields");
        fields.SetDisplayValue("0064");
        // Four hex digits are too short for four bytes of fields.
        Assert.Equal("Error", fields.DisplayValue);
    }
}
