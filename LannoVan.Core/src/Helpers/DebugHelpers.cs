/*
 * Turns an exception and its nested inner exceptions into debug text. L(Exception) sends the type,
 * message and stack trace to the string overload of L, indented by nesting depth.
 * ExceptionToString builds one string from each level's type and message, with no stack trace.
 * Both recurse one level deeper for each inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace LannoVan.Core.Helpers
{
    public static class DebugHelpers
    {
        public static readonly string LogPrefix = "ATM_DBG";
        
        public static void L(string message)
        {
        }

        public static void L(string format, params object[] args)
        {
        }

        public static void L(Exception ex, int depth = 0, string message = null)
        {
            // Splits on newlines, trims each line and prefixes depth × 4 spaces, so lines at depth
            // 2 start with 8 spaces.
            string Indent(string text) => string.Join("\n", text
                                                            .Split('\n')
                                                            .Select(s => new string(' ', depth * 4) + s.Trim()));

            L(Indent("Exception" + (message != null ? $" {message}" : null)));
            L(Indent(ex.GetType().Name));
            L(Indent(ex.Message));
            L(Indent(ex.StackTrace));

            // An AggregateException contributes all its InnerExceptions; any other exception gives
            // a one-element array, and the loop skips it when InnerException is null.
            var innerExceptions = (ex is System.AggregateException aggregateException) ? (IEnumerable<Exception>)aggregateException.InnerExceptions : new[] { ex.InnerException as Exception };
            foreach (var inner in innerExceptions)
            {
                if (inner != null)
                    L(inner, depth + 1);
            }
        }

        public static string ExceptionToString(Exception ex, int depth = 1, System.Text.StringBuilder builder = null)
        {
            builder = builder ?? new StringBuilder();
            builder.AppendLine(ex.GetType().Name);
            builder.AppendLine(ex.Message);
            var innerExceptions = (ex is System.AggregateException aggregateException) ? (IEnumerable<Exception>)aggregateException.InnerExceptions : new[] { ex.InnerException as Exception };
            foreach (var inner in innerExceptions)
            {
                if (inner != null)
                {
                    // Each inner exception is headed by its depth, "1." for a direct inner and
                    // "2." for that one's inner, with every level appending to the single builder
                    // passed down.
                    builder.AppendLine($"\n{depth}.\n");
                    ExceptionToString(inner, depth + 1, builder);
                }
            }
            return builder.ToString();
        }

    }
}
