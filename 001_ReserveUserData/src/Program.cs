/*
 * Renames files or folders to a sibling with "_backup" appended, or renames them back, based on
 * command-line arguments. The first argument picks the mode and each later argument is a path. A
 * path starting with "<LocalAppData>" is expanded to the matching folder under AppData\Local for
 * every directory in C:\Users\. Errors are swallowed, so missing paths or failed moves are skipped
 * silently.
 */
using System;
using System.IO;

namespace ReserveUserData
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // At least a mode and one path are needed; otherwise only the usage text is shown.
            if (args.Length < 2)
            {
                System.Windows.Forms.MessageBox.Show("Usage : ReserveUserData.exe [backup|restore] <path to preserve>");
                return;
            }
            // ToLower makes the mode case-insensitive, so "Backup" and "BACKUP" both work.
            if (args[0].ToLower() == "backup")
            {
                for (int i = 1; i < args.Length; i++)
                {
                    BackupData(args[i]);
                }
            }
            else if (args[0].ToLower() == "restore")
            {
                for (int i = 1; i < args.Length; i++)
                {
                    RestoreData(args[i]);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Usage : ReserveUserData.exe [backup|restore] <path to preserve>");
            }
        }

        static void BackupData(string path)
        {
            // The check is case-sensitive, so "<localappdata>" is treated as a literal path.
            if (path.StartsWith("<LocalAppData>", StringComparison.CurrentCulture))
            {
                // 14 is the length of "<LocalAppData>". For example, "<LocalAppData>Foo\" becomes
                // "Foo\", then "\Foo", giving "C:\Users\x\AppData\Local\Foo".
                string local_pathend = path.Substring(14);
                if (local_pathend[0] != '\\')
                    local_pathend = '\\' + local_pathend;
                if (local_pathend.EndsWith("\\"))
                    local_pathend = local_pathend.Substring(0, local_pathend.Length - 1);
                string userspath = @"C:\Users\";
                // This catch only covers listing C:\Users\, because Backup catches its own errors
                // and one failing user does not stop the loop.
                try
                {
                    DirectoryInfo di = new DirectoryInfo(userspath);
                    DirectoryInfo[] users = di.GetDirectories();
                    foreach (DirectoryInfo user in users)
                    {
                        Backup(user.FullName + @"\AppData\Local" + local_pathend);
                    }
                }
                catch { }
            }
            else
            {
                Backup(path);
            }
        }

        static void Backup(string path)
        {
            try
            {
                // Files are checked before directories, and a path that does not exist does
                // nothing.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Move(path, path + "_backup");
                }
                else if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Move(path, path + "_backup");
                }
            }
            catch { }
        }

        static void RestoreData(string path)
        {
            if (path.StartsWith("<LocalAppData>", StringComparison.CurrentCulture))
            {
                string local_pathend = path.Substring(14);
                if (local_pathend[0] != '\\')
                    local_pathend = '\\' + local_pathend;
                if (local_pathend.EndsWith("\\"))
                    local_pathend = local_pathend.Substring(0, local_pathend.Length - 1);
                string userspath = @"C:\Users\";
                try
                {
                    DirectoryInfo di = new DirectoryInfo(userspath);
                    DirectoryInfo[] users = di.GetDirectories();
                    foreach (DirectoryInfo user in users)
                    {
                        Restore(user.FullName + @"\AppData\Local" + local_pathend);
                    }
                }
                catch { }
            }
            else
            {
                Restore(path);
            }
        }

        static void Restore(string path)
        {
            try
            {
                // If the original name already exists, Move throws, the catch ignores it, and both
                // copies stay in place.
                if (System.IO.File.Exists(path + "_backup"))
                {
                    System.IO.File.Move(path + "_backup", path);
                }
                else if (System.IO.Directory.Exists(path + "_backup"))
                {
                    System.IO.Directory.Move(path + "_backup", path);
                }
            }
            catch { }
        }
    }
}
