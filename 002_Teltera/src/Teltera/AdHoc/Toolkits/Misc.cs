/*
 * Supports building JavaScript text. Indentation tracks a nesting level and yields tab prefixes
 * and line breaks, or empty prefixes and spaces when inactive. JavascriptPrimitive.Render writes a
 * node's body, its children and an optional closing brace, all through one shared Indentation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Teltera.AdHoc.Database;
using System.Web.UI;
using System.Data.SqlClient;
using Npgsql;
using Teltera.AdHoc.Geodata;

namespace Teltera.AdHoc.Toolkits
{
    internal class Indentation
    {
        internal readonly bool Active;
        private int level;
        private const string Initial = "\t";
        private const string LevelIndent = "\t";

        internal string Enter()
        {
            level++;
            return Get();
        }

        internal string Exit()
        {
            if (level > 0)
                level--;
            // The level never drops below zero; the returned text starts a new line at the outer
            // level.
            return NewLine() + Get();
        }

        /// <summary>
        /// Active output is one base tab plus one per level, so level 2 gives three tabs.
        /// </summary>
        internal string Get()
        {
            if (!Active)
                return "";
            StringBuilder builder = new StringBuilder(Initial);
            for (int i = 0; i < level; i++)
                builder.Append(LevelIndent);
            return builder.ToString();
        }

        internal string NewLine()
        {
            return Active ? "\n" : " ";
        }

        internal Indentation(bool active)
        {
            Active = active;
        }
    }

    internal class JavascriptConstant : JavascriptPrimitive
    {
        internal JavascriptConstant(string body, bool newLineAfter = false)
        {
            this.newLineAfter = newLineAfter;
            this.body = body;
        }
    }

    internal abstract class JavascriptPrimitive
    {
        protected bool newLineAfter;
        protected bool closure;
        protected string body;
        protected List<JavascriptPrimitive> children;
        internal bool IndentMe;

        internal virtual void Render(StringBuilder writer, Indentation indent)
        {
            // Enter's prefix is discarded here and only the raised level matters, so children
            // render one level deeper and Exit puts the closing brace back at the outer level.
            if (closure)
                indent.Enter();
            if (IndentMe)
                writer.Append(indent.Get());
            writer.Append(body);
            if (children != null)
                foreach (JavascriptPrimitive child in children) child.Render(writer, indent);
            if (newLineAfter)
                writer.Append(indent.NewLine());
            if (closure)
                writer.Append(indent.Exit() + "}");
        }
    }
}
