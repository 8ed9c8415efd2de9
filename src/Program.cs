/*
 * Starts a JAR file with a Java runtime found in a short list of candidate directories, and shows
 * an error dialog when the JAR or a usable runtime is missing. Main builds the candidate list,
 * lets the first argument add a preferred directory and the second override the JAR path, checks
 * that the JAR exists, then launches from the first candidate that has bin\javaw.exe. If no
 * candidate qualifies, ShowJavaNotInstalledMB shows the path it expected.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace GSP_Launcher
{
    class Program
    {
        static void Main(string[] args)
        {
            // The JAR defaults to the launcher's own directory, which is also used as the child's
            // working directory.
            string exeDirectory = AppContext.BaseDirectory;
            string jarPath = Path.Combine(exeDirectory, "GSP-Configurator.jar");

            List<string> validJavaPathList = new List<string>() { "C:\\Program Files\\OpenJDK\\jdk-8.0.342.07-hotspot", "C:\\Program Files (x86)\\OpenJDK\\jdk-8.0.342.07-hotspot" };

            if (args.Length > 0)
            {
                // Index 0 lets this directory win over both defaults, which are still tried if it
                // has no bin\javaw.exe.
                validJavaPathList.Insert(0, args[0]); // Добавляем C:\Program Files\Java\java-...
            }
            if (args.Length > 1)
            {
                jarPath = args[1]; // Чтобы устанавливать путь к JAR, при отладке
            }
            if (!File.Exists(jarPath))
            {
                MessageBox.Show($"Файл не найден:\n{jarPath}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The loop ends at the first start attempt, successful or not: if Process.Start
            // throws, the error is shown and the next candidate is not tried.
            foreach (string validJavaPath in validJavaPathList)
            {
                string javaExe = Path.Combine(validJavaPath, "bin", "javaw.exe");
                if (Directory.Exists(validJavaPath) && File.Exists(javaExe))
                {
                    try
                    {
                        // The quotes keep a JAR path with spaces as one argument; the launcher
                        // returns right after starting the process and does not wait for it.
                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = javaExe,
                            Arguments = $"-jar \"{jarPath}\"",
                            WorkingDirectory = exeDirectory,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };
                        Process.Start(psi);
                        return;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Ошибка при запуске Java:\n{ex.Message}");
                        MessageBox.Show($"Ошибка при запуске Java:\n{ex.Message}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }
            // With no arguments an empty string is passed, so the message falls back to the first
            // default directory.
            ShowJavaNotInstalledMB(args.Length > 0 ? args[0] : "");
        }

        private static void ShowJavaNotInstalledMB(string path)
        {
            MessageBox.Show($"Java 8u342 не установлена. Скачать Java можно по ссылке: http://vendor-downloads.example/po.html\n\nОжидаемый путь:\n{(path.Length > 0 ? path : "C:\\Program Files\\OpenJDK\\jdk-8.0.342.07-hotspot")}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Writes the same text as ShowJavaNotInstalledMB to standard output instead of a dialog.
        /// </summary>
        private static void ShowJavaNotInstalled(string path)
        {
            Console.WriteLine($"Java 8u342 не установлена. Скачать Java можно по ссылке: http://vendor-downloads.example/po.html\n\nОжидаемый путь:\n{(path.Length > 0 ? path : "C:\\Program Files\\OpenJDK\\jdk-8.0.342.07-hotspot")}");
        }
    }
}
