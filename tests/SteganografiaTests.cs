/*
 * Checks that BMPCrypt hides a text code in a picture and reads it back. The first test reads it
 * from a saved and reloaded BMP file, the second from a palette-based BMP file, and the third uses
 * a 3 by 3 picture too small for the code.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SteganografiaBMP;
using Xunit;

public class SteganografiaTests
{
    [Fact]
    public void CodeHiddenInBitmapIsReadBackFromSavedBmp()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bmp");
        BMPCrypt crypt = new BMPCrypt();
        crypt.LoadImage(new Bitmap(20, 20));
        crypt.CryptCode("CERT-0042|mario@example.com");
        crypt.SaveImage(path);
        crypt.Dispose();

        BMPCrypt reader = new BMPCrypt();
        reader.LoadImage(path);
        // The argument is the number of characters to read, here the 27 of the hidden code.
        Assert.Equal("CERT-0042|mario@example.com", reader.DeCryptCode(27));
        reader.Dispose();
        File.Delete(path);
    }

    [Fact]
    public void CodeHiddenInPaletteBitmapFileIsReadBack()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bmp");
        using (Bitmap palette = new Bitmap(20, 20, PixelFormat.Format8bppIndexed))
            palette.Save(path, ImageFormat.Bmp);
        BMPCrypt crypt = new BMPCrypt();
        crypt.LoadImage(path);
        crypt.CryptCode("CERT-0042");
        // The code is read back from the same loaded instance, without saving.
        Assert.Equal("CERT-0042", crypt.DeCryptCode(9));
        crypt.Dispose();
        File.Delete(path);
    }

    [Fact]
    public void CodeTooLongForPictureIsNotWrittenNorRead()
    {
        BMPCrypt crypt = new BMPCrypt();
        crypt.LoadImage(new Bitmap(3, 3));
        crypt.CryptCode("AB");
        // The asserted results show the code was never written: reading two characters gives an
        // empty string and reading one gives a null character.
        Assert.Equal("", crypt.DeCryptCode(2));
        Assert.Equal("\0", crypt.DeCryptCode(1));
    }
}
