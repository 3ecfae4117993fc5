using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
namespace example
{
        // Does the part of Windows Installer that runs installer.Installer as a custom action:
        // "/name=value ..." installs and commits, "/u /name=value ..." uninstalls.
        public class Program
        {
            // The parameters that WriteConfig reads. The MSI passes each of them, empty where the
            // user set none.
            private static String[] parameters = new String[]{
                "allusers", "targetdir", "autostart", "trace", "url", "url2", "autoappearoffline",
                "officetrace", "officeprovider", "officepresence", "appname", "apppath", "appparams",
                "appautostart", "showintaskbar", "startminimized", "docking", "hotkey", "hotkeymod",
                "hotkeyaction", "video", "videoactive", "videoproxy", "notifications", "sounds", "lang"
            };

            public static int Main(String[] args)
            {
                installer.Installer installer = new installer.Installer();
                installer.Context = new InstallContext();
                foreach (String name in parameters) installer.Context.Parameters[name] = "";
                bool uninstall = false;
                foreach (String arg in args)
                {
                    int equals = arg.IndexOf('=');
                    if (arg == "/u") uninstall = true;
                    else if (arg.StartsWith("/") && equals > 1) installer.Context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                }

                // Every Windows has these keys. Mono's registry starts without them.
                Registry.CurrentUser.CreateSubKey("Software\\Classes").Close();
                if (installer.Context.Parameters["allusers"] == "1") Registry.LocalMachine.CreateSubKey("Software\\Classes").Close();

                Hashtable state = new Hashtable();
                try
                {
                    if (uninstall)
                    {
                        installer.Uninstall(state);
                    }
                    else
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    if (!uninstall) installer.Rollback(state);
                    return 1;
                }
                return 0;
            }
        }
}
