/*
 * Fluent builder for JavaScript expression text. Each method appends constant fragments and
 * argument objects to children and returns the same object, so calls chain. For example,
 * Method("push", x).End() appends .push(, then x, then ), then ;.
 */
using System.Collections.Generic;

namespace Teltera.AdHoc.Toolkits
{
    class JavascriptObject : JavascriptPrimitive
    {
        /// <summary>
        /// Appends a call on the current expression: an opening parenthesis, the arguments
        /// separated by commas, then a closing parenthesis.
        /// </summary>
        internal JavascriptObject Exec(params JavascriptObject[] @params)
        {
             children.Add(new JavascriptConstant("(", false));
            for (var a = 0; a < @params.Length; a++)
            {
                children.Add(@params[a]);
                if (a < @params.Length - 1)
                    children.Add(new JavascriptConstant(",", false));
            }
            children.Add(new JavascriptConstant(")", false));
            return this;
        }

        internal JavascriptObject Method(string name, params JavascriptObject[] @params)
        {
            children.Add(new JavascriptConstant("." + name + "(", false));
            for (var a = 0; a < @params.Length; a++)
            {
                children.Add(@params[a]);
                if (a < @params.Length - 1)
                    children.Add(new JavascriptConstant(",", false));
            }
            children.Add(new JavascriptConstant(")", false));
            return this;
        }

        /// <summary>
        /// Appends a semicolon to end the statement; it is virtual, so derived types can override
        /// it.
        /// </summary>
        internal virtual JavascriptObject End()
        {
            children.Add(new JavascriptConstant(";", false));
            return this;
        }

        /// <summary>
        /// Each instance gets its own empty children list. body keeps the text passed in, which may
        /// be null, as JavascriptFunction passes.
        /// </summary>
        internal JavascriptObject(string body)
        {
            children = new List<JavascriptPrimitive>();
            this.body = body;
        }

       
    }


}
