// Stand-in for Xamarin.Essentials' Launcher, Email and PhoneDialer (apps of the device): each prints
// to standard output what it would open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[Launcher] open {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[Email] to {string.Join(", ", message?.To ?? new List<string>())}: {message?.Subject}\n{message?.Body}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// A null or empty number is just printed in this stub, unlike Xamarin.Essentials, which
        /// throws ArgumentNullException.
        /// </summary>
        public static void Open(string number) => Console.WriteLine($"[PhoneDialer] dial {number}");
    }
}
