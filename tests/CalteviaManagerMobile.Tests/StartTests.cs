using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Akavache;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Host;
using Xamarin.Forms;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartsOnTheStartPageThenTheLoginPageWithItsTexts()
        {
            // Signed out, whatever a test before this one left in the process-wide store.
            BlobCache.Secure.InvalidateAll().Wait();
            var output = new StringWriter();
            var head = new AndroidHead(output, Path.Combine(Path.GetTempPath(), "caltevia-start-" + Guid.NewGuid()));
            head.Start();

            var page = head.Forms.WaitForPage<LoginPage>(TimeSpan.FromSeconds(30));
            var texts = head.Forms.Loop.Invoke(() => Texts(page).Where(t => !string.IsNullOrEmpty(t)).ToList());

            Assert.Contains("page: StartupPage", output.ToString());
            Assert.Contains("Log in", texts);
            Assert.Contains("User name", texts);
            Assert.DoesNotContain(texts, t => t.Contains("[Missing resourcekey"));
        }

        private static IEnumerable<string> Texts(Element element)
        {
            switch (element)
            {
                case Page p: yield return p.Title; break;
                case Button b: yield return b.Text; break;
                case Entry e: yield return e.Placeholder; break;
                case Label l:
                    yield return l.Text;
                    foreach (var span in l.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        yield return span.Text;
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var text in Texts(child))
                    yield return text;
        }
    }
}
