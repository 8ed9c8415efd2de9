/*
 * Tests a launcher assembly by calling its entry point with a Java folder and an archive path.
 * Each test then checks either the message box the launcher showed or the log written by a fake
 * javaw.exe script. Run captures and closes that box on a background thread so the entry point can
 * return, and Log waits for the script's output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class LauncherTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own random temporary
    /// folder.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    /// <summary>
    /// The archive is empty because the tests only need it to exist.
    /// </summary>
    string Jar() { string jar = Path.Combine(dir, "GSP-Configurator.jar"); File.WriteAllText(jar, ""); return jar; }

    // A Java folder whose javaw.exe writes its arguments and its folder to javaw.exe.log beside it.
    string Java(bool runnable)
    {
        string bin = Directory.CreateDirectory(Path.Combine(dir, "jdk", "bin")).FullName;
        // The script writes its arguments to its own path plus ".log", then appends its working
        // directory via pwd.
        File.WriteAllText(Path.Combine(bin, "javaw.exe"), "#!/bin/sh\necho \"$@\" > \"$0.log\"; pwd >> \"$0.log\"\n");
        // Without the executable bit, starting the script fails, which FailedStartIsReported
        // relies on.
        if (runnable) Process.Start("chmod", "+x " + Path.Combine(bin, "javaw.exe")).WaitForExit();
        return Path.Combine(dir, "jdk");
    }

    // Runs the launcher's entry point; returns the caption and text of the message box it showed, closing it, or null.
    static string Run(params string[] args)
    {
        string box = null;
        bool done = false;
        var closer = new Thread(() =>
        {
            // Polling stops once a box is captured or the entry point has returned.
            while (!done && box == null)
            {
                foreach (Form form in Application.OpenForms)
                {
                    box = form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    // Close must run on the form's UI thread.
                    form.Invoke((Action)form.Close);
                }
                Thread.Sleep(50);
            }
        });
        closer.Start();
        Assembly.Load("GSP_Launcher").EntryPoint.Invoke(null, new object[] { args });
        done = true;
        closer.Join();
        return box;
    }

    static string Log(string java)
    {
        string log = Path.Combine(java, "bin", "javaw.exe.log");
        // Waits up to 100 × 50 ms = 5 s, then 100 ms more so the pwd line is written too.
        for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(50);
        Thread.Sleep(100);
        return File.ReadAllText(log);
    }

    [Fact]
    public void LaunchesArchiveWithFirstJavaFolderInLauncherFolder()
    {
        string java = Java(true), jar = Jar();
        Assert.Null(Run(java, jar));
        Assert.Equal($"-jar {jar}\n{AppContext.BaseDirectory.TrimEnd('/')}\n", Log(java));
    }

    [Fact]
    public void MissingArchiveIsReportedBeforeJavaIsStarted()
    {
        string java = Java(true), jar = Path.Combine(dir, "none.jar");
        Assert.Equal($"Ошибка: Файл не найден:\n{jar}", Run(java, jar));
        // Gives a wrongly started script time to write its log before checking that it is absent.
        Thread.Sleep(300);
        Assert.False(File.Exists(Path.Combine(java, "bin", "javaw.exe.log")));
    }

    [Fact]
    public void NoJavaShowsExpectedFolder()
    {
        string empty = Directory.CreateDirectory(Path.Combine(dir, "empty")).FullName;
        Assert.EndsWith("Ожидаемый путь:\n" + empty, Run(empty, Jar()));
        string beside = Path.Combine(AppContext.BaseDirectory, "GSP-Configurator.jar");
        File.WriteAllText(beside, "");
        // The archive sits beside the launcher, so with no arguments only the missing default Java
        // folder is reported.
        try { Assert.EndsWith("Ожидаемый путь:\nC:\\Program Files\\OpenJDK\\jdk-8.0.342.07-hotspot", Run()); }
        finally { File.Delete(beside); }
    }

    [Fact]
    public void FailedStartIsReported()
    {
        Assert.StartsWith("Ошибка: Ошибка при запуске Java:\n", Run(Java(false), Jar()));
    }
}
