/*
 * Formats Serilog events as text for a debug output window, taking the caller's location, message
 * and payload from a "data" property when one is present. Format first defines local helpers, then
 * reads the "data" property (a structure or a dictionary) into local variables, and then writes
 * either a multi-line block or one combined line, depending on MultiLineOutput. When multi-line
 * output is on, nested payloads are rendered as indented JSON-like text by mutually recursive
 * helpers; otherwise Serilog's own ToString is used. The three static settings are read from
 * environment variables once, at type initialization, and every instance shares them.
 */
using Serilog.Events;
using Serilog.Formatting;
using System.Text;

namespace Raldevan.Shared.Logging;

public class VisualStudioDebugFormatter : ITextFormatter
{
    // Environment variables for configuration
    private const string MultiLineEnvVar = "RALDEVAN_DEBUG_MULTILINE";
    private const string BlankLineEnvVar = "RALDEVAN_DEBUG_BLANKLINE";
    private const string IndentSizeEnvVar = "RALDEVAN_DEBUG_INDENT";

    // Configuration - set these as needed
    public static bool MultiLineOutput { get; set; } = GetBoolEnvVar(MultiLineEnvVar, true);
    /// <summary>
    /// Off unless the variable is set; assigning any of these properties at run time changes all
    /// Format calls made after that.
    /// </summary>
    public static bool AddBlankLineSeparator { get; set; } = GetBoolEnvVar(BlankLineEnvVar, false);
    /// <summary>
    /// Spaces added per nesting level; a missing or non-integer value gives 2, and "4" gives 4.
    /// </summary>
    public static int IndentSize { get; set; } = GetIntEnvVar(IndentSizeEnvVar, 2);

    /// <summary>
    /// A missing or empty variable gives the default; otherwise the result is true only for "1",
    /// "true" or "yes" in any letter case, so "0", "on" or "no" all give false even where the
    /// default is true.
    /// </summary>
    private static bool GetBoolEnvVar(string name, bool defaultValue)
    {
        var value = Environment.GetEnvironmentVariable(name);
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        return value.Equals("1", StringComparison.OrdinalIgnoreCase) || 
               value.Equals("true", StringComparison.OrdinalIgnoreCase) || 
               value.Equals("yes", StringComparison.OrdinalIgnoreCase);
    }

    private static int GetIntEnvVar(string name, int defaultValue)
    {
        var value = Environment.GetEnvironmentVariable(name);
        // A missing variable returns null, which TryParse rejects, so the default is used.
        return int.TryParse(value, out var result) ? result : defaultValue;
    }

    /// <summary>
    /// The steps must run in order: helpers are declared, the "data" values are extracted into
    /// locals, and only then are the pieces composed and written to the output.
    /// </summary>
    public void Format(LogEvent logEvent, TextWriter output)
    {
        // Helper to trim quotes from strings (Serilog often adds quotes)
        string TrimQuotes(string s)
        {
            // Removes every leading and trailing double quote, so a string scalar rendered as
            // "abc" in quotes becomes abc.
            return s.Trim('"');
        }

        // Recursively format any LogEventPropertyValue
        string RenderValue(LogEventPropertyValue value)
        {
            // In single-line mode Serilog's own rendering keeps nested values on one line.
            if (!MultiLineOutput)
            {
                return value.ToString();
            }

            // Rendering starts at indent 0, and each nesting level adds IndentSize spaces.
            return FormatPropertyValue(value, IndentSize, 0);
        }

        // Containers call back into this method with currentIndent raised by indentSize, so the
        // depth grows one level per nested structure, dictionary or sequence.
        string FormatPropertyValue(LogEventPropertyValue value, int indentSize, int currentIndent)
        {
            switch (value)
            {
                case StructureValue structureValue:
                    return FormatStructure(structureValue, indentSize, currentIndent);
                
                case DictionaryValue dictionaryValue:
                    return FormatDictionary(dictionaryValue, indentSize, currentIndent);
                
                case SequenceValue sequenceValue:
                    return FormatSequence(sequenceValue, indentSize, currentIndent);
                
                case ScalarValue scalarValue:
                    // Scalars print raw and unquoted, so a string "a" prints as a and a null
                    // prints as null; the output only resembles JSON.
                    return scalarValue.Value?.ToString() ?? "null";
                
                default:
                    return value.ToString();
            }
        }

        // The opening brace is written where the caller already is, each property goes on its own
        // line at currentIndent+indentSize, and the closing brace sits at currentIndent with no
        // newline, so the caller can append a comma. With indentSize 2 at depth 0, {A=1} becomes
        // "{", "  \"A\": 1", "}".
        string FormatStructure(StructureValue sv, int indentSize, int currentIndent)
        {
            if (sv.Properties.Count == 0)
            {
                return "{}";
            }

            var indent = new string(' ', currentIndent);
            var propIndent = new string(' ', currentIndent + indentSize);
            
            var sb = new StringBuilder();
            sb.AppendLine("{");
            
            for (int i = 0; i < sv.Properties.Count; i++)
            {
                var prop = sv.Properties[i];
                var formattedValue = FormatPropertyValue(prop.Value, indentSize, currentIndent + indentSize);
                // A comma goes after every entry except the last.
                var comma = i < sv.Properties.Count - 1 ? "," : "";
                
                sb.AppendLine($"{propIndent}\"{prop.Name}\": {formattedValue}{comma}");
            }
            
            // The doubled brace inside the interpolated string produces a single closing brace.
            sb.Append($"{indent}}}");
            return sb.ToString();
        }

        string FormatDictionary(DictionaryValue dv, int indentSize, int currentIndent)
        {
            if (dv.Elements.Count == 0)
            {
                return "{}";
            }

            var indent = new string(' ', currentIndent);
            var propIndent = new string(' ', currentIndent + indentSize);
            
            var sb = new StringBuilder();
            sb.AppendLine("{");
            
            // Copying to a list gives indexed access, so the last element can be found for the
            // comma rule.
            var elements = dv.Elements.ToList();
            for (int i = 0; i < elements.Count; i++)
            {
                var kvp = elements[i];
                // Dictionary keys are scalars, and a null key prints as the text null.
                var key = kvp.Key.Value?.ToString() ?? "null";
                var formattedValue = FormatPropertyValue(kvp.Value, indentSize, currentIndent + indentSize);
                var comma = i < elements.Count - 1 ? "," : "";
                
                sb.AppendLine($"{propIndent}\"{key}\": {formattedValue}{comma}");
            }
            
            sb.Append($"{indent}}}");
            return sb.ToString();
        }

        // Same layout as structures, but with brackets and unnamed items; an empty sequence prints
        // as [].
        string FormatSequence(SequenceValue seq, int indentSize, int currentIndent)
        {
            if (seq.Elements.Count == 0)
            {
                return "[]";
            }

            var indent = new string(' ', currentIndent);
            var itemIndent = new string(' ', currentIndent + indentSize);
            
            var sb = new StringBuilder();
            sb.AppendLine("[");
            
            for (int i = 0; i < seq.Elements.Count; i++)
            {
                var element = seq.Elements[i];
                var formattedValue = FormatPropertyValue(element, indentSize, currentIndent + indentSize);
                var comma = i < seq.Elements.Count - 1 ? "," : "";
                
                sb.AppendLine($"{itemIndent}{formattedValue}{comma}");
            }
            
            sb.Append($"{indent}]");
            return sb.ToString();
        }

        // Convert log level to short form
        string GetShortLevel(LogEventLevel level)
        {
            // Any level outside the six known ones falls back to its enum name in upper case.
            return level switch
            {
                LogEventLevel.Verbose => "VRB",
                LogEventLevel.Debug => "DBG",
                LogEventLevel.Information => "INF",
                LogEventLevel.Warning => "WRN",
                LogEventLevel.Error => "ERR",
                LogEventLevel.Fatal => "FTL",
                _ => level.ToString().ToUpperInvariant()
            };
        }

        // Extract our custom properties
        string filePath = string.Empty;
        // Zero means "not supplied", and any value of zero or below hides the path(line) prefix.
        int sourceLineNumber = 0;
        string memberName = string.Empty;
        // Null means "not supplied", and then the rendered message template is used instead.
        string? dataMessage = null;
        string? dataItemText = null;
        string? detailsText = null;

        // Helper to extract properties from data context
        void ExtractProperty(string name, LogEventPropertyValue value)
        {
            // Names match case-sensitively and unknown names are ignored; if a name appears twice,
            // the later value wins.
            switch (name)
            {
                case "filePath":
                    filePath = TrimQuotes(value.ToString());
                    break;
                case "sourceLineNumber":
                    // On a failed parse the out parameter is set to 0, which also hides the
                    // location prefix.
                    int.TryParse(TrimQuotes(value.ToString()), out sourceLineNumber);
                    break;
                case "memberName":
                    memberName = TrimQuotes(value.ToString());
                    break;
                case "message":
                    dataMessage = TrimQuotes(value.ToString());
                    break;
                case "dataItem":
                    // Format dataItem recursively
                    dataItemText = RenderValue(value);
                    break;
                case "details":
                    // Format details recursively
                    detailsText = RenderValue(value);
                    break;
            }
        }

        // Check if we have a structured data context
        if (logEvent.Properties.TryGetValue("data", out var dataValue))
        {
            // Handle both StructureValue (dot notation) and DictionaryValue (object notation)
            if (dataValue is StructureValue dataStructure)
            {
                // Dot notation: .message = "...", .dataItem = ..., .details = ...
                foreach (var prop in dataStructure.Properties)
                {
                    ExtractProperty(prop.Name, prop.Value);
                }
            }
            else if (dataValue is DictionaryValue dataDict)
            {
                // Object notation: { message: "...", dataItem: ..., details: ...}
                // Keys are scalar values in Serilog
                foreach (var kvp in dataDict.Elements)
                {
                    // A null key becomes an empty string, which matches no case and so is ignored.
                    var key = kvp.Key.Value?.ToString() ?? string.Empty;
                    ExtractProperty(key, kvp.Value);
                }
            }
        }

        // Format components
        var shortLevel = GetShortLevel(logEvent.Level);
        // A supplied but empty data message still wins over the template, so the header then ends
        // after the level tag.
        var message = dataMessage ?? logEvent.RenderMessage();
        
        // Format timestamp with local timezone
        var localTime = logEvent.Timestamp.ToLocalTime();
        // The time is converted to the machine's local zone with no date, for example
        // 14:03:07.042.
        var time = localTime.ToString("HH:mm:ss.fff"); // Hours:minutes:seconds.milliseconds

        // Truncate each long string individually before using it
        var truncatedDataItem = Truncate(dataItemText);
        var truncatedDetails = Truncate(detailsText);

        if (MultiLineOutput)
        {
            // Multi-line format
            // Line 1: filePath(lineNumber): [timestamp level] message
            if (!string.IsNullOrEmpty(filePath) && sourceLineNumber > 0)
            {
                // Uses the compiler-style path(line): prefix, followed by the bracketed time and
                // level.
                output.WriteLine($"{filePath}({sourceLineNumber}): [{time} {shortLevel}] {message}");
            }
            else
            {
                output.WriteLine($"[{time} {shortLevel}] {message}");
            }

            // Line 2: dataItem + details
            if (!string.IsNullOrEmpty(truncatedDataItem))
            {
                // In this mode the payload is the indented multi-line rendering, so it can span
                // many lines.
                output.WriteLine(truncatedDataItem);
            }
            if (!string.IsNullOrEmpty(truncatedDetails))
            {
                output.WriteLine(truncatedDetails);
            }

            // Line 3: optional member name
            if (!string.IsNullOrEmpty(memberName))
            {
                output.WriteLine("[" + memberName + "]");
            }

            // Line 4: exception if exists
            if (logEvent.Exception != null)
            {
                // An exception's ToString includes its type, message and stack trace.
                output.WriteLine($"Exception: {logEvent.Exception}");
            }

            // Line 5: optional blank line separator
            if (AddBlankLineSeparator)
            {
                output.WriteLine();
            }
        }
        else
        {
            // Single-line format - first build the complete message
            
            // Add other components to the message
            if (!string.IsNullOrEmpty(truncatedDataItem))
            {
                // Each piece is joined with a space, unless the message is blank, in which case
                // the piece becomes the message; the final order is message, dataItem, details,
                // [member].
                message = string.IsNullOrWhiteSpace(message) ? truncatedDataItem : message + " " + truncatedDataItem;
            }
            if (!string.IsNullOrEmpty(truncatedDetails))
            {
                message = string.IsNullOrWhiteSpace(message) ? truncatedDetails : message + " " + truncatedDetails;
            }
            if (!string.IsNullOrEmpty(memberName))
            {
                message = string.IsNullOrWhiteSpace(message) ? "[" + memberName + "]" : message + " [" + memberName + "]";
            }

            // Write the complete message
            if (!string.IsNullOrEmpty(filePath) && sourceLineNumber > 0)
            {
                output.WriteLine($"{filePath}({sourceLineNumber}): [{time} {shortLevel}] {message}");
            }
            else
            {
                output.WriteLine($"[{time} {shortLevel}] {message}");
            }

            // Exception on the next line
            if (logEvent.Exception != null)
            {
                // Unlike the multi-line form, the exception line carries the time as a prefix.
                output.WriteLine($"{time} Exception: {logEvent.Exception}");
            }
        }
    }

    // Truncate string for output to at most max characters
    internal static string Truncate(string s, int max = 10000)
    {
        // Null and empty both come back as an empty string, so callers only need an IsNullOrEmpty
        // check.
        if (string.IsNullOrEmpty(s))
        {
            return s ?? string.Empty;
        }

        if (s.Length > max)
        {
            // A 10005-character string becomes its first 10000 characters plus an ellipsis, 10001
            // characters in total.
            return s.Substring(0, max) + "…";
        }

        return s;
    }
}
