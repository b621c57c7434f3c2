// Stands in for Owin.dll's IAppBuilder (the Owin package is not served).
using System;
using System.Collections.Generic;

namespace Owin
{
	public interface IAppBuilder
	{
		IDictionary<string, object> Properties { get; }

		IAppBuilder Use(object middleware, params object[] args);

		object Build(Type returnType);

		IAppBuilder New();
	}
}
