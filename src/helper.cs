/*
 * Debug-output helpers that turn argument lists into text, plus a string join that tolerates
 * nulls.
 */
using System;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Reflection.Emit;

public static class Helper
{
    /// <summary>
    /// Each argument becomes its ToString text or "null", followed by a comma and space, including
    /// the last; (1, null) gives "1, null, ". A Hashtable is written as its ToString, then one
    /// tab-indented key =&gt; value line per entry, with the value formatted recursively, then a
    /// closing brace. A null args array gives just "null".
    /// </summary>
    public static string VarExport(params object[] args)
    {
        StringBuilder builder = new StringBuilder();
        if (args != null)
        {
            string itemFormat = "\t{0} => {1}" + Environment.NewLine;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null)
                {
                    if (args[i] is Hashtable)
                    {
                        builder.Append(args[i].ToString());
                        builder.AppendLine(": {");

                        foreach (DictionaryEntry pair in (Hashtable)args[i])
                            builder.Append(string.Format(itemFormat, pair.Key, VarExport(pair.Value)));

                        builder.AppendLine("}");
                    }
                    else
                    {
                        builder.Append(args[i].ToString());
                    }
                }
                else
                {
                    builder.Append("null");
                }
                builder.Append(", ");
            }
        }
        else
        {
            builder.Append("null");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUG is defined; Trace below is
    /// always kept.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Debug(params object[] args)
    {
        System.Diagnostics.Debug.WriteLine("[Debug]");
        System.Diagnostics.Debug.WriteLine(VarExport(args));
    }

    public static void Trace(params object[] args)
    {
        System.Diagnostics.Trace.WriteLine("[Trace]");
        System.Diagnostics.Trace.WriteLine(VarExport(args));
    }

    [Conditional("DEBUG")]
    public static void Dump(Type type, object obj)
    {
        //dump type
        foreach (PropertyInfo item in type.GetProperties())
        {
            // Reads every public property of type from obj, so obj must be an instance of that
            // type.
            System.Diagnostics.Debug.WriteLine(string.Format("{0} => {1}", item.Name, VarExport(item.GetValue(obj))));
        }
    }

    public static void ConsoleWrite(params object[] args)
    {
        Console.WriteLine(VarExport(args));
    }

    /// <summary>
    /// Null elements leave empty text between separators: ("-", 1, null, 3) gives "1--3". A null or
    /// empty argument list gives null, not an empty string.
    /// </summary>
    public static string StringJoin(string separator, params object[] args)
    {
        var builder = new StringBuilder();
        if (args != null && args.Length > 0)
        {
            if (args[0] != null)
                builder.Append(args[0].ToString());
            for (int i = 1; i < args.Length; i++)
            {
                builder.Append(separator);
                if (args[i] != null)
                    builder.Append(args[i].ToString());
            }

            return builder.ToString();
        }

        return null;
    }
}
