// The host program: runs the app as the Android head would, printing each page that comes to the
// top, each alert and each toast. Each line read from standard input is a touch, a key or a push
// (`show`, `tap NAME`, `type NAME TEXT`, `back`, `pull`, `scroll`, `push JSON`; see UserInput) or
// else the answer to the next alert, action sheet, picker list or prompt; the run ends when
// standard input ends.
using System;
using System.IO;

namespace Caltevia.Manager.Mobile.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataFolder = Environment.GetEnvironmentVariable("CALTEVIA_HOST_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "caltevia-host");
            // The stand-ins' caches and secure storage keep their data there too, as a phone keeps
            // the app's between starts.
            if (Environment.GetEnvironmentVariable("CALTEVIA_DATA_DIR") == null)
                Environment.SetEnvironmentVariable("CALTEVIA_DATA_DIR", dataFolder);
            var head = new AndroidHead(Console.Out, dataFolder);
            head.Closed += () => Environment.Exit(0);
            head.Start(args);
            var input = new UserInput(head.Forms);
            string line;
            while ((line = Console.In.ReadLine()) != null)
                if (!input.Handle(line))
                    head.Forms.Answers.Enqueue(line);
            head.Stop();
        }
    }
}
