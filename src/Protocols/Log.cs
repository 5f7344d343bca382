/*
 * Routes log text through one static delegate. By default it prints to the console and ignores the
 * level. SetSink swaps the delegate, and passing null makes Write do nothing.
 */
namespace Protocols {
    using System;
    using System.Runtime.CompilerServices;

    public class Log {

        public enum LogLevel { Info  = 0, Warning = 1, Error = 2 }

        public static void SetSink(Action<string, LogLevel> onPrint) {
            _OnPrint = onPrint;
        }

        public static void Write(string text, LogLevel printLevel = LogLevel.Info) {
            _OnPrint?.Invoke(text, printLevel);
        }

        private static Action<string, LogLevel> _OnPrint = (text, level) => Console.WriteLine(text);

    }
}
