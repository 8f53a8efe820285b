/*
 * Tests Taglib.Main on MP3 files built byte by byte. Audio supplies bare frames, and Id3v2, Frame
 * and Text build a tag to put in front of them. Cover and Png supply a picture, and AssertCover
 * checks one known pixel after a round trip. xUnit makes a new instance for each test, so each
 * test gets its own folder from the constructor, and Dispose deletes it with its contents.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// One test a job of Taglib.Main, on small MP3 files made in a temp folder.
public class MainTests : IDisposable
{
    /// <summary>
    /// The GUID keeps the folders of separate test instances from colliding.
    /// </summary>
    private string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private Taglib.Main Library = new Taglib.Main();

    public MainTests()
    {
        Directory.CreateDirectory(Folder);
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }

    // Four MPEG audio frames: header FF FB 90 64, then 413 zero bytes each.
    private static byte[] Audio()
    {
        // Four frames of 417 bytes make 1668 bytes. The new array is zero-filled, so only the
        // four-byte header of each frame needs copying.
        byte[] bytes = new byte[4 * 417];
        for (int i = 0; i < 4; i++)
        {
            new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.CopyTo(bytes, i * 417);
        }
        return bytes;
    }

    private string NewMp3(byte[] Head)
    {
        string Mp3 = Path.Combine(Folder, Guid.NewGuid() + ".mp3");
        // The tag bytes go before the audio; an empty Head gives an untagged file.
        File.WriteAllBytes(Mp3, Head.Concat(Audio()).ToArray());
        return Mp3;
    }

    // An ID3v2.3 tag: its size has 7 bits a byte, frame sizes are plain big-endian numbers.
    private static byte[] Id3v2(params byte[][] Frames)
    {
        byte[] Body = Frames.SelectMany(Frame => Frame).ToArray();
        int Size = Body.Length;
        // 0x49 0x44 0x33 spells "ID3", followed by version 3, revision 0 and no flags. The size
        // counts only the frames, not this ten-byte header; for example, 300 becomes 0, 0, 2, 44,
        // since 2 × 128 + 44 = 300.
        byte[] Header = { 0x49, 0x44, 0x33, 3, 0, 0, (byte)(Size >> 21 & 127), (byte)(Size >> 14 & 127), (byte)(Size >> 7 & 127), (byte)(Size & 127) };
        return Header.Concat(Body).ToArray();
    }

    private static byte[] Frame(string ID, params byte[][] Parts)
    {
        byte[] Body = Parts.SelectMany(Part => Part).ToArray();
        int Size = Body.Length;
        // A four-letter ASCII ID, a four-byte size such as 00 00 00 05 for five body bytes, then
        // two zero flag bytes.
        byte[] Header = { (byte)(Size >> 24), (byte)(Size >> 16), (byte)(Size >> 8), (byte)Size, 0, 0 };
        return Encoding.ASCII.GetBytes(ID).Concat(Header).Concat(Body).ToArray();
    }

    // Text with its encoding byte: 0 Latin-1, 1 UTF-16 with a byte-order mark.
    private static byte[] Text(byte TextEncoding, string Value)
    {
        // Encoding.Unicode is little-endian UTF-16 and its preamble is the byte-order mark. The
        // encoding-0 branch uses ASCII, so only ASCII text is written correctly.
        byte[] bytes = TextEncoding == 1 ? Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(Value)).ToArray() : Encoding.ASCII.GetBytes(Value);
        return new byte[] { TextEncoding }.Concat(bytes).ToArray();
    }

    // A 16x16 gradient, whose PNG is longer than 127 bytes.
    private static Bitmap Cover()
    {
        Bitmap Picture = new Bitmap(16, 16);
        for (int x = 0; x < 16; x++)
        {
            for (int y = 0; y < 16; y++)
            {
                // Color components stay within 0 to 240, and pixel (3, 5) gets (48, 80, 128), the
                // value AssertCover expects.
                Picture.SetPixel(x, y, Color.FromArgb(x * 16, y * 16, 128));
            }
        }
        return Picture;
    }

    private static void AssertCover(Image Picture)
    {
        Assert.Equal(new Size(16, 16), Picture.Size);
        // Comparing ToArgb values ignores differences between named and unnamed Color values. PNG
        // is lossless, so the exact pixel has to survive.
        Assert.Equal(Color.FromArgb(48, 80, 128).ToArgb(), ((Bitmap)Picture).GetPixel(3, 5).ToArgb());
    }

    private static byte[] Png(Image Picture)
    {
        MemoryStream Stream = new MemoryStream();
        Picture.Save(Stream, System.Drawing.Imaging.ImageFormat.Png);
        return Stream.ToArray();
    }

    [Fact]
    public void GetSupportedTypes()
    {
        Microsoft.VisualBasic.Collection Types = Library.GetSupportedTypes();
        // Assert.Equal on arrays compares elements in order, so the order of the types matters
        // too.
        Assert.Equal(new object[] { ".mp3", ".m4a", ".ogg", ".wma" }, Types.Cast<object>().ToArray());
    }

    [Fact]
    public void WriteTagThenReadTag()
    {
        string Mp3 = NewMp3(new byte[0]);
        Taglib.Main.Tag Untagged = Library.ReadTag(Mp3);
        // An untagged file is expected to give placeholders rather than nulls for these four
        // fields.
        Assert.Equal(new[] { "Unspecified", "Unspecified", "0", "0" }, new[] { Untagged.AlbumArtist, Untagged.Genre, Untagged.sYear, Untagged.Track });
        Assert.Null(Untagged.CoverGraphic);

        Taglib.Main.Tag LocalTag = new Taglib.Main.Tag { Title = "Song", AlbumArtist = "Band", Performer = "Singer", Album = "Record", sYear = "1999", Track = "7", Genre = "Rock", CoverGraphic = Cover() };
        Assert.True(Library.WriteTag(Mp3, LocalTag));
        Taglib.Main.Tag Read = Library.ReadTag(Mp3);
        // Artist is expected to echo the album artist, and Path to echo the file's path.
        Assert.Equal(new[] { "Song", "Band", "Band", "Singer", "Record", "1999", "7", "Rock", Mp3 },
            new[] { Read.Title, Read.AlbumArtist, Read.Artist, Read.Performer, Read.Album, Read.sYear, Read.Track, Read.Genre, Read.Path });
        AssertCover(Read.CoverGraphic);

        // A null cover leaves the file without one; a year that is not a number throws.
        LocalTag.CoverGraphic = null;
        Library.WriteTag(Mp3, LocalTag);
        Assert.Null(Library.ReadTag(Mp3).CoverGraphic);
        LocalTag.sYear = "199x";
        Assert.Throws<FormatException>(() => Library.WriteTag(Mp3, LocalTag));

        // An empty or null path is expected to return a Tag with null fields instead of throwing.
        Assert.Null(Library.ReadTag("").Path);
        Assert.Null(Library.ReadTag(null).Track);
    }

    [Fact]
    public void ReadTagID3v2()
    {
        // The cover's description is UTF-16 ("Vorderseite ü" with a byte-order mark), as ffmpeg
        // and TagLib# write it.
        byte[] Apic = Frame("APIC", new byte[] { 1 }, Encoding.ASCII.GetBytes("image/png\0\x03"),
            Text(1, "Vorderseite ü").Skip(1).ToArray(), new byte[] { 0, 0 }, Png(Cover()));
        // The APIC frame holds encoding 1, the MIME type, picture type 3, a UTF-16 description
        // with its two-byte terminator, then the PNG. TXXX is a frame the reader should pass over,
        // and TALB checks UTF-16 text.
        string Mp3 = NewMp3(Id3v2(Frame("TIT2", Text(0, "Song")), Frame("TALB", Text(1, "Record")), Frame("TXXX", Text(0, "skipped")),
            Frame("TPE1", Text(0, "Band")), Frame("TPE2", Text(0, "Singer")), Apic, Frame("TRCK", Text(0, "7"))));

        Taglib.Main.Tag Read = Library.ReadTagID3v2(Mp3);
        // This reader is expected to map TPE1 to AlbumArtist and TPE2 to Performer.
        Assert.Equal(new[] { "Song", "Record", "Band", "Singer", "7", "ID3V2" },
            new[] { Read.Title, Read.Album, Read.AlbumArtist, Read.Performer, Read.Track, Read.TagTypeID });
        AssertCover(Read.CoverGraphic);

        // With false as the second argument, the track is still read but the cover is left null.
        Taglib.Main.Tag Brief = Library.ReadTagID3v2(Mp3, false);
        Assert.Equal("7", Brief.Track);
        Assert.Null(Brief.CoverGraphic);
    }

    [Fact]
    public void WriteTagID3v1()
    {
        // An ID3v2 tag without an album: ReadTagID3v2 then reads the ID3v1 block alone.
        string Mp3 = NewMp3(Id3v2(Frame("TIT2", Text(0, "Song"))));
        long Length = new FileInfo(Mp3).Length;
        Taglib.Main.Tag LocalTag = new Taglib.Main.Tag { Title = "First", AlbumArtist = "Band", Album = "Record", sYear = "1999", comments = "" };
        Assert.True(Library.WriteTagID3v1(Mp3, LocalTag));
        LocalTag.Title = "Second";
        Library.WriteTagID3v1(Mp3, LocalTag);
        // Two writes grow the file by 128 bytes only once, so the second write replaces the ID3v1
        // block instead of adding another.
        Assert.Equal(Length + 128, new FileInfo(Mp3).Length);

        Taglib.Main.Tag Read = Library.ReadTagID3v2(Mp3);
        // The text fields come back padded with spaces to 30 characters.
        Assert.Equal(new[] { "Second".PadRight(30), "Band".PadRight(30), "Record".PadRight(30), "1999", "ID3V1" },
            new[] { Read.Title, Read.AlbumArtist, Read.Album, Read.sYear, Read.TagTypeID });
    }

    [Fact]
    public void WriteTagID3v2()
    {
        string Mp3 = NewMp3(Id3v2(Frame("TIT2", Text(0, "Old")), Frame("TXXX", Text(0, "dropped"))));
        // The non-ASCII title checks that the writer's text encoding survives both readers.
        Taglib.Main.Tag LocalTag = new Taglib.Main.Tag { Title = "Süd", AlbumArtist = "Band", Album = "Record", Performer = "Singer", Track = "3", CoverGraphic = Cover() };
        Assert.True(Library.WriteTagID3v2(Mp3, LocalTag));

        Taglib.Main.Tag Read = Library.ReadTagID3v2(Mp3, true);
        Assert.Equal(new[] { "Süd", "Band", "Record", "Singer", "3" }, new[] { Read.Title, Read.AlbumArtist, Read.Album, Read.Performer, Read.Track });
        AssertCover(Read.CoverGraphic);

        // TagLib# reads TPE1 as the performer and TPE2 as the album artist.
        Taglib.Main.Tag ViaTagLib = Library.ReadTag(Mp3);
        Assert.Equal(new[] { "Süd", "Singer", "Record", "Band", "3" }, new[] { ViaTagLib.Title, ViaTagLib.AlbumArtist, ViaTagLib.Album, ViaTagLib.Performer, ViaTagLib.Track });

        byte[] Written = File.ReadAllBytes(Mp3);
        // Decodes the header size, seven bits per byte. A value above 127 shows that more than the
        // last size byte is in use.
        int Size = (Written[6] << 21) + (Written[7] << 14) + (Written[8] << 7) + Written[9];
        Assert.True(Size > 127);
        // The bytes after the tag must be exactly the original audio: nothing is added after the
        // tag and none of the audio is lost.
        Assert.Equal(Audio(), Written.Skip(10 + Size).ToArray());
    }
}
