/*
 * Reads the tag of the file named by the first argument through Taglib.Main and prints its fields.
 * For an .mp3 file it also prints what the ID3v2 reader returns, so the two readings can be
 * compared.
 */
using System;

// Prints the tag of the audio file named on the command line.
class Program
{
    static void Print(string Heading, Taglib.Main.Tag LocalTag)
    {
        Console.WriteLine(Heading);
        Console.WriteLine("  Title:        " + LocalTag.Title);
        Console.WriteLine("  Album artist: " + LocalTag.AlbumArtist);
        Console.WriteLine("  Performer:    " + LocalTag.Performer);
        Console.WriteLine("  Album:        " + LocalTag.Album);
        Console.WriteLine("  Year:         " + LocalTag.sYear);
        Console.WriteLine("  Track:        " + LocalTag.Track);
        Console.WriteLine("  Genre:        " + LocalTag.Genre);
        // The cover is printed only when the tag has one, because CoverGraphic is null otherwise.
        if (LocalTag.CoverGraphic != null)
        {
            Console.WriteLine("  Cover:        " + LocalTag.CoverGraphic.Width + "x" + LocalTag.CoverGraphic.Height);
        }
    }

    static void Main(string[] args)
    {
        Taglib.Main Library = new Taglib.Main();
        // Run with no argument, this index throws IndexOutOfRangeException.
        string Path = args[0];

        Print("ReadTag:", Library.ReadTag(Path));
        // Lower-casing the extension lets ".MP3" match as well.
        if (System.IO.Path.GetExtension(Path).ToLower() == ".mp3")
        {
            Print("ReadTagID3v2:", Library.ReadTagID3v2(Path));
        }
    }
}
