/*
 * Builds a JavaScript function as a sequence of child fragments. The constructor emits the header,
 * function name(, followed by the comma-separated parameters and then ) {. AppendStatement then
 * adds statements after that header.
 */
namespace Teltera.AdHoc.Toolkits
{
    class JavascriptFunction: JavascriptObject
    {
        private bool hasStatements = false;

        /// <summary>
        /// Marks the statement for indentation. From the second statement on, it inserts an empty
        /// constant flagged true before the statement, and it returns this so calls can chain.
        /// </summary>
        internal JavascriptFunction AppendStatement(JavascriptObject @object)
        {
            @object.IndentMe = true;
            if (hasStatements)
                children.Add(new JavascriptConstant("", true)); 
            
            children.Add(@object);
            hasStatements = true;
            return this;
        }

        internal JavascriptFunction(string name, params JavascriptObject[] @params) : base(null)
        {
            closure = true;
            // A null or empty name produces an anonymous header, function(.
            children.Add(new JavascriptConstant("function" + (string.IsNullOrEmpty(name) ? "" : " " + name)  + "(", false));
            for (var a = 0; a < @params.Length; a++)
            { 
                children.Add(@params[a]);
                if (a < @params.Length - 1)
                    children.Add(new JavascriptConstant(",", false));
            }
            children.Add(new JavascriptConstant(") {", false));
            children.Add(new JavascriptConstant("", true));

          }
    }
}
