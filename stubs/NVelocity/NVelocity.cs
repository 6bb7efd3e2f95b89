// Stands in for NVelocity: file templates with $name, $!name and #foreach($item in $list) ... #end, nothing more.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Commons.Collections;
using NVelocity.Context;

namespace Commons.Collections
{
    public class ExtendedProperties : Hashtable
    {
        public void AddProperty(string key, object value)
        {
            this[key] = value;
        }
    }
}

namespace NVelocity.Context
{
    public interface IContext
    {
        void Put(string key, object value);
        object Get(string key);
    }
}

namespace NVelocity
{
    public class VelocityContext : IContext
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Put(string key, object value)
        {
            values[key] = value;
        }

        public object Get(string key)
        {
            values.TryGetValue(key, out var value);
            return value;
        }
    }

    public class Template
    {
        /// <summary>
        /// Only these tokens are read. The library's #if, #set, ${name} and property references
        /// stay plain text here. For example, $a.b writes the value of $a followed by the text
        /// ".b".
        /// </summary>
        static readonly Regex Token = new Regex(@"#foreach\s*\(\s*\$(\w+)\s+in\s+\$(\w+)\s*\)|#end|\$(!?)(\w+)");
        readonly string text;
        readonly MatchCollection tokens;

        internal Template(string text)
        {
            this.text = text;
            tokens = Token.Matches(text);
        }

        public void Merge(IContext context, TextWriter writer)
        {
            int k = 0;
            Render(ref k, 0, context, writer);
        }

        // Writes from pos up to the #end closing this block (or the end); returns the position after it, k left on that #end.
        int Render(ref int k, int pos, IContext context, TextWriter writer)
        {
            for (; k < tokens.Count; k++)
            {
                var m = tokens[k];
                writer?.Write(text.Substring(pos, m.Index - pos));
                pos = m.Index + m.Length;
                if (m.Value == "#end")
                {
                    return pos;
                }
                if (m.Groups[1].Success)
                {
                    var items = new List<object>();
                    if (writer != null && context.Get(m.Groups[2].Value) is IEnumerable list)
                    {
                        foreach (var item in list)
                        {
                            items.Add(item);
                        }
                    }
                    int first = k + 1, end = pos;
                    if (items.Count == 0)
                    {
                        k = first;
                        end = Render(ref k, pos, context, null);
                    }
                    foreach (var item in items)
                    {
                        k = first;
                        context.Put(m.Groups[1].Value, item);
                        end = Render(ref k, pos, context, writer);
                    }
                    pos = end;
                }
                else
                {
                    writer?.Write(context.Get(m.Groups[4].Value) ?? (m.Groups[3].Value == "!" ? "" : m.Value));
                }
            }
            writer?.Write(text.Substring(pos));
            return text.Length;
        }
    }
}

namespace NVelocity.App
{
    public class VelocityEngine
    {
        string path;

        public void Init(ExtendedProperties properties)
        {
            path = (string)properties["file.resource.loader.path"];
        }

        // A name that leads out of the loader path is not found.
        public Template GetTemplate(string name)
        {
            string file = Path.GetFullPath(Path.Combine(path, name));
            if (!file.StartsWith(Path.GetFullPath(path) + Path.DirectorySeparatorChar))
            {
                // The library reports a missing template with its ResourceNotFoundException. This
                // stub throws FileNotFoundException instead, and a missing file also fails from
                // ReadAllText.
                throw new FileNotFoundException("Template not found", name);
            }
            return new Template(File.ReadAllText(file));
        }
    }
}
