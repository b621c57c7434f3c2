/*
 * Runs one conversion task, sent as AML, through a SOAP web method. Database name and credentials
 * come from request headers, and the Innovator URL comes from the ConversionServer configuration
 * section. After login, the task is loaded into an Item, and a converter is created from the
 * rule's converter type name. The converter runs inside a per-task folder under the application's
 * temp folder. The connection is logged out whether conversion succeeds or fails, and any
 * exception is traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.Services;
using Aras.IOM;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Models;
using System.IO;
using System.Runtime.Remoting;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Exceptions;
using System.Diagnostics.CodeAnalysis;

namespace Aras.ConversionFramework.ConversionServer
{
    [WebService(Namespace = "http://www.aras.example/Conversion")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]    
    public class ConversionService : WebService
    {
        /// <summary>
        /// Checks every argument before connecting, so a missing header is reported as
        /// ArgumentNullException instead of a failed login.
        /// </summary>
        private static HttpServerConnection GetConnectionToInnovatorServer(Uri innovatorUrl, string dbName, 
            string userName, string password)
        {
            if (innovatorUrl == null)
                throw new ArgumentNullException("innovatorUrl");

            if (string.IsNullOrEmpty(dbName))
                throw new ArgumentNullException("dbName");

            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException("password");

            HttpServerConnection conn = IomFactory.CreateHttpServerConnection(innovatorUrl.AbsoluteUri, dbName, userName, password);
            Item result = conn.Login();

            // A login that returns an error item is thrown as ItemErrorException, so callers never
            // receive an unauthenticated connection.
            if (result.isError())
            {
                throw new ItemErrorException(result);
            }

            return conn;
        }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [WebMethod]
        public List<FileConversionResult> Convert(string taskAML)
        {
            try
            {
                ConversionServerConfigurationSection configuration = (ConversionServerConfigurationSection)
                    ConversionConfigurationManager.GetInstance().GetConverterConfiguration().GetSection("ConversionServer");

                string dbName = Context.Request.Headers["DB"];
                string userName = Context.Request.Headers["AUTHUSER"];
                string password = Context.Request.Headers["AUTHPASSWORD"];

                // The connection is opened outside the inner try, so the finally block calls
                // Logout only after a login succeeded.
                HttpServerConnection innServerConn = GetConnectionToInnovatorServer(configuration.InnovatorServer.Url, dbName, userName, password);
                try
                {
                    Item taskAsItem = new Innovator(innServerConn).newItem();
                    taskAsItem.loadAML(taskAML);

                    ConversionTask task = new ConversionTask { Item = taskAsItem };

                    var tempRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp"));
                    var tempFolder = Path.GetFullPath(Path.Combine(tempRoot, task.ID));
                    // The added trailing separator rejects IDs such as "..\x" that resolve outside
                    // the root, and also a sibling folder like "temp2" that merely starts with
                    // "temp".
                    if (!tempFolder.StartsWith(tempRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException("Task ID does not name a folder inside the temp folder.", "taskAML");

                    // The converter is disposed before the sandbox, so it lets go of its files
                    // before the folder is deleted.
                    using (new SandboxFolder(tempFolder))
                    using (IConverter converter = ConverterCreator.Create(task.Rule.ConverterType.Name))
                    {
                        ConversionContext context = new ConversionContext(innServerConn, task, tempFolder);
                        // The List constructor enumerates the results at once, so any lazy
                        // conversion work finishes before the converter and sandbox are disposed.
                        return new List<FileConversionResult>(converter.Convert(context));
                    }
                }
                finally
                {
                    innServerConn.Logout();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString(), "ConversionService_Convert");                
                // A bare throw rethrows the original exception with its stack trace after it is
                // written to the trace log.
                throw;
            }
        }
  }
}
