using System;
using System.IO;
using bravevex;

/// <summary>
/// Renders a diff with "Index:" blocks as one HTML page and records what it did in a text log.
/// </summary>
class example
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: example.exe <diff file> <output html> <log folder>");
            return 2;
        }
        Directory.CreateDirectory(args[2]);
        AppLog log = new AppLog("example", args[2]);

        patch diff = new patch();
        diff.path = args[0];
        File.WriteAllText(args[1], diff.html);

        log.message("Rendered " + args[0] + " into " + args[1] + ", files: " + diff.count, AppLog.message_types.MT_INFO);
        Console.WriteLine("page: " + args[1] + ", log: " + log.FilePath);
        return 0;
    }
}
