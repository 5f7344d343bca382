/*
 * Builds a crash report and hands it to an external uploader. Install hooks the app-domain events,
 * starts a shared text dump with the build string and the start time, and replaces Console.Out and
 * Console.Error with ring-buffered writers that keep recent output while still forwarding it.
 * While the game runs, every first-chance exception appends its message chain and stack to that
 * dump under a lock. On an unhandled exception, or on exit with a negative exit code, the handler
 * takes the dump and adds the console history, exception details, level state and CrashHandler's
 * report. It writes the result through the game's file storage, adds a Mono state dump off Windows
 * or minidumps and save files on Windows, then launches the uploader with the list of files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Contracts;
using Effects;
using Entities;
using Interop2;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Protocols;
using Rendering;
using Statistics;
using Support;

namespace Discord
{
    public static class CrashDumper
    {
        /// <summary>
        /// Lock held while text is appended to a dump. Both handlers first test Monitor.IsEntered
        /// on it, so an exception thrown on the thread that already holds it (for example while
        /// formatting a stack) returns at once instead of recursing into the handlers.
        /// </summary>
        static object locker = new object();
        /// <summary>
        /// Shared report text. The unhandled-exception handler swaps it to null to take ownership;
        /// after that, any thread that enters TrackException sees null and sleeps forever, so
        /// nothing more is added to the report being written.
        /// </summary>
        private static StringBuilder m_Dump = new StringBuilder();
        /// <summary>
        /// Created at type initialisation around the original console writers, so output still
        /// reaches the real streams after Install swaps them in.
        /// </summary>
        private static BufferedConsoleWriter m_ConsoleOut = new BufferedConsoleWriter(Console.Out);
        private static BufferedConsoleWriter m_ConsoleError = new BufferedConsoleWriter(Console.Error);

        /// <summary>
        /// Expected to run once at startup: each call subscribes all three handlers again and
        /// appends another build/time header to the dump.
        /// </summary>
        public static void Install()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

            // FirstChanceException fires for every thrown exception, including ones that are later
            // caught, so the dump keeps a history of everything thrown before the crash.
            AppDomain.CurrentDomain.FirstChanceException += TrackException;

            m_Dump.Append("Build: ");
            m_Dump.Append(GameVersion.BuildVersionString());
            m_Dump.AppendLine();
            m_Dump.AppendLine();
            m_Dump.AppendLine(DateTime.Now.ToString());


            Console.SetOut(m_ConsoleOut);
            Console.SetError(m_ConsoleError);
        }

        /// <summary>
        /// Appends each exception in the InnerException chain, message first and then its formatted
        /// stack, to the shared dump.
        /// </summary>
        private static void TrackException(object sender, FirstChanceExceptionEventArgs firstChanceExceptionEventArgs)
        {
            // Same-thread re-entry: an exception raised while this thread already holds the lock
            // would otherwise loop back here.
            if (Monitor.IsEntered(locker))
                return;

            // Null means the crash handler has already taken the dump; the thread parks for good
            // rather than touch it.
            if (m_Dump == null) Thread.Sleep(-1);
            var exception = firstChanceExceptionEventArgs.Exception;
            while (exception != null)
            {
                // The field is read into a local so the null test and the appends use the same
                // builder even if the crash handler swaps the field meanwhile.
                var dump = m_Dump;
                if(dump == null) Thread.Sleep(-1);

                lock (locker)
                {
                    dump.AppendLine(exception.Message);
                    StackTraceWriter.AppendStackTrace(dump, false, new StackTrace(exception));
                    exception = exception.InnerException;
                }
            }
        }

        /// <summary>
        /// A negative exit code is treated as a crash. The full handler runs with a null exception
        /// object, so the report gets no exception section but still includes console history,
        /// level state and dumps.
        /// </summary>
        public static void OnProcessExit(object sender, EventArgs args)
        {
            if (Environment.ExitCode < 0)
                OnUnhandledException(sender, new UnhandledExceptionEventArgs(null, true));
        }

        /// <summary>
        /// TextWriter that copies every write into a fixed ring buffer of recent text and forwards
        /// it to the wrapped writer on chained tasks, in the order the slots were reserved.
        /// </summary>
        private class BufferedConsoleWriter : TextWriter
        {
            /// <summary>
            /// 5 * 1024 * 1024 = 5,242,880 chars of history; older text is overwritten once the
            /// position wraps.
            /// </summary>
            private char[] m_Buffered = new char[5 * 1024 * 1024];
            private TextWriter m_Writer;
            private int m_WritePos;
            /// <summary>
            /// End of the text already forwarded to the wrapped writer; each continuation waits
            /// until this reaches the start of its own slice.
            /// </summary>
            private int m_WriteLatestPos;
            /// <summary>
            /// Set on the first wrap, telling AppendTo that the text after the current position is
            /// older output that still counts.
            /// </summary>
            private bool m_Rewritten;
            private Task m_Pending = Task.CompletedTask;

            public BufferedConsoleWriter(TextWriter writer)
            {
                m_Writer = writer;
            }

            public override Encoding Encoding => Encoding.Default;

            private char[] _singleCharacter = new char[1];
            /// <summary>
            /// Single characters go through the array overload so they take the same reservation
            /// and forwarding path.
            /// </summary>
            public override void Write(char value)
            {
                _singleCharacter[0] = value;
                Write(_singleCharacter, 0, 1);
            }

            public override void Write(char[] buffer, int index, int count)
            {
                // Interlocked.Add reserves the slice [finalValue - count, finalValue) atomically,
                // so concurrent writers never copy into the same chars. Example: position 100 and
                // count 20 give finalValue 120, and the copy fills 100..119.
                var finalValue = Interlocked.Add(ref m_WritePos, count);

                // The reservation ran past the end. Example with length L: position L-5 and count
                // 10 give L+5, the position is reset to 0, and the new reservation gives 10, so
                // the copy fills 0..9.
                if (finalValue >= m_Buffered.Length)
                {
                    lock (this)
                    {
                        // Only a thread whose reservation is still the latest resets the position;
                        // if another writer has already moved it on, this thread only reserves
                        // again.
                        if (m_WritePos >= finalValue)
                        {
                            m_WritePos = 0;
                            m_Rewritten = true;
                        }
                    }

                    finalValue = Interlocked.Add(ref m_WritePos, count);
                }

                Array.Copy(buffer, index, m_Buffered, finalValue - count, count);

                // Each write runs after the one before it (the console's writer takes one call at
                // a time): a burst of writes would otherwise fill the thread pool with tasks
                // waiting for an earlier one that gets no thread.
                m_Pending = m_Pending.ContinueWith(_ =>
                {
                    // Start of this slice in the ring; the spin below holds the forward back until
                    // all earlier text has gone out.
                    var realWrite = finalValue - count;

                    while (m_WriteLatestPos < realWrite)
                        Thread.Yield();

                    // Locking the wrapped writer serialises forwarding, and the shared counter
                    // moves past this slice before the chars are written.
                    lock (m_Writer)
                    {
                        m_WriteLatestPos = m_WriteLatestPos + count;
                        m_Writer.Write(m_Buffered, realWrite, count);
                    }
                });
            }

            /// <summary>
            /// Copies the history oldest first. After a wrap, the tail from the current position to
            /// the end is older than the head. Example: length 10, position 3 and wrapped give
            /// chars 3..9 and then 0..2.
            /// </summary>
            public void AppendTo(StringBuilder stringBuilder)
            {
                var lastIndex = m_WritePos;
                if (m_Rewritten)
                {
                    stringBuilder.Append(m_Buffered, lastIndex, m_Buffered.Length - lastIndex);
                }

                stringBuilder.Append(m_Buffered, 0, lastIndex);
            }
        }


        /// <summary>
        /// Builds and writes the crash report, writes the extra dumps and starts the upload, all
        /// while holding the lock.
        /// </summary>
        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Monitor.IsEntered(locker))
                return;

            if (m_Dump == null) Thread.Sleep(-1);
            // CompareExchange swaps the field to null and returns the previous builder, so this
            // thread owns it and tracking threads stop at the null check.
            var sb = Interlocked.CompareExchange(ref m_Dump, null, m_Dump);
            if (sb == null) Thread.Sleep(-1);
            var storage = GameApp.FileStorage;
            lock (locker)
            {
                var storageDeviceType = typeof(StorageDevice);
                // Reads a private static field of StorageDevice by reflection. If it is missing or
                // null, the temp directory is used instead. These folder paths only go into the
                // file list sent to the uploader; the text report itself is written through
                // GameApp.FileStorage under a relative name.
                var storageRoot = (string)storageDeviceType.GetField("storageRoot", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);

                if (storageRoot == null)
                {
                    storageRoot = Path.GetTempPath() + @"\";
                }
                else
                {
                    storageRoot = storageRoot + @"\" + "GameState" + @"\" + "AllPlayers" + @"\";
                }

                List<String> files = new List<string>();

                // Local time down to the minute (day_month_year__hour_minute), so two crashes in
                // the same minute get the same file names.
                var dumpID = "crash_" + DateTime.Now.ToString("dd_MM_yyyy__HH_mm");
                sb.Append(e.ToString());
                sb.AppendLine();
                sb.AppendLine("Stdout:");
                m_ConsoleOut.AppendTo(sb);
                sb.AppendLine("Stderr:");
                m_ConsoleError.AppendTo(sb);
                sb.AppendLine("State:");

                // ExceptionObject is null when the handler is called from OnProcessExit, which
                // skips the whole block below.
                var exception = (Exception) e.ExceptionObject;
                if (exception != null)
                {
                    var exceptionText = exception.ToString();
                    // On Windows an IO failure also shows a modal message box, which blocks this
                    // thread, still holding the lock, until the user closes it.
                    if (exception is IOException && Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        MessageBoxA(IntPtr.Zero, "File access failed with \"" + exceptionText + "\" please fix and restart the game!", "Access Denied", 48u);
                    }

                    // A graphics out-of-memory failure loads the saved settings and sets quality
                    // to 0 and windowmode to 1. Any failure there is swallowed so the report is
                    // still written.
                    if (exceptionText.Contains("SharpDXException") && exceptionText.Contains("E_OUTOFMEMORY"))
                    {
                        try
                        {
                            var settings = new SavedSettings();
                            settings.Load();
                            settings.SetInt("quality", 0);
                            settings.SetInt("windowmode", 1);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // For a removed graphics device, the native device is read from a private
                    // field of the current GraphicsDevice, and the reason it reports is added to
                    // the report.
                    if (exceptionText.Contains("SharpDXException") && exceptionText.Contains("DXGI_ERROR_DEVICE_REMOVED"))
                    {
                        var device = typeof(GraphicsDevice).GetField("_d3dDevice", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameContext.GetCurrent().GetGraphicsDevice());
                        var reason = device.GetType().GetMethod("GetDeviceRemovedReason", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(device, null);
                        sb.AppendLine($"DeviceRemovedReason: {reason}");
                    }
                    else if (exceptionText.Contains("SharpDXException") && exceptionText.Contains("E_FAIL"))
                    {
                        try
                        {
                            var settings = new SavedSettings();
                            settings.Load();
                            settings.SetInt("quality", 0);
                            settings.SetInt("windowmode", 1);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The exception chain is also appended here in the same format TrackException
                // uses, so the crashing exception appears last in the dump.
                while (exception != null)
                {
                    sb.AppendLine(exception.Message);
                    StackTraceWriter.AppendStackTrace(sb, false, new StackTrace(exception));
                    exception = exception.InnerException;
                }

                // The level is looked up in the last entity collection of the current game
                // context. Every step is null-conditional, so with no context, entities or level,
                // no state line is written.
                var runningLevel = GameContext.GetCurrent()?.GetEntities()?.LastOrDefault()?.FindEntity<Effects.LevelBase>();
                if (runningLevel != null)
                {
                    // Format mode:startTicks:tick:actionCount.
                    sb.AppendLine($"{runningLevel.GetModeSetting().ToString()}:{runningLevel.GetStartTicks()}:{runningLevel.GetTick()}:{runningLevel.GetActionCount()}");
                }

                // WriteReport is called before the three CrashHandler strings are read, and each
                // string is appended as its own line.
                CrashHandler.WriteReport();
                sb.AppendLine(CrashHandler.BuildInfo);
                sb.AppendLine(CrashHandler.Diagnostics);
                sb.AppendLine(CrashHandler.StageSummary);

                files.Add(storageRoot + dumpID + ".txt");
                // Waiting makes sure the text report is stored before the dumps are written and
                // the uploader starts.
                storage.WriteText(dumpID + ".txt", sb.ToString()).Wait();
 

                // Goes through the buffered console writer, so the text is forwarded to the real
                // stdout in order.
                Console.WriteLine(sb.ToString());

                // Off Windows a state dump is requested from the Mono runtime; on Windows native
                // minidumps are written.
                if (!OperatingSystem.IsWindows())
                {
                    // Type.GetType with throwOnError false looks up the Mono runtime type.
                    // DumpStateTotal is a private static method whose result tuple carries the
                    // state dump text in Item1, which is stored as JSON.
                    var mono = Type.GetType("Mono.Runtime", false);
                    var dumpStateTotal = mono.GetMethod("DumpStateTotal", BindingFlags.NonPublic | BindingFlags.Static);

                    var stateDump = (Tuple<string, UInt64, UInt64>) dumpStateTotal.Invoke(null, new object[] { });
                    Task.Run(async () => await storage.WriteText(dumpID + ".json", stateDump.Item1)).Wait();

                    files.Add(storageRoot + dumpID + ".json");
                }
                else
                {
                    WriteDumps(storageRoot, dumpID, files);
                }

                // Whether the file OptIn.txt exists in the game storage decides the opt-in flag
                // passed to the uploader.
                UploadDump(sb.ToString(), storage.Exists("OptIn.txt").Result, files);
            }
        }

        /// <summary>
        /// Builds the uploader's command line: build string first, then "true" or "false" for
        /// opt-in, then every file path.
        /// </summary>
        public static void UploadDump(string stack, bool optInError, List<string> files)
        {
            var arguments = new List<String>();
            arguments.Add(GameVersion.BuildVersionString());
            arguments.Add(optInError ? "true" : "false");
            arguments.AddRange(files);


            Console.WriteLine("Upload dump");
            // Each argument is wrapped in double quotes, with embedded quotes backslash-escaped.
            // Example: [b, true, C:\x.txt] becomes "b" "true" "C:\x.txt".
            var argsString = string.Format("\"{0}\"", string.Join("\" \"", arguments.Select(argument => argument.Replace("\"", "\\\""))));

            // The executable is chosen by OS; on any OS other than Windows, macOS or Linux,
            // nothing is launched.
            if (OperatingSystem.IsWindows())
                Process.Start("UnrailedCrashDumper.exe", argsString);
            else
            if (OperatingSystem.IsMacOS())
                Process.Start("mac/UnrailedCrashDumper", argsString);
            else
            if (OperatingSystem.IsLinux())
                Process.Start("linux/UnrailedCrashDumper", argsString);
        }

        /// <summary>
        /// Stores save data from every session that has a SaveManager, then writes a small and a
        /// full minidump of this process. Each written path is appended to files for the upload.
        /// </summary>
        public static void WriteDumps(string folder, string dumpName, List<String> files)
        {
            // GetExceptionPointers returns the exception record of the exception being handled on
            // this thread, or zero when there is none; that value decides which MiniDumpWriteDump
            // overload is used below.
            var expression = new MiniDumpExceptionInfo
            {
                exceptionPointers = Marshal.GetExceptionPointers(),
                threadId = GetCurrentThreadId(),
                clientPointers = false,
            };

            // Save files are numbered across all sessions: _save_0, _save_1, and so on.
            uint index = 0;
            if (GameContext.GetCurrent() != null)
            {
                foreach (var session in GameContext.GetCurrent().GetEntities())
                {
                    var saving = session.GetSystem<SaveManager>();
                    if (saving != null)
                    {
                        try
                        {
                            if (SaveManager.LastCheckpoint != null)
                            {
                                // With a checkpoint present, a checkpoint save is forced, and the
                                // shared scratch buffer is written only when the last save size is
                                // positive.
                                saving.TrySaveCheckpoint(true);
                                var fileName = $"{dumpName}_save_{index}.sav";
                                if(SaveManager.LastSaveSize > 0)
                                    SaveManager.WriteSaveFile(SaveManager.GetScratchBuffer(), SaveManager.LastSaveSize, fileName);

                                files.Add(folder + fileName);
                                index++;
                            }

                            // The session's current save buffer is written in full as the next
                            // numbered file.
                            if(saving.GetSaveBuffer() != null)
                            {
                                var fileName = $"{dumpName}_save_{index}.sav";
                                SaveManager.WriteSaveFile(saving.GetSaveBuffer(), saving.GetSaveBuffer().Length, fileName);

                                files.Add(folder + fileName);
                                index++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Save failures are only printed, so the minidumps are still written.
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
            }

            using (FileStream fs = File.OpenWrite(folder + @"\" + dumpName + ".dmp"))
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    // With exception pointers, the dump carries the exception context; without
                    // them, a plain snapshot is written. This dump keeps only indirectly
                    // referenced memory, which keeps it small.
                    if (expression.exceptionPointers != IntPtr.Zero)
                        MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MiniDumpType.WithIndirectlyReferencedMemory, ref expression, IntPtr.Zero, IntPtr.Zero);
                    else
                        MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MiniDumpType.WithIndirectlyReferencedMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }

                files.Add(folder + dumpName + ".dmp");
            }

            using (FileStream fs = File.OpenWrite(folder + @"\" + dumpName + ".full.dmp"))
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    // The second dump takes full memory and skips regions that cannot be read
                    // rather than failing on them.
                    if (expression.exceptionPointers != IntPtr.Zero)
                        MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MiniDumpType.WithFullMemory | MiniDumpType.IgnoreInaccessibleMemory, ref expression, IntPtr.Zero, IntPtr.Zero);
                    else
                        MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MiniDumpType.WithFullMemory | MiniDumpType.IgnoreInaccessibleMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }

                files.Add(folder + dumpName + ".full.dmp");
            }
        }

        /// <summary>
        /// Native thread id, required by the exception info passed to MiniDumpWriteDump.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern uint GetCurrentThreadId();

        /// <summary>
        /// Overload that passes no exception info, as IntPtr.Zero.
        /// </summary>
        [DllImport("DbgHelp.dll", SetLastError = true)]
        static extern bool MiniDumpWriteDump(
            IntPtr hProcess,
            Int32 ProcessId,
            IntPtr hFile,
            MiniDumpType DumpType,
            IntPtr ExceptionParam,
            IntPtr UserStreamParam,
            IntPtr CallbackParam);

        /// <summary>
        /// Overload that passes the exception info struct by reference.
        /// </summary>
        [DllImport("DbgHelp.dll", SetLastError = true)]
        static extern bool MiniDumpWriteDump(
            IntPtr hProcess,
            Int32 ProcessId,
            IntPtr hFile,
            MiniDumpType DumpType,
            ref MiniDumpExceptionInfo ExceptionParam,
            IntPtr UserStreamParam,
            IntPtr CallbackParam);

        /// <summary>
        /// ANSI message box, used only on Windows for file access failures.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern int MessageBoxA(IntPtr hWnd, [MarshalAs(UnmanagedType.LPStr)] String lpText, String lpCaption, UInt32 uType);

        /// <summary>
        /// Sequential layout, packed to 4, of DbgHelp's exception information: thread id, exception
        /// pointers and a flag saying whether those pointers belong to another process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MiniDumpExceptionInfo
        {
            public uint threadId;
            public IntPtr exceptionPointers;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL instead of a 1-byte bool.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool clientPointers;
        }

        /// <summary>
        /// Values go straight to MiniDumpWriteDump as its dump-type flags and are combined with |.
        /// </summary>
        [Flags]
        private enum MiniDumpType : uint
        {
            Normal = 0x00000000,
            WithDataSegs = 0x00000001,
            WithFullMemory = 0x00000002,
            WithHandleData = 0x00000004,
            FilterMemory = 0x00000008,
            ScanMemory = 0x00000010,
            WithUnloadedModules = 0x00000020,
            WithIndirectlyReferencedMemory = 0x00000040,
            FilterModulePaths = 0x00000080,
            WithProcessThreadData = 0x00000100,
            WithPrivateReadWriteMemory = 0x00000200,
            WithoutOptionalData = 0x00000400,
            WithFullMemoryInfo = 0x00000800,
            WithThreadInfo = 0x00001000,
            WithCodeSegs = 0x00002000,
            WithoutAuxiliaryState = 0x00004000,
            WithFullAuxiliaryState = 0x00008000,
            WithPrivateWriteCopyMemory = 0x00010000,
            IgnoreInaccessibleMemory = 0x00020000,
            ValidTypeFlags = 0x00040000,
        }
    }
}
