// Replacement for the outside servers the app talks to: command-line entry point.
// Usage: Server [--urls URL | URL]   (default http://127.0.0.1:5080)
namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            int i = Array.IndexOf(args, "--urls");
            if (i >= 0 && i + 1 < args.Length) url = args[i + 1];
            else if (args.Length > 0 && !args[0].StartsWith("--")) url = args[0];
            else if (args.Length > 0 && args[0].StartsWith("--urls=")) url = args[0].Substring("--urls=".Length);

            var app = ReplacementServer.Start(url);
            Console.WriteLine(ReplacementServer.Address(app));
            app.WaitForShutdown();
        }
    }
}
