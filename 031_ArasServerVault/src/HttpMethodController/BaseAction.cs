/*
 * Base for request actions: Execute stores the supplied context and rejects null, so a subclass
 * that calls the base first can then read Request through the stored context.
 */
using System;

namespace Aras.Server.Vault.HttpMethodController
{
    internal abstract class BaseAction
    {
        protected ActionContext ActionContext { get; set; }

        protected IHttpRequest Request => ActionContext.Request;

        public virtual void Execute(ActionContext actionContext)
        {
            Initialize(actionContext);
        }

        protected virtual void Initialize(ActionContext actionContext)
        {
            if (actionContext == null)
            {
                throw new ArgumentNullException(nameof(actionContext));
            }

            ActionContext = actionContext;
        }
    }
}
