/*
 * Runs example.Program.Main with command-line style arguments against the live registry and a
 * fresh temporary directory, then reads keys and values back to check what install and uninstall
 * wrote or removed. The constructor deletes every key and value these tests look at under HKCU,
 * HKLM and the user key in Registry.Users, so each test starts from the same registry state, and
 * Dispose removes the directory. Run expects exit code 0, while the last test calls Main directly
 * to expect 1. All tests share machine-wide registry state, which is why they sit in one class
 * that xUnit runs serially.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
namespace installer.Tests
{
        // One class, so no two tests touch the registry at the same time.
        public class InstallerTests : IDisposable
        {
            /// <summary>
            /// Path of the Run key, used under HKCU, HKLM and under the user key in Registry.Users.
            /// </summary>
            private const String runPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
            /// <summary>
            /// Subkey name under Registry.Users that the all-users tests treat as another user's
            /// hive.
            /// </summary>
            private const String user = "S-1-5-21-1";
            /// <summary>
            /// xUnit builds a new instance per test, so each test gets its own randomly named
            /// directory.
            /// </summary>
            private String dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            private String targetdir;

            public InstallerTests()
            {
                Directory.CreateDirectory(dir);
                // The trailing backslash matters: the expected Run value dir + "\\myPBX.exe" is
                // this targetdir value with the file name appended.
                targetdir = "/targetdir=" + dir + "\\";
                foreach (RegistryKey root in new RegistryKey[]{Registry.CurrentUser, Registry.LocalMachine})
                {
                    // Passing false makes DeleteSubKeyTree skip keys that don't exist instead of
                    // throwing.
                    foreach (String handler in pelvovo.myPBXDial.myPBXDial.handlers) root.DeleteSubKeyTree("Software\\Classes\\" + handler, false);
                    root.DeleteSubKeyTree("Software\\pelvovo", false);
                    // CreateSubKey opens or creates Run so DeleteValue always has a key; false
                    // ignores a missing value.
                    root.CreateSubKey(runPath).DeleteValue("pelvovo myPBX", false);
                }
                // SettingsAreWrittenFromTheParameters checks this value, so it must not survive
                // from an earlier test.
                Registry.CurrentUser.CreateSubKey("Software\\IM Providers").DeleteValue("DefaultIMApp", false);
                Registry.Users.DeleteSubKeyTree(user, false);
            }

            public void Dispose()
            {
                Directory.Delete(dir, true);
            }

            /// <summary>
            /// Returns null both when the key is missing and when it lacks the named value; an
            /// empty name reads the key's default value.
            /// </summary>
            private static Object Value(RegistryKey root, String key, String name)
            {
                using (RegistryKey k = root.OpenSubKey(key)) return k == null ? null : k.GetValue(name);
            }

            /// <summary>
            /// Main returns 1 when install or uninstall throws, so this fails the test on any such
            /// exception.
            /// </summary>
            private static void Run(params String[] args)
            {
                Assert.Equal(0, example.Program.Main(args));
            }

            [Fact]
            public void HandlersOpenMyPBXDialForEachScheme()
            {
                // A leftover child key, used to check that install replaces the tel key whole
                // instead of writing into it.
                Registry.CurrentUser.CreateSubKey("Software\\Classes\\tel\\stale").Close();
                // Most tests pass officepresence=false; with it empty, the add-in test shows a
                // type library is made, and the last test shows that path failing when targetdir
                // has no myPBX.exe.
                Run("/targetdir=C:\\Program Files\\pelvovo\\myPBX\\", "/allusers=1", "/officepresence=false");
                // Pins both the scheme list and its order, which the loop below relies on.
                Assert.Equal(new String[]{"tel", "sip", "callto"}, pelvovo.myPBXDial.myPBXDial.handlers);
                foreach (RegistryKey root in new RegistryKey[]{Registry.CurrentUser, Registry.LocalMachine})
                {
                    foreach (String handler in pelvovo.myPBXDial.myPBXDial.handlers)
                    {
                        String key = "Software\\Classes\\" + handler;
                        Assert.Equal("URL:" + handler + " Protocol", Value(root, key, ""));
                        Assert.Equal("", Value(root, key, "URL Protocol"));
                        Assert.Equal("C:\\Program Files\\pelvovo\\myPBX\\myPBX.exe,0", Value(root, key + "\\DefaultIcon", ""));
                        Assert.Equal("\"C:\\Program Files\\pelvovo\\myPBX\\myPBXDial.exe\" \"%1\"", Value(root, key + "\\shell\\open\\command", ""));
                    }
                }
                Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\Classes\\tel\\stale"));
            }

            [Fact]
            public void SettingsAreWrittenFromTheParameters()
            {
                // Seeded so the test can check that "/sounds=maybe", neither true nor false,
                // leaves soundsEnabled absent rather than keeping the old value.
                Registry.CurrentUser.CreateSubKey("Software\\pelvovo\\myPBX").SetValue("soundsEnabled", 1);
                Run(targetdir, "/officepresence=false", "/trace=true", "/video=false", "/sounds=maybe",
                    "/url=https://pbx.test/a", "/url2=https://pbx.test/b", "/autoappearoffline=15",
                    "/docking=right", "/hotkeyaction=show", "/hotkey=0x41", "/officeprovider=myPBX", "/lang=de");
                String key = "Software\\pelvovo\\myPBX";
                Assert.Equal(0, Value(Registry.CurrentUser, key, "officePresence"));
                Assert.Equal(1, Value(Registry.CurrentUser, key, "traceEnabled"));
                Assert.Equal(0, Value(Registry.CurrentUser, key, "videoEnabled"));
                Assert.Null(Value(Registry.CurrentUser, key, "soundsEnabled"));
                Assert.Equal("https://pbx.test/a", Value(Registry.CurrentUser, key, "URL"));
                Assert.Equal("https://pbx.test/b", Value(Registry.CurrentUser, key, "secondaryURL"));
                // The string "15" is expected back as the integer 15, not as text.
                Assert.Equal(15, Value(Registry.CurrentUser, key, "autoAppearOffline"));
                Assert.Equal(2, Value(Registry.CurrentUser, key, "docking"));
                Assert.Equal(1, Value(Registry.CurrentUser, key, "HotKeyAction"));
                Assert.Equal(0, Value(Registry.CurrentUser, key, "HotKey"));
                Assert.Equal("de", Value(Registry.CurrentUser, key, "language"));
                Assert.Equal("myPBX", Value(Registry.CurrentUser, "Software\\IM Providers", "DefaultIMApp"));
                // Without allusers=1 nothing is written under HKLM.
                Assert.Null(Registry.LocalMachine.OpenSubKey(key));
            }

            [Fact]
            public void SettingsGoToLocalMachineOnlyForAllUsersOne()
            {
                // "true" is not "1", so this install is per-user, and autoappearoffline=true is
                // expected to be stored as 1.
                Run(targetdir, "/allusers=true", "/officepresence=false", "/autoappearoffline=true");
                Assert.Equal(1, Value(Registry.CurrentUser, "Software\\pelvovo\\myPBX", "autoAppearOffline"));
                Assert.Null(Registry.LocalMachine.OpenSubKey("Software\\pelvovo"));
                // A negative count such as -5 is expected to be stored as 0.
                Run(targetdir, "/allusers=1", "/officepresence=false", "/autoappearoffline=-5");
                Assert.Equal(0, Value(Registry.LocalMachine, "Software\\pelvovo\\myPBX", "autoAppearOffline"));
            }

            [Fact]
            public void NothingIsWrittenWhenEveryParameterIsEmpty()
            {
                // With no arguments every parameter stays at the empty string Main fills in, and
                // nothing should be written.
                Run();
                Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\pelvovo"));
                Assert.Null(Value(Registry.CurrentUser, runPath, "pelvovo myPBX"));
            }

            [Fact]
            public void AutostartSetsAndRemovesTheRunValue()
            {
                Run(targetdir, "/officepresence=false", "/autostart=true");
                Assert.Equal(dir + "\\myPBX.exe", Value(Registry.CurrentUser, runPath, "pelvovo myPBX"));
                // autostart=false must delete the value that the previous run wrote.
                Run(targetdir, "/officepresence=false", "/autostart=false");
                Assert.Null(Value(Registry.CurrentUser, runPath, "pelvovo myPBX"));
            }

            [Fact]
            public void AutostartForAllUsersRemovesEachUsersRunValue()
            {
                // A Run value in another user's hive, which an all-users autostart install is
                // expected to remove.
                Registry.Users.CreateSubKey(user + "\\" + runPath).SetValue("pelvovo myPBX", "old");
                Run(targetdir, "/allusers=1", "/officepresence=false", "/autostart=true");
                Assert.Equal(dir + "\\myPBX.exe", Value(Registry.LocalMachine, runPath, "pelvovo myPBX"));
                Assert.Null(Value(Registry.Users, user + "\\" + runPath, "pelvovo myPBX"));
            }

            [Fact]
            public void UninstallRemovesWhatInstallWrote()
            {
                Registry.Users.CreateSubKey(user + "\\" + runPath).SetValue("pelvovo myPBX", "old");
                // Per-user settings in another hive, which an all-users uninstall is expected to
                // delete.
                Registry.Users.CreateSubKey(user + "\\Software\\pelvovo\\myPBX").SetValue("URL", "old");
                Run(targetdir, "/allusers=1", "/officepresence=false", "/autostart=true", "/trace=true");
                Run("/u", targetdir, "/allusers=1");
                foreach (RegistryKey root in new RegistryKey[]{Registry.CurrentUser, Registry.LocalMachine})
                {
                    foreach (String handler in pelvovo.myPBXDial.myPBXDial.handlers) Assert.Null(root.OpenSubKey("Software\\Classes\\" + handler));
                }
                Assert.Null(Registry.LocalMachine.OpenSubKey("Software\\pelvovo"));
                Assert.Null(Value(Registry.LocalMachine, runPath, "pelvovo myPBX"));
                Assert.Null(Registry.Users.OpenSubKey(user + "\\Software\\pelvovo"));
                Assert.Null(Value(Registry.Users, user + "\\" + runPath, "pelvovo myPBX"));
            }

            [Fact]
            public void UninstallKeepsPelvovoWhileSomethingElseIsInIt()
            {
                Run(targetdir, "/officepresence=false", "/autostart=true", "/trace=true");
                // A sibling key under pelvovo; uninstall must delete only myPBX and keep the
                // pelvovo key.
                Registry.CurrentUser.CreateSubKey("Software\\pelvovo\\other").Close();
                Run("/u", targetdir);
                Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\pelvovo\\myPBX"));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey("Software\\pelvovo\\other"));
                Assert.Null(Value(Registry.CurrentUser, runPath, "pelvovo myPBX"));
            }

            [Fact]
            public void OfficePresenceRegistersTheAddInAndUninstallDeletesItsTypeLibrary()
            {
                // An empty myPBX.exe in targetdir is enough here for registration to succeed and
                // write myPBX.tlb beside it.
                File.WriteAllText(Path.Combine(dir, "myPBX.exe"), "");
                Run(targetdir, "/lang=de");
                Assert.Equal(1, Value(Registry.CurrentUser, "Software\\pelvovo\\myPBX", "officePresence"));
                Assert.Equal("de", Value(Registry.CurrentUser, "Software\\pelvovo\\myPBX", "language"));
                Assert.True(File.Exists(Path.Combine(dir, "myPBX.tlb")));
                Run("/u", targetdir);
                Assert.False(File.Exists(Path.Combine(dir, "myPBX.tlb")));
            }

            [Fact]
            public void FailedRegistrationFailsTheInstallAfterWritingTheLaterSettings()
            {
                // Main is called directly because Run would assert 0; without myPBX.exe in
                // targetdir the install fails, yet officePresence, language and the Run value are
                // still expected to be written.
                Assert.Equal(1, example.Program.Main(new String[]{targetdir, "/lang=de", "/autostart=true"}));
                Assert.Equal(1, Value(Registry.CurrentUser, "Software\\pelvovo\\myPBX", "officePresence"));
                Assert.Equal("de", Value(Registry.CurrentUser, "Software\\pelvovo\\myPBX", "language"));
                Assert.Equal(dir + "\\myPBX.exe", Value(Registry.CurrentUser, runPath, "pelvovo myPBX"));
            }
        }
}
