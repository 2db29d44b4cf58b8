// Stand-in for the phone's start (the Android head's MainActivity) and for the user's touches:
// starts the app on the host platform, prints the shown page after each step and reads one command
// a line from standard input, so a run can be typed or piped from a file.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using AmbientiConfinati;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            var echo = Console.IsInputRedirected;
            HostPlatform.Init();
            // This thread is the app's main thread for the whole run.
            SynchronizationContext.SetSynchronizationContext(HostPlatform.MainThread);
            using (var screen = new Screen(Console.Out))
            {
                try
                {
                    // What LoadApplication and the activity's start do: the first frame shows the
                    // app's first page before any queued work runs.
                    var app = new App();
                    screen.Sync();
                    screen.Print();
                    app.SendStart();
                    screen.Settle();
                    if (HostPlatform.IsClosed)
                        return 0;
                    screen.Print();

                    // Input is read on its own thread so the main thread keeps running (timers,
                    // web replies) while the user thinks.
                    var lines = new BlockingCollection<string>();
                    var reader = new Thread(() =>
                    {
                        string read;
                        while ((read = Console.ReadLine()) != null)
                        {
                            lines.Add(read);
                            HostPlatform.MainThread.Touch();
                        }
                        lines.CompleteAdding();
                        HostPlatform.MainThread.Touch();
                    }) { IsBackground = true };
                    reader.Start();

                    while (true)
                    {
                        string line = null;
                        HostPlatform.MainThread.RunUntil(() => lines.TryTake(out line) || lines.IsCompleted || HostPlatform.IsClosed);
                        if (line == null || HostPlatform.IsClosed)
                            break;
                        if (echo)
                            Console.WriteLine("> " + line);
                        if (line.TrimStart().StartsWith("#"))
                            continue;
                        if (!screen.Execute(line))
                            break;
                        screen.Settle();
                        if (HostPlatform.IsClosed)
                            break;
                        screen.Print();
                    }
                }
                catch (Exception e)
                {
                    // An exception from the app's code on the main thread: the app would crash.
                    Console.WriteLine("[crash] " + e);
                    return 1;
                }
            }
            return 0;
        }
    }
}
