/*
 * Renders an exception and its whole InnerException chain as indented plain text for debugging.
 * GetDebugInfo walks the chain, and for each level it chains private StringBuilder helpers that
 * write the type, message, Data entries and stack trace between 80-character separator lines. Each
 * helper appends to the same builder and returns it, so their call order sets the section order.
 * Each deeper inner exception is indented by INDENT more spaces.
 */
using System;
using System.Text;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Spaces added per nesting level; a level-2 inner exception gets a 4-space prefix and its
        /// message lines get 6.
        /// </summary>
        private const int INDENT = 2;

        public static string GetDebugInfo(this Exception ex)
        {
            StringBuilder debugInfo = new StringBuilder();
            var curEx = ex;
            int indent = 0;
            // The loop ends when InnerException is null, and each pass raises indent by one so
            // nested exceptions print further right.
            while (curEx != null)
            {
                debugInfo.PrintSeparator('=', indent)
                    .PrintType(curEx, indent)
                    .PrintSeparator('=', indent)
                    .PrintMessage(curEx, indent)
                    .PrintSeparator('-', indent)
                    .PrintData(curEx, indent)
                    .PrintSeparator('-', indent)
                    .PrintCallstack(curEx, indent)
                    .PrintSeparator('-', indent);

                curEx = curEx.InnerException;
                indent++;
            }

            return debugInfo.ToString();
        }

        private static StringBuilder PrintSeparator(this StringBuilder sb, char separatorMark, int indent)
        {
            // A null builder is passed through unchanged, which lets the whole chain run without
            // any appends.
            if (sb != null)
            {
                sb.Append("".PadRight(indent * INDENT, ' '));
                sb.AppendLine("".PadRight(80, separatorMark));
            }

            return sb;
        }

        private static StringBuilder PrintType(this StringBuilder sb, Exception e, int indent)
        {
            if (sb != null && e != null)
            {
                sb.Append("".PadRight(indent * INDENT, ' '));
                sb.Append("Exception type: ");
                sb.AppendLine(e.GetType().FullName);
            }

            return sb;
        }

        private static StringBuilder PrintMessage(this StringBuilder sb, Exception e, int indent)
        {
            if (sb != null && e != null)
            {
                sb.Append("".PadRight(indent * INDENT, ' '));
                sb.AppendLine("Exception message: ");
                // Splitting on the newline and dropping empty entries prints a multi-line message
                // one line at a time. An empty message gives an empty array, so it prints no lines
                // and no placeholder.
                var messageLines = e.Message?.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (messageLines != null)
                {
                    messageLines?.ForEach(l =>
                    {
                        sb.Append("".PadRight(indent * INDENT + INDENT, ' '));
                        sb.AppendLine(l);
                    });
                }
                else
                {
                    sb.Append("".PadRight(indent * INDENT + INDENT, ' '));
                    sb.AppendLine("- Exception message was empty -");
                }
            }

            return sb;
        }

        private static StringBuilder PrintData(this StringBuilder sb, Exception e, int indent)
        {
            // The whole Data section, including its heading, is omitted when the dictionary is
            // null or empty.
            if (sb != null && e != null && e.Data != null && e.Data.Count > 0)
            {
                sb.Append("".PadRight(indent * INDENT, ' '));
                sb.AppendLine("Exception data: ");
                foreach (var key in e.Data.Keys)
                {
                    sb.Append("".PadRight(indent * INDENT + INDENT, ' '));
                    sb.Append(key.ToString());
                    sb.Append(": ");
                    // Null values print as NULL so that each key still appears on its own line.
                    sb.AppendLine(e.Data[key]?.ToString() ?? "NULL");
                }
            }

            return sb;
        }

        private static StringBuilder PrintCallstack(this StringBuilder sb, Exception e, int indent)
        {
            if (sb != null && e != null)
            {
                sb.Append("".PadRight(indent * INDENT, ' '));
                sb.AppendLine("Exception stacktrace: ");
                // A null StackTrace, which is what an exception that was never thrown has, reaches
                // the placeholder branch below.
                var stackTraceLines = e.StackTrace?.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (stackTraceLines != null)
                {
                    stackTraceLines?.ForEach(l =>
                    {
                        sb.Append("".PadRight(indent * INDENT, ' '));
                        sb.AppendLine(l);
                    });
                }
                else
                {
                    sb.Append("".PadRight(indent * INDENT, ' '));
                    sb.AppendLine("- Exception stacktrace was empty -");
                }
            }

            return sb;
        }
    }
}
