/*
 * Maps an action name to a new controller for each request. The constructor builds one Innovator
 * wrapper and one exception module from the given Innovator and call context. Every controller it
 * creates shares these, along with the content type cache. Only the add controller also receives
 * the raw call context.
 */
namespace Aras.CMF.PublicAPI
{
    using Aras.IOM;
    using Aras.Server.Core;

    internal class ControllerFactory : IControllerFactory
    {
        private readonly ICallContextInternal callContext;
        private readonly IContentTypeCache cache;
        private readonly IExceptionModule exceptionModule;
        private readonly IInnovatorContext innovatorContext;

        internal ControllerFactory(Innovator innovator, ICallContextInternal callContext, IContentTypeCache cache)
        {
            this.callContext = callContext;
            this.cache = cache;
            // The wrapper is needed only to build the exception module and is not kept.
            CallContextWrapper callContextWrapper = new CallContextWrapper(callContext);
            this.innovatorContext = new InnovatorWrapper(innovator);
            this.exceptionModule = new ExceptionModule(this.innovatorContext, callContextWrapper);
        }

        public IActionController GetController(string action)
        {
            if (!string.IsNullOrEmpty(action))
            {
                IActionController controller = null;
                // Upper-casing makes the match case-insensitive, so "cmf_GetElement" selects
                // GetElementController.
                switch (action.ToUpperInvariant())
                {
                    case "CMF_ADDELEMENT":
                        controller = new AddElementController(this.innovatorContext, this.callContext, this.exceptionModule, this.cache);
                        break;
                    case "CMF_GETELEMENT":
                        controller = new GetElementController(this.innovatorContext, this.exceptionModule, this.cache);
                        break;
                    case "CMF_GETDOCUMENT":
                        controller = new GetDocumentController(this.innovatorContext, this.exceptionModule, this.cache);
                        break;
                    case "CMF_UPDATEELEMENT":
                        controller = new UpdateElementController(this.innovatorContext, this.exceptionModule, this.cache);
                        break;
                    case "CMF_DELETEELEMENT":
                        controller = new DeleteElementController(this.innovatorContext, this.exceptionModule, this.cache);
                        break;
                }

                // An unrecognised action leaves controller null, so callers get null for unknown
                // names as well as for null or empty ones.
                return controller;
            }

            return null;
        }
    }
}
