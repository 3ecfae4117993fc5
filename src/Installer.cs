/*
 * Reads MSI installer parameters and turns them into registry entries: URL protocol handlers,
 * application settings, an autostart entry and a COM type library registration run through regasm.
 * Commit writes the protocol handlers first and then the settings. Uninstall removes handlers and
 * settings and unregisters the type library. Setting "allusers" to "1" makes the settings and
 * autostart go to HKEY_LOCAL_MACHINE, adds machine-wide handlers, and clears matching per-user
 * entries under HKEY_USERS. Most registry errors are caught and ignored, so a partial write is
 * possible, while a failed regasm registration and a failed administrator check are raised to the
 * caller.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using pelvovo.myPBXDial;
namespace installer
{
        /// <summary>
        /// The RunInstaller attribute lets the install tooling find this class and call its
        /// Install, Commit, Rollback and Uninstall overrides.
        /// </summary>
        [System.ComponentModel.RunInstaller(true)]
        public class Installer : System.Configuration.Install.Installer
        {
            /// <summary>
            /// Holds designer-created components; Dispose releases them.
            /// </summary>
            private System.ComponentModel.IContainer components;
            /// <summary>
            /// Settings key, relative to HKEY_LOCAL_MACHINE, HKEY_CURRENT_USER or a user hive under
            /// HKEY_USERS.
            /// </summary>
            private String path = "Software\\pelvovo\\myPBX";
            /// <summary>
            /// Parent of the settings key. DeleteConfig removes it only when nothing else is left
            /// inside it.
            /// </summary>
            private String pelvovoPath = "Software\\pelvovo";
            /// <summary>
            /// Per-user and per-machine autostart key. The value "pelvovo myPBX" under it holds the
            /// path of the main executable.
            /// </summary>
            private String runPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

            public Installer()
            {
                InitializeComponent();
            }

            /// <summary>
            /// Registration happens at Commit, not Install, so the files under targetdir are
            /// already in place when the handler commands and regasm point at them.
            /// </summary>
            public override void Commit(IDictionary savedState)
            {
                base.Commit(savedState);
                // Handlers go first. WriteConfig can throw a deferred regasm failure at its very
                // end, and by then the handlers are already written.
                WriteProtocolHandlers();
                WriteConfig();
            }

            public override void Rollback(IDictionary savedState)
            {
                base.Rollback(savedState);
            }

            public override void Install(IDictionary stateSaver)
            {
                base.Install(stateSaver);
            }

            /// <summary>
            /// Cleanup runs in this order: handlers, settings, then type-library unregistration.
            /// The administrator check in RunRegAsm runs outside its try block, so it can still
            /// throw here during uninstall.
            /// </summary>
            public override void Uninstall(IDictionary savedState)
            {
                base.Uninstall(savedState);
                DeleteProtocolHandlers();
                DeleteConfig();
                RunRegAsm(false);
            }

            private bool AllUsers()
            {
                // ContainsKey is checked first. For any other value, or no value, the per-user
                // branch is used.
                return(Context.Parameters.ContainsKey("allusers") && Context.Parameters["allusers"] == "1");
            }

            /// <summary>
            /// Writes each handler under HKEY_CURRENT_USER\Software\Classes and, for all-users
            /// installs, also under HKEY_LOCAL_MACHINE\Software\Classes. Any error, such as a null
            /// key when a Classes key cannot be opened, ends the loop silently.
            /// </summary>
            private void WriteProtocolHandlers()
            {
                bool isAdmin = AllUsers();
                try
                {
                    RegistryKey rootWriteLM = null, rootWrite = Registry.CurrentUser.OpenSubKey("Software\\Classes", true);
                    if (isAdmin) rootWriteLM = Registry.LocalMachine.OpenSubKey("Software\\Classes", true);
                    // Existing handler trees are removed first, so subkeys left from an earlier
                    // install do not remain under the new entries.
                    DeleteProtocolHandlers();
                    foreach (String handler in pelvovo.myPBXDial.myPBXDial.handlers)
                    {
                        // WriteProtocolHandler catches its own errors, so one failed handler does
                        // not stop the ones after it.
                        WriteProtocolHandler(rootWrite, handler);
                        if (isAdmin) WriteProtocolHandler(rootWriteLM, handler);
                    }
                    rootWrite.Close();
                    if (isAdmin) rootWriteLM.Close();
                }
                catch(Exception) {}
            }

            /// <summary>
            /// Builds the usual shell layout for a URL scheme: the handler key, a DefaultIcon
            /// subkey and shell\open\command.
            /// </summary>
            private void WriteProtocolHandler(RegistryKey root, String handler)
            {
                try
                {
                    RegistryKey rootHandler = root.CreateSubKey(handler);
                    // The default value "URL:<handler> Protocol" together with the empty "URL
                    // Protocol" value marks the key as a URL protocol, not a file type.
                    rootHandler.SetValue("", "URL:" + handler + " Protocol");
                    rootHandler.SetValue("URL Protocol", "");
                    RegistryKey defaultIcon = rootHandler.CreateSubKey("DefaultIcon");
                    // TrimEnd removes trailing slashes so exactly one backslash joins the
                    // directory and the file name. For example, "C:\App\" becomes
                    // "C:\App\myPBX.exe,0", where ",0" selects the first icon in the executable.
                    defaultIcon.SetValue("", Context.Parameters["targetdir"].TrimEnd(new Char[]{'\\','/'}) + "\\myPBX.exe,0");
                    RegistryKey shell = rootHandler.CreateSubKey("shell");
                    RegistryKey open = shell.CreateSubKey("open");
                    RegistryKey command = open.CreateSubKey("command");
                    // The shell puts the full clicked URL in place of "%1". Both the executable
                    // path and the argument are quoted so that spaces survive. For example:
                    // "C:\App\myPBXDial.exe" "%1".
                    command.SetValue("", "\"" + Context.Parameters["targetdir"].TrimEnd(new Char[]{'\\','/'}) + "\\myPBXDial.exe\" \"%1\"");
                    // Subkeys are closed innermost first. If an exception is thrown earlier, the
                    // keys that were already opened are left for the catch to skip.
                    command.Close();
                    open.Close();
                    shell.Close();
                    defaultIcon.Close();
                    rootHandler.Close();
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Removes each handler's whole subtree from the same roots that WriteProtocolHandlers
            /// uses. The false argument means a handler that does not exist is not an error.
            /// </summary>
            private void DeleteProtocolHandlers()
            {
                bool isAdmin = AllUsers();
                try
                {
                    // These keys are not closed here and are released only when the process
                    // finalizes them.
                    RegistryKey rootWriteLM = null, rootWrite = Registry.CurrentUser.OpenSubKey("Software\\Classes", true);
                    if (isAdmin) rootWriteLM = Registry.LocalMachine.OpenSubKey("Software\\Classes", true);
                    foreach (String handler in pelvovo.myPBXDial.myPBXDial.handlers)
                    {
                        rootWrite.DeleteSubKeyTree(handler, false);
                        if (isAdmin) rootWriteLM.DeleteSubKeyTree(handler, false);
                    }
                }
                catch(Exception) {}
            }

            private void WriteConfig()
            {
                bool isAdmin = AllUsers();
                // Autostart also needs a non-empty targetdir, because the Run entry is built from
                // it.
                bool autostart = Context.Parameters["autostart"] == "true" && Context.Parameters["targetdir"] != "";
                // A regasm failure is kept here, not thrown at once, so that the remaining
                // settings and the autostart entry are still written.
                Exception registerFailure = null;

                // only write if there are any parameters form the msi

                if(
                    Context.Parameters["autostart"] != "" ||
                    Context.Parameters["trace"] != "" ||
                    Context.Parameters["url"] != "" ||
                    Context.Parameters["url2"] != "" ||
                    Context.Parameters["autoappearoffline"] != "" ||
                    Context.Parameters["officetrace"] != "" ||
                    Context.Parameters["officeprovider"] != "" ||
                    Context.Parameters["officepresence"] != "" ||

                    Context.Parameters["appname"] != "" ||
                    Context.Parameters["apppath"] != "" ||
                    Context.Parameters["appparams"] != "" ||
                    Context.Parameters["appautostart"] != "" ||

                    Context.Parameters["showintaskbar"] != "" ||
                    Context.Parameters["startminimized"] != "" ||
                    Context.Parameters["docking"] != "" ||
                    Context.Parameters["hotkey"] != "" ||
                    Context.Parameters["hotkeymod"] != "" ||
                    Context.Parameters["hotkeyaction"] != "" ||

                    Context.Parameters["video"] != "" ||
                    Context.Parameters["videoactive"] != "" ||
                    Context.Parameters["videoproxy"] != "" ||
                    Context.Parameters["notifications"] != "" ||
                    Context.Parameters["sounds"] != "" ||
                    Context.Parameters["lang"] != ""
                )
                {
                
                    // write reg entries

                    RegistryKey rootKey = isAdmin ? Registry.LocalMachine : Registry.CurrentUser;

                    /// app settings

                    try
                    {
                        // CreateSubKey opens the key if it exists or creates it. Any failure from
                        // here to Close skips all the settings that follow, with no error.
                        RegistryKey config = rootKey.CreateSubKey(path);

                        // office presence

                        if(Context.Parameters["officepresence"] == "false"){
                            // Only the exact string "false" turns presence off. An empty or
                            // missing value, or any other text, turns it on and triggers add-in
                            // registration.
                            config.SetValue("officePresence", 0);
                        }
                        else{
                            config.SetValue("officePresence", 1);

                            // register office addin. A failure is thrown once the remaining
                            // settings and autostart are written.

                            try{ RunRegAsm(true); }catch(Exception e){ registerFailure = e; }
                        }

                        // trace settings

                        if(Context.Parameters["trace"] == "true"){
                            // Most flags below follow one tri-state rule: "true" gives 1, "false"
                            // gives 0, and anything else deletes the value, so a later install can
                            // drop a setting that an earlier one wrote.
                            config.SetValue("traceEnabled", 1);
                        }
                        else if(Context.Parameters["trace"] == "false"){
                            config.SetValue("traceEnabled", 0);
                        }
                        else{
                            config.DeleteValue("traceEnabled", false);
                        }

                        if(Context.Parameters["officetrace"] == "true"){
                            config.SetValue("officeTraceEnabled", 1);
                        }
                        else if(Context.Parameters["officetrace"] == "false"){
                            config.SetValue("officeTraceEnabled", 0);
                        }
                        else{
                            config.DeleteValue("officeTraceEnabled", false);
                        }

                        // select the active provider if possible

                        if(Context.Parameters["officeprovider"] != null && Context.Parameters["officeprovider"].Length > 0){
                            // The default IM application is always written under
                            // HKEY_CURRENT_USER, even for all-users installs, and only when the
                            // parameter is non-empty.
                            RegistryKey imProviders = Registry.CurrentUser.CreateSubKey("Software\\IM Providers");
                            imProviders.SetValue("DefaultIMApp", Context.Parameters["officeprovider"]);
                            imProviders.Close();
                        }

                        // write apps

                        if(!String.IsNullOrWhiteSpace(Context.Parameters["url"])){
                            // URL strings count as present only when not null, empty or
                            // whitespace. A blank URL therefore removes any stored one.
                            config.SetValue("URL", Context.Parameters["url"]);
                        }
                        else{
                            config.DeleteValue("URL", false);
                        }

                        if(!String.IsNullOrWhiteSpace(Context.Parameters["url2"])){
                            config.SetValue("secondaryURL", Context.Parameters["url2"]);
                        }
                        else{
                            config.DeleteValue("secondaryURL", false);
                        }

                        // Accepts "true" or "false", or a number. For example, "15" stores 15,
                        // while "-3" or "abc" store 0, because a failed int.Parse leaves value at
                        // 0 and negative numbers are clamped.
                        if(Context.Parameters["autoappearoffline"] == "true"){
                            config.SetValue("autoAppearOffline", 1);
                        }
                        else if(Context.Parameters["autoappearoffline"] == "false"){
                            config.SetValue("autoAppearOffline", 0);
                        }
                        else if(!String.IsNullOrWhiteSpace(Context.Parameters["autoappearoffline"])){
                            int value = 0;
                            try{ value = int.Parse(Context.Parameters["autoappearoffline"]); }catch{}
                            config.SetValue("autoAppearOffline", value > 0 ? value : 0);
                        }
                        else{
                            config.DeleteValue("autoAppearOffline", false);
                        }

                        // Here, unlike the URL checks, only the exact empty string deletes the
                        // value. Whitespace is stored as it is.
                        if(Context.Parameters["appname"] != ""){
                            config.SetValue("ExternalApplicationName", Context.Parameters["appname"]);
                        }
                        else{
                            config.DeleteValue("ExternalApplicationName", false);
                        }

                        if(Context.Parameters["apppath"] != ""){
                            config.SetValue("ExternalApplicationPath", Context.Parameters["apppath"]);
                        }
                        else{
                            config.DeleteValue("ExternalApplicationPath", false);
                        }

                        if(Context.Parameters["appparams"] != ""){
                            config.SetValue("ExternalApplicationParameters", Context.Parameters["appparams"]);
                        }
                        else{
                            config.DeleteValue("ExternalApplicationParameters", false);
                        }

                        if(Context.Parameters["appautostart"] == "true"){
                            config.SetValue("ExternalApplicationAutostart", 1);
                        }
                        else if(Context.Parameters["appautostart"] == "false"){
                            config.SetValue("ExternalApplicationAutostart", 0);
                        }
                        else{
                            config.DeleteValue("ExternalApplicationAutostart", false);
                        }

                        // misc

                        if(Context.Parameters["showintaskbar"] == "true"){
                            config.SetValue("showInTaskbar", 1);
                        }
                        else if(Context.Parameters["showintaskbar"] == "false"){
                            config.SetValue("showInTaskbar", 0);
                        }
                        else{
                            config.DeleteValue("showInTaskbar", false);
                        }

                        if(Context.Parameters["startminimized"] == "true"){
                            config.SetValue("startMinimized", 1);
                        }
                        else if(Context.Parameters["startminimized"] == "false"){
                            config.SetValue("startMinimized", 0);
                        }
                        else{
                            config.DeleteValue("startMinimized", false);
                        }

                        // The docking names map to codes: "none" to 0, "left" to 1 and "right" to
                        // 2. Any other text deletes the value.
                        if(Context.Parameters["docking"] == "none"){
                            config.SetValue("docking", 0);
                        }
                        else if(Context.Parameters["docking"] == "left"){
                            config.SetValue("docking", 1);
                        }
                        else if(Context.Parameters["docking"] == "right"){
                            config.SetValue("docking", 2);
                        }
                        else{
                            config.DeleteValue("docking", false);
                        }

                        // Any non-blank text writes HotKey. For example, "65" stores 65, but "x"
                        // stores 0 and does not delete the value.
                        if(!String.IsNullOrWhiteSpace(Context.Parameters["hotkey"])){
                            int value = 0;
                            try{ value = int.Parse(Context.Parameters["hotkey"]); }catch{}
                            config.SetValue("HotKey", value);
                        }
                        else{
                            config.DeleteValue("HotKey", false);
                        }

                        if(!String.IsNullOrWhiteSpace(Context.Parameters["hotkeymod"])){
                            int value = 0;
                            try{ value = int.Parse(Context.Parameters["hotkeymod"]); }catch{}
                            config.SetValue("HotKeyMod", value);
                        }
                        else{
                            config.DeleteValue("HotKeyMod", false);
                        }

                        // "copy" maps to 0 and "show" maps to 1. Any other text deletes
                        // HotKeyAction.
                        if(Context.Parameters["hotkeyaction"] == "copy"){
                            config.SetValue("HotKeyAction", 0);
                        }
                        else if(Context.Parameters["hotkeyaction"] == "show"){
                            config.SetValue("HotKeyAction", 1);
                        }
                        else{
                            config.DeleteValue("HotKeyAction", false);
                        }

                        if(Context.Parameters["video"] == "true"){
                            config.SetValue("videoEnabled", 1);
                        }
                        else if(Context.Parameters["video"] == "false"){
                            config.SetValue("videoEnabled", 0);
                        }
                        else{
                            config.DeleteValue("videoEnabled", false);
                        }

                        if(Context.Parameters["videoactive"] == "true"){
                            config.SetValue("videoDefaultActive", 1);
                        }
                        else if(Context.Parameters["videoactive"] == "false"){
                            config.SetValue("videoDefaultActive", 0);
                        }
                        else{
                            config.DeleteValue("videoDefaultActive", false);
                        }

                        if(!String.IsNullOrWhiteSpace(Context.Parameters["videoproxy"])){
                            config.SetValue("videoProxy", Context.Parameters["videoproxy"]);
                        }
                        else{
                            config.DeleteValue("videoProxy", false);
                        }

                        if(Context.Parameters["notifications"] == "true"){
                            config.SetValue("notificationsEnabled", 1);
                        }
                        else if(Context.Parameters["notifications"] == "false"){
                            config.SetValue("notificationsEnabled", 0);
                        }
                        else{
                            config.DeleteValue("notificationsEnabled", false);
                        }
    
                        if(Context.Parameters["sounds"] == "true"){
                            config.SetValue("soundsEnabled", 1);
                        }
                        else if(Context.Parameters["sounds"] == "false"){
                            config.SetValue("soundsEnabled", 0);
                        }
                        else{
                            config.DeleteValue("soundsEnabled", false);
                        }

                        // The language string is stored without any check of its content.
                        if(Context.Parameters["lang"] != ""){
                            config.SetValue("language", Context.Parameters["lang"]);
                        }
                        else{
                            config.DeleteValue("language", false);
                        }

                        // Not reached if any earlier setting throws, so the key may stay open.
                        config.Close();
                    }
                    catch{}


                    /// autostart

                    try
                    {
                        // The value name "pelvovo myPBX" must match the one that DeleteConfig
                        // removes.
                        RegistryKey run = rootKey.CreateSubKey(runPath);

                        // If autostart is not requested, any existing entry is removed, so
                        // switching the option off on reinstall takes effect.
                        if(autostart)
                        {
                            // This local path hides the path field inside this block and holds the
                            // full path of the main executable, for example "C:\App\myPBX.exe".
                            string path = Context.Parameters["targetdir"].TrimEnd(new Char[]{'\\','/'}) + "\\myPBX.exe";
                            run.SetValue("pelvovo myPBX", path);
                        }
                        else{
                            run.DeleteValue("pelvovo myPBX", false);
                        }
                        
                        run.Close();
                    }
                    catch{}

                    /// autostart for other users

                    if(isAdmin)
                    {
                        // For all-users installs with autostart, the entry now sits under
                        // HKEY_LOCAL_MACHINE. This block removes the same value from each user
                        // hive's Run key.
                        if(autostart)
                        {
                            RegistryKey users = Registry.Users;
                            try
                            {
                                // HKEY_USERS lists one subkey per loaded hive. Each is handled on
                                // its own, so one failure does not stop the others.
                                string[] subKeyNames = users.GetSubKeyNames();
                                if(subKeyNames != null)
                                {
                                    for(int i = 0 ; i != subKeyNames.Length ; i++)
                                    {
                                        string userKeyName = subKeyNames[i];
                                        // Builds a path relative to HKEY_USERS, for example
                                        // "<hive>\Software\Microsoft\Windows\CurrentVersion\Run".
                                        string userPath = userKeyName + "\\" + runPath;
                                        try
                                        {
                                            RegistryKey userRun = users.OpenSubKey(userPath, true);
                                            // A user with no entry is skipped. Subkeys without a
                                            // Run key make OpenSubKey return null, which lands in
                                            // the per-user catch, and the loop moves on to the
                                            // next user.
                                            userRun.DeleteValue("pelvovo myPBX", false);
                                            userRun.Close();
                                        }
                                        catch{}
                                    }
                                }
                            }
                            catch{}
                        }
                    }
                    // The stored regasm exception is raised only after all registry work has been
                    // attempted, so Commit still fails when add-in registration fails.
                    if(registerFailure != null) throw registerFailure;
                }
            }

            /// <summary>
            /// Reverses WriteConfig for the current user or the machine and, for all-users
            /// installs, also for every user hive under HKEY_USERS. Each step is in its own try, so
            /// one failure does not stop the rest.
            /// </summary>
            private void DeleteConfig()
            {
                // Repeats the AllUsers check inline.
                bool isAdmin = Context.Parameters.ContainsKey("allusers") && Context.Parameters["allusers"] == "1";
                RegistryKey rootKey = isAdmin ? Registry.LocalMachine : Registry.CurrentUser;

                try
                {
                    // Removes the whole settings tree. The false argument ignores a tree that is
                    // already gone.
                    rootKey.DeleteSubKeyTree(path, false);
                }
                catch{}

                try
                {
                    RegistryKey pelvovoKey = rootKey.OpenSubKey(pelvovoPath);
                    if(pelvovoKey != null){
                        // The parent key is deleted only when it has no subkeys and no values. For
                        // example, one remaining subkey gives a count of 1, and the key is kept.
                        int count = pelvovoKey.SubKeyCount + pelvovoKey.ValueCount;
                        pelvovoKey.Close();
                        if(count == 0){
                            // Called without the throwOnMissing flag, so a key removed in the
                            // meantime throws, and the surrounding catch ignores it.
                            rootKey.DeleteSubKeyTree(pelvovoPath);
                        }
                    }
                }
                catch{}

                try
                {
                    // When the Run key cannot be opened, run is null, and the resulting exception
                    // is swallowed.
                    RegistryKey run = rootKey.OpenSubKey(runPath, true);
                    run.DeleteValue("pelvovo myPBX", false);
                    run.Close();
                }
                catch{}

                if(isAdmin)
                {
                    RegistryKey users = Registry.Users;
                    try
                    {
                        string[] subKeyNames = users.GetSubKeyNames();
                        if(subKeyNames != null)
                        {
                            for(int i = 0 ; i != subKeyNames.Length ; i++)
                            {
                                string userKeyName = subKeyNames[i];
                                try
                                {
                                    // The same three cleanup steps as above are applied inside
                                    // each user hive, with paths built relative to HKEY_USERS.
                                    users.DeleteSubKeyTree(userKeyName + "\\" + path, false);
                                }
                                catch{}

                                try
                                {
                                    RegistryKey pelvovoKey = users.OpenSubKey(userKeyName + "\\" + pelvovoPath);
                                    if(pelvovoKey != null){
                                        int count = pelvovoKey.SubKeyCount + pelvovoKey.ValueCount;
                                        pelvovoKey.Close();
                                        if(count == 0){
                                            users.DeleteSubKeyTree(userKeyName + "\\" + pelvovoPath);
                                        }
                                    }
                                }
                                catch{}

                                try
                                {
                                    RegistryKey run = users.OpenSubKey(userKeyName + "\\" + runPath, true);
                                    run.DeleteValue("pelvovo myPBX", false);
                                    run.Close();
                                }
                                catch{}
                            }
                        }
                    }
                    catch{}
                }
            }

            /// <summary>
            /// Runs the framework's regasm on the main executable with /tlb so that its type
            /// library is registered or unregistered. Registration failures are thrown, while
            /// unregistration failures are ignored.
            /// </summary>
            private void RunRegAsm(bool register)
            {
                // The administrator check applies only to all-users installs and runs before the
                // try block, so it throws for both registration and unregistration.
                if(Context.Parameters.ContainsKey("allusers") && Context.Parameters["allusers"] == "1")
                {
                    // regasm does not work if we are not adminsitrators.
                    AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                    // The role check uses the identity of the running installer process. Registry
                    // writes to HKEY_LOCAL_MACHINE need this identity to be an administrator.
                    WindowsIdentity currentWinIdentity = WindowsIdentity.GetCurrent();
                    WindowsPrincipal currentWinPrincipal = new WindowsPrincipal(currentWinIdentity);
                    if (!currentWinPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        throw new Exception("You have to launch the setup as Administrator, if you install it for all users!");
                    }
                }

                // find path of regasm and COM.

                string regasm = RuntimeEnvironment.GetRuntimeDirectory() + "regasm.exe";

                // Shared prefix for the executable and its type library. For example, "C:\App\"
                // gives "C:\App\myPBX.", then "...exe" and "...tlb".
                string installDir = Context.Parameters["targetdir"].TrimEnd(new Char[]{'\\','/'}) + "\\myPBX.";
                string comPath = installDir + "exe";
                string comTlbPath = installDir + "tlb";

                // For "platform" set to "64", the 32-bit framework folder is swapped for the
                // 64-bit one in both letter cases. For example,
                // "...\Framework\<version>\regasm.exe" becomes
                // "...\Framework64\<version>\regasm.exe".
                if(Context.Parameters.ContainsKey("platform") && Context.Parameters["platform"] == "64"){
                    // I assume 64 installer on 64bit windows.
                    regasm = regasm.Replace("\\Framework\\", "\\Framework64\\").Replace("\\framework\\", "\\framework64\\");
                }

                // Produces, for example, "\"C:\App\myPBX.exe\" /tlb /register". /tlb makes regasm
                // export or use the type library.
                string arguments = "\"" + comPath +  "\" /tlb ";

                if(register){
                    arguments += "/register";
                }
                else{
                    arguments += "/unregister";
                }

                // run the registration.

                try
                {
                    // WaitForExit blocks until regasm finishes, so the exit code read next is
                    // final.
                    Process process = Process.Start(regasm, arguments);
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    process.Close();
                    // A non-zero exit code is an error only when registering. On unregistration it
                    // is ignored, and cleanup continues.
                    if (exitCode != 0)
                    {
                        if(register){
                            throw new Exception("Couldn't un-/register tlb file with reg asm '" + regasm + "'\r\n'" + arguments);
                        }
                    }
                    // delete the tbl file after unregestering, since we don't need it anymore
                    if(!register && File.Exists(comTlbPath)){
                        // The .tlb file is deleted only after unregistration and only if it
                        // exists. Registration leaves it in place.
                        File.Delete(comTlbPath);
                    }
                }
                catch(System.Exception e)
                {
                    // Exceptions from starting regasm, waiting on it or deleting the file are
                    // passed on only when registering.
                    if(register){
                        throw e;
                    }
                }
            }

            #region Component Designer generated code

            /// <summary> 
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose( bool disposing )
            {
                // Managed components are released only on an explicit Dispose, not from a
                // finalizer. The base class always runs afterward.
                if( disposing )
                {
                    if (components != null) 
                    {
                        components.Dispose();
                    }
                }
                base.Dispose( disposing );
            }


            /// <summary> 
            /// Required method for Designer support - do not modify 
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                this.components = new System.ComponentModel.Container();
            }

            #endregion
        }
}
