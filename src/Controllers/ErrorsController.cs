/*
 * Renders the shared error page, both for unhandled exceptions re-executed by the exception
 * handler and for validation failures that HomeController redirects here with an ErrorModel in the
 * route values.
 */
using BH.Signup.Core.Domain;
using BH.Signup.Core.Models;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;
using System.Threading.Tasks;

namespace Signup.Pelneno.Com.Controllers
{
    public class ErrorsController : Controller
    {
        public ErrorsController(ILogService logService)
        {
            LogService = logService;
        }

        public ILogService LogService { get; private set; }

        public async Task<IActionResult> Error(ErrorModel incomingModel)
        {
            var exceptionHandlerFeature = HttpContext.Features.Get<IExceptionHandlerFeature>();

            int RTEID = 0;
            // The feature exists only when the exception handler re-executes the request, so
            // redirected validation errors log nothing and keep RTEID at 0.
            if (exceptionHandlerFeature != null)
            {
                RTEID = await LogService.Log(new LogRequest()
                {
                    Exception = exceptionHandlerFeature.Error,
                    Comment = "",
                    Method = this.GetType().GetMethod("Error"),
                    Path = "/Error",
                    UserID = 0
                });
            }

            var model = incomingModel ?? new ErrorModel();
            model.RTEID = RTEID;

            return View(model);
        }
    }
}
