/*
 * Reads and writes song metadata for audio files in two ways: through the TagLib# library
 * (ReadTag, WriteTag), and through byte-level code for ID3v2 tags at the start of a file and
 * 128-byte ID3v1 tags at its end. Both readers fill the nested Tag struct. ReadTag (for a
 * non-empty path) and ReadTagID3v2 then pass it through CompleteTag, which puts defaults into a
 * missing track, year, genre or album artist. ReadTagID3v2 falls back to ReadID3V1 when there is
 * no ID3v2 header or when title, album artist or album stays unset. The writers take a Tag back
 * and rewrite the file, either in place or through a temporary copy.
 */
using Microsoft.VisualBasic;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TagLib;

namespace Taglib
{
    /// <summary>
    /// The methods share only the LocalFile field and the SupportedTypes collection. The ID3
    /// methods open their own FileStreams on each call.
    /// </summary>
    public class Main
    {

        /// <summary>
        /// Holds a TagLib# file while ReadTag or WriteTag runs. ReadTag sets it back to null before
        /// returning, while WriteTag leaves its last file here.
        /// </summary>
        private TagLib.File LocalFile;
       
        /// <summary>
        /// A flat record of tag fields as strings, plus the decoded cover. As a struct it is copied
        /// on assignment and when passed, so CompleteTag's changes reach the caller only through
        /// its return value. Which fields get set depends on the reader. ReadID3V1 fills title,
        /// album artist, album, year and comments. ReadTagID3v2 fills title, album, album artist,
        /// performer, track and cover. ReadTag fills album, album artist, performer, artist, year,
        /// title, genre, cover and track.
        /// </summary>
        public struct Tag
        {
            public string Path;
            public string Title;
            public string AlbumArtist;
            public string Album;
            /// <summary>
            /// The year as text. CompleteTag uses "1900" when it is null, and the writers turn it
            /// back into a number or fixed-width text.
            /// </summary>
            public string sYear;
            public string comments;
            public string Temp;
            public string Track;
            public string Genre;
            public string Rating;
            public string Performer;
            public string Artist;
            public string License;
            public string TimesPlayer;
            public string Length;
            public string CoverPath;
            /// <summary>
            /// The decoded cover image, null when the file has none or it could not be decoded.
            /// Both writers store it as PNG, whatever format it came from.
            /// </summary>
            public System.Drawing.Image CoverGraphic;
            /// <summary>
            /// Set to "ID3V1" or "ID3V2" by the byte-level readers to show which tag the values
            /// came from. ReadTag leaves it null.
            /// </summary>
            public string TagTypeID;
            public string Favorite;

            /// <summary>
            /// Returns the file path, so a default Tag gives null.
            /// </summary>
            public string ToString()
            {
                return Path;
            }

        }

        /// <summary>
        /// Keys and items are the same extension strings, dot included. Collection.Add throws on a
        /// duplicate key, so each extension can be added once.
        /// </summary>
        private Collection SupportedTypes = new Collection();
        public Main()
        {
            // The two nulls leave before and after unset, so the items are appended in this order.
            SupportedTypes.Add(".mp3", ".mp3", null, null);
            SupportedTypes.Add(".m4a", ".m4a", null, null);
            SupportedTypes.Add(".ogg", ".ogg", null, null);
            SupportedTypes.Add(".wma", ".wma", null, null);
        }

        /// <summary>
        /// Returns the field itself, not a copy, so a caller that adds or removes items changes
        /// what this instance reports afterwards.
        /// </summary>
        public Collection GetSupportedTypes()
        {
            return (SupportedTypes);
        }
        /// <summary>
        /// Reads tags through TagLib# and keeps only the first album artist, performer and genre as
        /// single strings. Year and track arrive as unsigned numbers turned into text, so a missing
        /// year becomes "0" and is not replaced by CompleteTag's "1900". A null or empty path
        /// returns a default Tag with every field null and skips CompleteTag.
        /// </summary>
        public Tag ReadTag(string Path)
        {
            if (!String.IsNullOrEmpty(Path)) {
                Tag LocalTag = new Tag();
                LocalFile = TagLib.File.Create(Path);

                LocalTag.Album = LocalFile.Tag.Album;
                LocalTag.AlbumArtist = LocalFile.Tag.FirstAlbumArtist;
                LocalTag.Performer = LocalFile.Tag.FirstPerformer;
                LocalTag.Artist = LocalFile.Tag.FirstAlbumArtist;
                LocalTag.sYear = Convert.ToString(LocalFile.Tag.Year);
                LocalTag.Title = LocalFile.Tag.Title;
                LocalTag.Genre = LocalFile.Tag.FirstGenre;

                try
                {
                    // Only the first embedded picture is taken. A file with no pictures makes the
                    // index throw, as does data the Bitmap cannot decode; either way the cover
                    // stays null. The MemoryStream stays open, which the Bitmap needs for as long
                    // as it lives.
                    LocalTag.CoverGraphic = new Bitmap(new MemoryStream(LocalFile.Tag.Pictures[0].Data.Data));
                }
                catch {}

                LocalTag.Track = Convert.ToString(LocalFile.Tag.Track);
                LocalTag.Path = Path;

                // Clears the shared field so no file is held between calls.
                LocalFile = null;

                return(CompleteTag(LocalTag));
            }
            else {
                return new Tag();
            }
        }

        /// <summary>
        /// Writes through TagLib# after clearing every tag field, so any value not set below is
        /// removed from the file. Convert.ToUInt32 turns a null year or track into 0 and throws
        /// FormatException on other non-numeric text. Because that happens before Save, the file is
        /// then left unchanged. The method returns true whenever it returns; failures arrive as
        /// exceptions.
        /// </summary>
        public bool WriteTag(string Path, Tag LocalTag)
        {
            LocalFile = TagLib.File.Create(Path);

            LocalFile.Tag.Clear();
            LocalFile.Tag.Album = LocalTag.Album;
            // Each list field gets an array of one entry, the single value from the struct.
            LocalFile.Tag.AlbumArtists = new string[] { LocalTag.AlbumArtist };
            LocalFile.Tag.Performers = new string[] { LocalTag.Performer };
            LocalFile.Tag.Year = Convert.ToUInt32(LocalTag.sYear);
            LocalFile.Tag.Title = LocalTag.Title;
            LocalFile.Tag.Genres = new string[] { LocalTag.Genre };
            try
            {
                // The cover is stored as PNG. A null cover throws here, so the file keeps none.
                MemoryStream Bild = new MemoryStream();
                LocalTag.CoverGraphic.Save(Bild, ImageFormat.Png);
                LocalFile.Tag.Pictures = new IPicture[] { new Picture(new ByteVector(Bild.ToArray())) };
            }
            catch {}

            LocalFile.Tag.Track = Convert.ToUInt32(LocalTag.Track);
            // Save is the only step here that changes the file on disk.
            LocalFile.Save();

            return (true);
        }

        /// <summary>
        /// Fills missing fields with defaults: track "0", year "1900" and genre "Unspecified". A
        /// missing album artist takes the performer when there is one, else "Unspecified". For
        /// example, AlbumArtist null with Performer "X" gives "X". Only null counts as missing, so
        /// a value that is present is kept as it is.
        /// </summary>
        private Tag CompleteTag(Tag LocalTag)
        {
            if (LocalTag.Track == null)
            {
                LocalTag.Track = "0";
            }

            if (LocalTag.sYear == null)
            {
                LocalTag.sYear = "1900";
            }

            if (LocalTag.Genre == null)
            {
                LocalTag.Genre = "Unspecified";
            }

            if (LocalTag.AlbumArtist == null)
            {
                if (LocalTag.Performer != null)
                {
                    LocalTag.AlbumArtist = LocalTag.Performer;
                }
                else
                {
                    LocalTag.AlbumArtist = "Unspecified";
                }
            }

            return LocalTag;
        }

        /// <summary>
        /// Builds a new ID3v2.3 tag in memory from the struct and writes it to a file named Path
        /// plus "tmp". It then copies the audio that follows the old tag, deletes the original and
        /// renames the copy over it. FileMode.CreateNew throws if that temporary name already
        /// exists. No frame of the old tag survives, not just the ones written here. The five text
        /// fields must be non-null, because GetBytes throws on null.
        /// </summary>
        public bool WriteTagID3v2(string Path, Tag LocalTag) 
        {
            FileStream LocalFileStream = new FileStream(Path + "tmp", FileMode.CreateNew);
            FileStream OldFile = new FileStream(Path, FileMode.Open);
            UTF8Encoding u8e = new UTF8Encoding();
            byte[] bytes;

            // The frames ReadTagID3v2 reads, mapped the same way. APIC is written only when a
            // cover is set.
            string[] FrameIDs = { "TIT2", "TALB", "TPE1", "TPE2", "TRCK", "APIC" };
            // The indices line up with FrameIDs, so index 5 (APIC) has no text and takes the cover
            // branch.
            string[] FrameTexts = { LocalTag.Title, LocalTag.Album, LocalTag.AlbumArtist, LocalTag.Performer, LocalTag.Track };
            MemoryStream Frames = new MemoryStream();

            for (int i = 0; i < FrameIDs.Length; i++)
            {
                // The first body byte is the text encoding, 3 for UTF-8.
                MemoryStream Body = new MemoryStream();
                Body.WriteByte(3);

                if (i < FrameTexts.Length)
                {
                    bytes = u8e.GetBytes(FrameTexts[i]);
                    Body.Write(bytes, 0, bytes.Length);
                }
                else if (LocalTag.CoverGraphic != null)
                {
                    // MIME type, picture type 3 (front cover) and an empty description, each
                    // ended by a zero, then the picture.
                    bytes = u8e.GetBytes("image/png\x00\x03\x00");
                    Body.Write(bytes, 0, bytes.Length);
                    LocalTag.CoverGraphic.Save(Body, ImageFormat.Png);
                }
                else
                {
                    // Without a cover, the APIC frame is left out entirely rather than written
                    // empty.
                    continue;
                }

                // Frame ID, the body size as a plain 4-byte big-endian number, as ReadTagID3v2
                // reads it, and 2 flag bytes.
                Frames.Write(u8e.GetBytes(FrameIDs[i]), 0, 4);
                // For example, title "Hi" gives a body of the encoding byte plus 2 bytes. That is
                // written as size bytes 0, 0, 0, 3 followed by flag bytes 0, 0.
                Frames.Write(new byte[] { (byte)(Body.Length >> 24), (byte)(Body.Length >> 16), (byte)(Body.Length >> 8), (byte)Body.Length, 0, 0 }, 0, 6);
                Body.WriteTo(Frames);
            }

            //Write tag header
            LocalFileStream.Write(u8e.GetBytes("ID3"), 0, u8e.GetBytes("ID3").Length);
            // Version 2.3.0, no flags, and the size of the frames in 4 bytes of 7 bits each.
            LocalFileStream.Write(new byte[] { 3, 0, 0, (byte)((Frames.Length >> 21) & 127), (byte)((Frames.Length >> 14) & 127), (byte)((Frames.Length >> 7) & 127), (byte)(Frames.Length & 127) }, 0, 7);
            // For example, 300 bytes of frames give size bytes 0, 0, 2, 44, since 300 is 2 × 128 +
            // 44. The masks limit the size to 28 bits.
            Frames.WriteTo(LocalFileStream);

            // The audio follows without the old ID3v2 tag, if any: its 10-byte header ends in its
            // size, 4 bytes of 7 bits each.
            bytes = new byte[10];
            OldFile.Read(bytes, 0, 10);
            if (u8e.GetString(bytes, 0, 3) == "ID3")
            {
                // For example, size bytes 0, 0, 2, 44 put the audio at 10 + 300 = 310.
                OldFile.Position = 10 + (bytes[6] << 21) + (bytes[7] << 14) + (bytes[8] << 7) + bytes[9];
            }
            else
            {
                OldFile.Position = 0;
            }
            // CopyTo runs from the position just set to the end of the file, so a trailing ID3v1
            // tag is carried over.
            OldFile.CopyTo(LocalFileStream);

            OldFile.Close();
            LocalFileStream.Close();
            // With both streams closed, the temporary file takes the original's name.
            System.IO.File.Delete(Path);
            System.IO.File.Move(Path + "tmp", Path);

            return true;
        }

        /// <summary>
        /// Replaces or appends a 128-byte ID3v1 tag at the end of the file. It holds "TAG", then
        /// title, album artist and album at 30 bytes each, 4 bytes of year, 30 of comments and a
        /// final genre byte written as a space: 3 + 90 + 4 + 30 + 1 = 128. The file must be at
        /// least 128 bytes long, since the position is set 128 bytes before its end. Title,
        /// AlbumArtist, Album, sYear and comments must all be non-null.
        /// </summary>
        public bool WriteTagID3v1(string Path, Tag LocalTag)
        {
            FileStream LocalFileStream;
            ASCIIEncoding ascii = new ASCIIEncoding();

            //Has tag?
            byte[] bytes;
            string HasTag = "";
            LocalFileStream = new FileStream(Path, FileMode.Open, FileAccess.ReadWrite);
            LocalFileStream.Position = LocalFileStream.Length - 128;
            bytes = new byte[3];
            LocalFileStream.Read(bytes, 0, 3);
            HasTag = ascii.GetString(bytes);

            // ToUpper also accepts a lowercase marker. An existing tag is cut off first, so the
            // new one takes its place instead of being added after it.
            if (HasTag.ToUpper() == "TAG")
            {
                LocalFileStream.SetLength(LocalFileStream.Length - 128);
            }

            // Moves to the new end, whether or not a tag was cut, so the tag is appended.
            LocalFileStream.Position = LocalFileStream.Length;

            //Write tag header
            LocalFileStream.Write(ascii.GetBytes("TAG"), 0, 3);

            // PadRight fills short text with spaces up to the field width; "Hello" becomes "Hello"
            // plus 25 spaces. Write copies only the first 30 bytes, so longer text is cut.
            // ASCIIEncoding turns each non-ASCII character into '?'.
            LocalFileStream.Write(ascii.GetBytes(LocalTag.Title.PadRight(30)), 0, 30);
            LocalFileStream.Write(ascii.GetBytes(LocalTag.AlbumArtist.PadRight(30)), 0, 30);
            LocalFileStream.Write(ascii.GetBytes(LocalTag.Album.PadRight(30)), 0, 30);
            // A year longer than 4 characters keeps only its first 4.
            LocalFileStream.Write(ascii.GetBytes(LocalTag.sYear.PadRight(4)), 0, 4);
            LocalFileStream.Write(ascii.GetBytes(LocalTag.comments.PadRight(30)), 0, 30);
            LocalFileStream.Write(ascii.GetBytes(" "), 0, 1);

            LocalFileStream.Flush();
            LocalFileStream.Close();
            
            return (true);
        }
      
        /// <summary>
        /// Reads the last 128 bytes of the file as an ID3v1 tag, so the file must be at least that
        /// long. If they start with "TAG" in any letter case, title, album artist, album, year and
        /// comments are filled; otherwise those fields stay null. Path and TagTypeID are set either
        /// way. The caller applies CompleteTag.
        /// </summary>
        private Tag ReadID3V1(string Path)
        {
            byte[] bytes;
            Tag LocalTag = new Tag();

            FileStream LocalFileStream = new FileStream(Path, FileMode.Open, FileAccess.Read);
            ASCIIEncoding ascii = new ASCIIEncoding();
            string HasTag = "";

            LocalTag.Path = Path;

            //Has tag?
            LocalFileStream.Position = LocalFileStream.Length - 128;

            bytes = new byte[3];
            LocalFileStream.Read(bytes, 0, 3);
            HasTag = ascii.GetString(bytes);

            // Each Read continues where the previous one ended: 30 + 30 + 30 + 4 + 30 bytes after
            // the marker, with track and genre not read. The strings keep their padding. For
            // example, title "Hi" padded with zero bytes comes back as "Hi" followed by 28 zero
            // characters.
            if (HasTag.ToUpper() == "TAG")
            {
                bytes = new byte[30];
                LocalFileStream.Read(bytes, 0, 30);
                LocalTag.Title = ascii.GetString(bytes);

                bytes = new byte[30];
                LocalFileStream.Read(bytes, 0, 30);
                LocalTag.AlbumArtist = ascii.GetString(bytes);

                bytes = new byte[30];
                LocalFileStream.Read(bytes, 0, 30);
                LocalTag.Album = ascii.GetString(bytes);

                bytes = new byte[4];
                LocalFileStream.Read(bytes, 0, 4);
                LocalTag.sYear = ascii.GetString(bytes);

                bytes = new byte[30];
                LocalFileStream.Read(bytes, 0, 30);
                LocalTag.comments = ascii.GetString(bytes);
            }

            LocalFileStream.Close();
            LocalTag.TagTypeID = "ID3V1";

            return (LocalTag);
        }

        /// <summary>
        /// Reads with the cover included.
        /// </summary>
        public Tag ReadTagID3v2(string Path)
        {
            return (ReadTagID3v2(Path, true));
        }

        /// <summary>
        /// Parses an ID3v2 tag byte by byte. It reads the 10-byte header, then frames made of a
        /// 4-byte ID, a 4-byte size and 2 flag bytes. It stops when the tag size is used up, when
        /// padding starts, or when a frame would run past the file. Only TIT2, TALB, TPE1, TPE2,
        /// TRCK and, when Full is true, APIC are decoded; every other frame is skipped by its size.
        /// Without an ID3v2 header, or when title, album artist or album is still null afterwards,
        /// the result comes from ReadID3V1 instead.
        /// </summary>
        public Tag ReadTagID3v2(string Path, bool Full)
        {
            byte[] bytes;
            Tag LocalTag = new Tag();

            FileStream LocalFileStream = new FileStream(Path, FileMode.Open, FileAccess.Read);
            string HasTag = "";

            Encoding enc;

            UTF8Encoding u8e = new UTF8Encoding();
            string WriteString = "";
            int WriteLength = 0;
            string FrameID = "";

            LocalTag.Path = Path;

            bytes = new byte[3];
            LocalFileStream.Read(bytes, 0, 3);
            HasTag = u8e.GetString(bytes);

            // A file that starts with anything else, or is shorter than 3 bytes, is read by
            // ReadID3V1.
            if (HasTag == "ID3")
            {
                //Version
                bytes = new byte[3];
                // Two version bytes and the flags byte, read only to move past them.
                LocalFileStream.Read(bytes, 0, 3);

                //Size (4 bytes)
                bytes = new byte[4];
                LocalFileStream.Read(bytes, 0, 4);

                // The tag size is read from the last three size bytes as a base-256 number;
                // bytes[0] is not used. For example, bytes 0, 0, 1, 4 give 260.
                long IdSizeLeft = (bytes[3] + bytes[2] * 256 + bytes[1] * 65536);
                // These checks keep the loop's end, IdSizeLeft + 10, within the file. For a
                // 1000-byte file, a claimed 5000 becomes 989 here. A claimed 995 passes this
                // check, but the next one lowers it to 990, so the loop ends exactly at the file's
                // end.
                if (IdSizeLeft > LocalFileStream.Length) {
                    IdSizeLeft = LocalFileStream.Length - 11;
                }
                if (IdSizeLeft + 10 > LocalFileStream.Length) {
                    IdSizeLeft = LocalFileStream.Length - 10;
                }

                // Position starts at 10, just after the header, so the loop covers the IdSizeLeft
                // bytes that follow it.
                while (LocalFileStream.Position < (IdSizeLeft + 10))
                {
                    //Type
                    bytes = new byte[4];
                    LocalFileStream.Read(bytes, 0, 4);
                    FrameID = u8e.GetString(bytes);

                    //Size
                    LocalFileStream.Read(bytes, 0, 4);
                    // The frame size is read the same way as the tag size, from bytes 1 to 3 in
                    // base 256, which is the form WriteTagID3v2 writes. The 4-byte buffer from the
                    // ID read is reused.
                    WriteLength = bytes[3] + bytes[2] * 256 + bytes[1] * 65536;

                    //Stop at padding or at a frame that runs past the end of the file
                    if (WriteLength < 1 || WriteLength > LocalFileStream.Length - LocalFileStream.Position - 2)
                    {
                        // The loop stops but keeps the values gathered so far. The 2 subtracted in
                        // the check are the flag bytes read next, so every frame body that is read
                        // lies inside the file.
                        break;
                    }

                    //Format
                    bytes = new byte[2];
                    LocalFileStream.Read(bytes, 0, 2);
                    int TextEncoding = 0;

                    // Characters outside this class are deleted from text values: anything that is
                    // not a word character, whitespace or listed punctuation. For example, a
                    // UTF-16 byte-order mark decoded as U+FEFF is removed, while letters of any
                    // script stay.
                    string strPattern = @"[^\w\s\.@~!@#\$%\^\&\*\(\)\-\=\+\[\]\\\;\'\:\""\,\/\<\>\?\`\{\}-]";

                    // ToUpper lets lowercase frame IDs match too.
                    switch (FrameID.ToUpper())
                    {
                        case "TIT2":
                            bytes = new byte[1];
                            LocalFileStream.Read(bytes, 0, 1);
                            // The first body byte selects the text encoding: 0 ASCII, 1 UTF-16
                            // via UnicodeEncoding, 2 big-endian UTF-16 without a byte-order mark,
                            // 3 UTF-8. Any other value falls back to ASCII.
                            TextEncoding = bytes[0];
                            switch (TextEncoding)
                            {
                                case 0:
                                    enc = new ASCIIEncoding();
                                    break;
                                case 1:
                                    enc = new UnicodeEncoding();
                                    break;
                                case 2:
                                    enc = new UnicodeEncoding(true, false);
                                    break;
                                case 3:
                                    enc = new UTF8Encoding();
                                    break;
                                default:
                                    enc = new ASCIIEncoding();
                                    break;
                            }
                            // The body length minus the encoding byte. A frame size of 1 gives an
                            // empty buffer and an empty string.
                            bytes = new byte[WriteLength - 1];
                            LocalFileStream.Read(bytes, 0, WriteLength - 1);
                            WriteString = enc.GetString(bytes);
                            // Zero characters such as terminators are removed before the pattern
                            // runs, then outer whitespace is trimmed. For example, encoding 0 with
                            // the bytes "Song" and one zero byte gives "Song".
                            WriteString = WriteString.Replace("\x00", "");
                            WriteString = Regex.Replace(WriteString, strPattern, "");
                            WriteString = WriteString.Trim();

                            LocalTag.Title = WriteString;
                            break;
                        case "TALB":
                            bytes = new byte[1];
                            LocalFileStream.Read(bytes, 0, 1);
                            TextEncoding = bytes[0];
                            switch (TextEncoding)
                            {
                                case 0:
                                    enc = new ASCIIEncoding();
                                    break;
                                case 1:
                                    enc = new UnicodeEncoding();
                                    break;
                                case 2:
                                    enc = new UnicodeEncoding(true, false);
                                    break;
                                case 3:
                                    enc = new UTF8Encoding();
                                    break;
                                default:
                                    enc = new ASCIIEncoding();
                                    break;
                            }

                            bytes = new byte[WriteLength - 1];
                            LocalFileStream.Read(bytes, 0, WriteLength - 1);
                            WriteString = enc.GetString(bytes);
                            // Same decoding as the title, with an extra trim before the zero
                            // characters are removed.
                            WriteString = WriteString.Trim();
                            WriteString = WriteString.Replace("\x00", "");
                            WriteString = Regex.Replace(WriteString, strPattern, "");
                            WriteString = WriteString.Trim();

                            LocalTag.Album = WriteString;
                            break;
                        case "TPE1":
                            bytes = new byte[1];
                            LocalFileStream.Read(bytes, 0, 1);
                            TextEncoding = bytes[0];
                            switch (TextEncoding)
                            {
                                case 0:
                                    enc = new ASCIIEncoding();
                                    break;
                                case 1:
                                    enc = new UnicodeEncoding();
                                    break;
                                case 2:
                                    enc = new UnicodeEncoding(true, false);
                                    break;
                                case 3:
                                    enc = new UTF8Encoding();
                                    break;
                                default:
                                    enc = new ASCIIEncoding();
                                    break;
                            }

                            bytes = new byte[WriteLength - 1];
                            LocalFileStream.Read(bytes, 0, WriteLength - 1);
                            WriteString = enc.GetString(bytes);
                            WriteString = WriteString.Replace("\x00", "");
                            WriteString = Regex.Replace(WriteString, strPattern, "");
                            WriteString = WriteString.Trim();

                            // TPE1 goes into AlbumArtist and TPE2 into Performer, the same frames
                            // WriteTagID3v2 writes them to.
                            LocalTag.AlbumArtist = WriteString;
                            break;
                        case "TPE2":
                            bytes = new byte[1];
                            LocalFileStream.Read(bytes, 0, 1);
                            TextEncoding = bytes[0];
                            switch (TextEncoding)
                            {
                                case 0:
                                    enc = new ASCIIEncoding();
                                    break;
                                case 1:
                                    enc = new UnicodeEncoding();
                                    break;
                                case 2:
                                    enc = new UnicodeEncoding(true, false);
                                    break;
                                case 3:
                                    enc = new UTF8Encoding();
                                    break;
                                default:
                                    enc = new ASCIIEncoding();
                                    break;
                            }

                            bytes = new byte[WriteLength - 1];
                            LocalFileStream.Read(bytes, 0, WriteLength - 1);
                            WriteString = enc.GetString(bytes);
                            WriteString = WriteString.Replace("\x00", "");
                            WriteString = Regex.Replace(WriteString, strPattern, "");
                            WriteString = WriteString.Trim();

                            LocalTag.Performer = WriteString;
                            break;
                        case "APIC":
                            if (Full)
                            {
                                // Pos counts body bytes consumed so far. It starts at 2 for the
                                // encoding byte and the first MIME byte already read below. After
                                // both loops it covers the encoding byte, the MIME string with its
                                // terminator, the picture type byte and the description with its
                                // terminator. For example, MIME "ab" and description "x" give 4 +
                                // 3 = 7. With encoding 1 or 2 (UTF-16) the description is read in
                                // 2-byte units up to a 2-byte zero, so "x" with its byte-order mark
                                // gives 4 + 7 = 11.
                                int Pos = 2;

                                bytes = new byte[1];
                                LocalFileStream.Read(bytes, 0, 1);
                                TextEncoding = bytes[0];
                                // Encodings 1 and 2 are UTF-16, so the description is scanned in
                                // 2-byte units. The MIME string is always read one byte at a time.
                                int Width = (TextEncoding == 1 || TextEncoding == 2) ? 2 : 1;

                                bytes = new byte[1];
                                LocalFileStream.Read(bytes, 0, 1);

                                // Each loop adds one per byte (in the description, Width per
                                // unit) read past the first, so the terminating zero is counted
                                // without a separate increment.
                                while (bytes[0] != 0)
                                {
                                    Pos += 1;
                                    bytes = new byte[1];
                                    LocalFileStream.Read(bytes, 0, 1);
                                }
                                // Accounts for the picture type byte read next, which is
                                // discarded.
                                Pos += 1;
                                bytes = new byte[1];
                                LocalFileStream.Read(bytes, 0, 1);
                                bytes = new byte[Width];
                                LocalFileStream.Read(bytes, 0, Width);

                                while (bytes[0] != 0 || bytes[Width - 1] != 0)
                                {
                                    Pos += Width;
                                    bytes = new byte[Width];
                                    LocalFileStream.Read(bytes, 0, Width);
                                }
                                // Accounts for the first description unit, which the loop itself
                                // does not count.
                                Pos += Width;
                                // The rest of the frame after Pos is the picture data. A frame
                                // with nothing left leaves CoverGraphic null. Data that is not a
                                // decodable image makes the Bitmap constructor throw out of this
                                // method.
                                if (WriteLength - Pos > 0)
                                {
                                    bytes = new byte[WriteLength - Pos];
                                    LocalFileStream.Read(bytes, 0, WriteLength - Pos);

                                    MemoryStream Bild = new MemoryStream(bytes);
                                    // A copy, as a Bitmap read from a stream needs that stream
                                    // open for as long as it lives.
                                    LocalTag.CoverGraphic = new Bitmap(new Bitmap(Bild));
                                    Bild.Close();
                                    Bild.Dispose();
                                }
                            }
                            else
                            {
                                //Skip size if we don't need it.
                                LocalFileStream.Position = LocalFileStream.Position + WriteLength;
                            }
                            break;
                        case "TRCK":
                            bytes = new byte[1];
                            LocalFileStream.Read(bytes, 0, 1);
                            TextEncoding = bytes[0];
                            switch (TextEncoding)
                            {
                                case 0:
                                    enc = new ASCIIEncoding();
                                    break;
                                case 1:
                                    enc = new UnicodeEncoding();
                                    break;
                                case 2:
                                    enc = new UnicodeEncoding(true, false);
                                    break;
                                case 3:
                                    enc = new UTF8Encoding();
                                    break;
                                default:
                                    enc = new ASCIIEncoding();
                                    break;
                            }

                            bytes = new byte[WriteLength - 1];
                            LocalFileStream.Read(bytes, 0, WriteLength - 1);
                            WriteString = enc.GetString(bytes);
                            // This value is trimmed before the pattern runs, not after. It is kept
                            // as written, so "3/12" stays "3/12".
                            WriteString = WriteString.Replace("\x00", "").Trim();
                            WriteString = Regex.Replace(WriteString, strPattern, "");

                            LocalTag.Track = WriteString;
                            break;
                        default:
                            // Position is already past the flag bytes, so adding the size lands on
                            // the next frame header.
                            LocalFileStream.Position = LocalFileStream.Position + WriteLength;
                            break;
                    }
                }

                LocalFileStream.Close();
                LocalTag.TagTypeID = "ID3V2";
            }
            else
            {
                LocalFileStream.Close();
                // Without an ID3v2 header, the whole result comes from the 128-byte tag at the
                // end.
                LocalTag = ReadID3V1(Path);
            }

            // Uses the TPE2 value when no TPE1 was found. For an ID3v1 result this copies null,
            // since ReadID3V1 never sets Performer.
            if (LocalTag.AlbumArtist == null)
            {
                LocalTag.AlbumArtist = LocalTag.Performer;
            }

            // If any of the three is still missing, everything parsed from ID3v2, including the
            // cover, is replaced by the ID3v1 values, and TagTypeID becomes "ID3V1". For example,
            // an ID3v2 tag with TIT2 and TPE1 but no TALB ends up read from the end of the file.
            // This read also runs when the values already came from ReadID3V1.
            if (((LocalTag.Title == null) || (LocalTag.AlbumArtist == null) || (LocalTag.Album == null)))
            {
                LocalTag = ReadID3V1(Path);
            }

            // CompleteTag fills track, year, genre and album artist, but Title and Album can still
            // be null here.
            LocalTag = CompleteTag(LocalTag);

            return (LocalTag);
        }

    }
}
