// The example that does the phone's part and no more: it makes this thread the phone's UI thread,
// starts the app on the phone stand-in (stubs/Phone) and opens /MainPage.xaml, then prints the
// screen, the tasks and message boxes the app shows, and takes a person's commands.
using System;
using System.Linq;
using System.Windows;
using PhoneStandIn;

static class Program
{
    const string Help = "commands: tap NAME|TEXT, type NAME TEXT, check NAME, uncheck NAME, pick LIST INDEX, appbar TEXT, "
        + "menu TEXT, hold-menu LIST ROW ITEM, flick NAME, doubletap NAME, back, deactivate, activate, quit";

    static int Main()
    {
        // For a box with only an OK button this waits for Enter and answers OK. For any other box,
        // only the word "ok" gives OK, after trimming and ignoring case. Anything else gives
        // Cancel, and so does the end of input, because a null line is read as "".
        Handset.AnswerMessageBox = (caption, text, buttons) =>
        {
            Console.WriteLine($"--- message box: {caption}\n{text}");
            if (buttons == MessageBoxButton.OK) { Console.Write("[press Enter] "); Console.ReadLine(); return MessageBoxResult.OK; }
            Console.Write("answer ok or cancel: ");
            return (Console.ReadLine() ?? "").Trim().ToLowerInvariant() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        };
        Handset.Start(() => new Craigslist.App());
        // Handset.Tasks keeps every task the app has shown, oldest first. This counter lets each
        // turn print only the tasks added since the last turn.
        int tasksSeen = 0;
        Console.WriteLine(Help);
        while (true)
        {
            // Runs the queued UI work until nothing new arrives for a while and no busy indicator
            // is shown. This way the printed screen and task list include network answers that
            // came back after the last command.
            Handset.Settle();
            foreach (var task in Handset.Tasks.Skip(tasksSeen)) Console.WriteLine("--- task shown: " + Handset.Describe(task));
            tasksSeen = Handset.Tasks.Count;
            // A crash is checked before a close, and only a crash gives exit code 1. A close, a
            // quit or the end of input gives 0.
            if (Handset.Crash != null) { Console.WriteLine("--- the app ended: " + Handset.Crash); return 1; }
            if (Handset.Closed) { Console.WriteLine("--- the app closed"); return 0; }
            Console.Write(Handset.Describe());
            Console.Write("> ");
            var line = Console.ReadLine();
            if (line == null || line.Trim() == "quit") return 0;
            // Splitting into at most two parts keeps spaces in the argument. So "tap Post reply"
            // taps the element named or labelled "Post reply". With "type Title my car", words[0]
            // is "type" and rest is "Title my car". The type case then splits rest into "Title"
            // and "my car".
            var words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "tap": Handset.Tap(rest); break;
                    case "type": var t = rest.Split(' ', 2); Handset.Type(t[0], t.Length > 1 ? t[1] : ""); break;
                    case "check": Handset.Check(rest, true); break;
                    case "uncheck": Handset.Check(rest, false); break;
                    // "pick Results 3" selects index 3 of the list "Results". If the index is
                    // missing, p[1] throws IndexOutOfRangeException. If it is not a number,
                    // int.Parse throws FormatException. Both are caught below.
                    case "pick": var p = rest.Split(' '); Handset.Pick(p[0], int.Parse(p[1])); break;
                    case "appbar": Handset.AppBar(rest); break;
                    case "menu": Handset.Menu(rest); break;
                    // Splitting into at most three parts lets the menu item's header contain
                    // spaces. "hold-menu Results 2 add to favorites" gives list "Results", row 2
                    // and header "add to favorites".
                    case "hold-menu": var h = rest.Split(' ', 3); Handset.RowMenu(h[0], int.Parse(h[1]), h[2]); break;
                    case "flick": Handset.Flick(rest); break;
                    case "doubletap": Handset.DoubleTap(rest); break;
                    case "back": Handset.Back(); break;
                    case "deactivate": Handset.Deactivate(); break;
                    case "activate": Handset.Activate(); break;
                    default: Console.WriteLine(Help); break;
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidCastException)
            {
                // Only input errors are reported here, and the loop then carries on. These include
                // a name that Find cannot match (ArgumentException), the wrong kind of element for
                // the command (InvalidCastException) and bad numbers or missing words. Any other
                // exception leaves Main.
                Console.WriteLine("? " + ex.Message);
            }
        }
    }
}
