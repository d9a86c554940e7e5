/*
 * Tests MD5Util's string encoding: a round trip through base64 with the default key pair and with
 * a caller's pair, and what happens when DES refuses a key or the input is not base64.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class MD5UtilTests
{
    public MD5UtilTests() { GameScene.Reset(); }

    [Fact]
    public void EncodeThenDecodeGivesTheTextBack()
    {
        string text = "账号 player01; 密码=ｐａｓｓ";
        string coded = MD5Util.Md5Encode(text);
        Assert.NotEqual(text, coded);
        // Throws FormatException if the encoded output is not base64, which fails the test.
        Convert.FromBase64String(coded);
        Assert.Equal(text, MD5Util.Md5Decode(coded));
        // Passing this pair explicitly decodes the default encoding, so the pair matches the
        // defaults.
        Assert.Equal(text, MD5Util.Md5Decode(coded, "REPLACE1", "REPLACE2"));
    }

    [Fact]
    public void OtherKeysAndBadInput()
    {
        string coded = MD5Util.Md5Encode("hello", "abcdefgh", "12345678");
        Assert.NotEqual(MD5Util.Md5Encode("hello"), coded);
        Assert.Equal("hello", MD5Util.Md5Decode(coded, "abcdefgh", "12345678"));
        // Encoding with one key leaves the second key at its default, which this pair matches.
        Assert.Equal("hello", MD5Util.Md5Decode(MD5Util.Md5Encode("hello", "abcdefgh"), "abcdefgh", "REPLACE2"));

        // A key that DES cannot take is logged as an error and gives an empty string.
        List<string> errors = new List<string>();
        DebugUtil.Func = errors.Add;
        DebugUtil.EnableSend = true;
        try
        {
            Assert.Equal("", MD5Util.Md5Encode("hello", "short"));
        }
        finally
        {
            DebugUtil.EnableSend = false;
            DebugUtil.Func = null;
        }
        // Exactly one error is logged for the refused key.
        Assert.Single(errors);
        // Decoding has no such guard: text that is not base64 throws.
        Assert.Throws<FormatException>(() => MD5Util.Md5Decode("not base64!"));
    }
}
