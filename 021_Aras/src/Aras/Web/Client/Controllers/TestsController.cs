/*
 * Hosts test pages and small session probes. Index checks the view name as the other view
 * controllers do, and passes the test case name that IncludeTestsConfig gives for the requested
 * test. SetSession writes a value under a required session, and GetSession reads it back under a
 * read-only session after a delay. GetSessionDeny has no session attribute, so under
 * CustomControllerFactory its Session is null and it answers 500.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Web.Mvc;
using System.Web.SessionState;
using Aras.Client.Core;

namespace Aras.Web.Client.Controllers
{
    /// <summary>
    /// Carries the requested test name and its resolved test case to the view.
    /// </summary>
    public class TestsModel
    {
        public string TestCase { get; set; }

        public string TestName { get; set; }
    }

    public class TestsController : Controller
    {
        public ActionResult Index(string view, string testName)
        {
            if (!IsRelativeViewName(view))
            {
                return HttpNotFound();
            }

            string testCaseName = Aras.Client.Core.IncludeTestsConfig.Instance.GetTestCaseName(testName);

            return View(view, new TestsModel { TestCase = testCaseName, TestName = testName });
        }

        /// <summary>
        /// Same rule as the other view controllers: rooted paths, .. and colons are refused, and
        /// null is allowed.
        /// </summary>
        private static bool IsRelativeViewName(string view)
        {
            if (view == null)
            {
                return true;
            }

            return !view.StartsWith("~", StringComparison.Ordinal)
                && !view.StartsWith("/", StringComparison.Ordinal)
                && !view.StartsWith("\\", StringComparison.Ordinal)
                && view.IndexOf("..", StringComparison.Ordinal) < 0
                && view.IndexOf(':') < 0;
        }

        [ActionSessionState(SessionStateBehavior.Required)]
        public ActionResult SetSession(string key)
        {
            // Stored under one fixed key shared by all three session actions.
            Session["TestSession"] = key;

            return Json(Session["TestSession"], JsonRequestBehavior.AllowGet);
        }

        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "100*sleep")]
        [ActionSessionState(SessionStateBehavior.ReadOnly)]
        public ActionResult GetSession(int sleep)
        {
            // The delay is in tenths of a second: sleep 5 waits 500 ms.
            Thread.Sleep(100 * sleep);

            return Json(Session["TestSession"], JsonRequestBehavior.AllowGet);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public ActionResult GetSessionDeny()
        {
            // A disabled session leaves Session null, which is reported as status 500 with no
            // body.
            if (Session == null)
            {
                this.Response.StatusCode = 500;
                return null;
            }

            return Json(Session["TestSession"], JsonRequestBehavior.AllowGet);
        }
    }
}
