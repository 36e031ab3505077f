// Stand-in for the Windows Phone SDK's ISETool.exe and the emulator or device behind it. An
// installed app's isolated storage is the folder IsolatedStorage/<xd|de>/<product GUID>/ beside
// this program; ts, rs and dir work on that folder.
using System;
using System.Globalization;
using System.IO;

namespace ISETool
{
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (args.Length < 3)
                return fail("Usage: ISETool ts|rs|dir[:\"<path>\"] xd|de <product GUID> [<desktop path>]");
            String[] command = args[0].Split(new[] { ':' }, 2);
            if (args[1] != "xd" && args[1] != "de")
                return fail("Unknown device: " + args[1]);
            String storage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IsolatedStorage", args[1], args[2]);
            if (Directory.Exists(storage) == false)
                return fail("The application is not installed: " + args[2]);
            String desktop = args.Length > 3 ? args[3] : null;

            switch (command[0])
            {
                case "dir":
                    String folder = storage;
                    if (command.Length > 1)
                        folder = Path.Combine(storage, command[1].TrimStart('\\', '/').Replace('\\', '/'));
                    if (Directory.Exists(folder) == false)
                        return fail("No such folder: " + command[1]);
                    foreach (var directory in Directory.GetDirectories(folder))
                        Console.WriteLine("<DIR>          " + Path.GetFileName(directory));
                    foreach (var file in new DirectoryInfo(folder).GetFiles())
                        Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0,14:N0} {1}", file.Length, file.Name));
                    return 0;
                case "ts":
                    if (desktop == null || Directory.Exists(desktop) == false)
                        return fail("No such desktop folder: " + desktop);
                    String target = Path.Combine(desktop, "IsolatedStore");
                    if (Directory.Exists(target))
                        Directory.Delete(target, true);
                    copy(storage, target);
                    Console.WriteLine("Download Successful.");
                    return 0;
                case "rs":
                    if (desktop == null || Directory.Exists(desktop) == false)
                        return fail("No such desktop folder: " + desktop);
                    Directory.Delete(storage, true);
                    copy(desktop, storage);
                    Console.WriteLine("Upload Successful.");
                    return 0;
                default:
                    return fail("Unknown command: " + args[0]);
            }
        }

        private static void copy(String source, String target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var directory in Directory.GetDirectories(source))
                copy(directory, Path.Combine(target, Path.GetFileName(directory)));
        }

        private static int fail(String reason)
        {
            Console.WriteLine(reason);
            return 1;
        }
    }
}
