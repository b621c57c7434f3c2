/*
 * A scope Name a token must carry for requests matching OnUrl and OnSoapAction; a null or empty
 * condition matches any request.
 */
namespace Aras.OAuth.TokenValidation
{
    internal class RequiredScope
    {
        internal RequiredScope(string name, string onUrl = null, string onSoapAction = null)
        {
            this.Name = name;
            this.OnUrl = onUrl;
            this.OnSoapAction = onSoapAction;
        }

        internal string Name { get; }

        internal string OnUrl { get; }

        internal string OnSoapAction { get; }
    }
}
