/*
 * Handles the signup entry points. Router turns the URL's national and group mapping names into
 * numeric IDs, checks or obtains a JWT, looks up the form template and redirects to a named route
 * carrying the model. Index then re-checks the token and IDs before showing the signup view. Both
 * actions share three private validators that return an ErrorModel for the first broken rule or
 * null, and each caller stops at the first non-null result. Router never redirects to the error
 * page; a failed check only leaves the token empty in the redirected model.
 */
using BH.API.Identity.Client.NetCore;
using BH.Signup.Core;
using BH.Signup.Core.Domain;
using BH.Signup.Core.Models;
using BH.Signup.Core.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Signup.Pelneno.Com.Controllers
{
    public class HomeController : Controller
    {
        public HomeController(IOptions<IdentityProxySettings> identityProxySettings, IFormTemplateClientMapService templateClientMapService, IClientMappingsService clientMappingService, ITokenService tokenService, ILogService logService)
        {
            IdentitySettings = identityProxySettings.Value;
            TemplateClientMapService = templateClientMapService;
            ClientMappingService = clientMappingService;
            TokenService = tokenService;
            LogService = logService;
        }

        public IdentityProxySettings IdentitySettings { get; private set; }
        public IFormTemplateClientMapService TemplateClientMapService { get; private set; }
        public IClientMappingsService ClientMappingService { get; private set; }
        public ITokenService TokenService { get; private set; }
        public ILogService LogService { get; private set; }

        /// <summary>
        /// Fails only when a user is named (UserID and UserType both set) but no JWT came with the
        /// request; it is the one error flagged LogError, and anonymous requests always pass.
        /// </summary>
        private ErrorModel ValidateUserRequest(SubscriptionInitModel model)
        {
            //Check for valid userID/UserType
            if (!string.IsNullOrWhiteSpace(model.UserID) && !string.IsNullOrWhiteSpace(model.UserType))
            {
                //Checkf for a JWT
                if (string.IsNullOrWhiteSpace(model.Jwt))
                {
                    return new ErrorModel() { ErrorCode = "401.01", ErrorMessage = "Invalid request, token not found.", LogError = true };
                }
            }

            return null;
        }

        /// <summary>
        /// Decodes the token and returns its expiry as Unix time through expires, which is set even
        /// when a mismatch follows. It then compares the natid, chapid, userid and usertype claims
        /// in that order, returning the first mismatch as a 403 error.
        /// </summary>
        private ErrorModel ValidateTokenClaimsWithRouteValues(SubscriptionInitModel model, int natID, int groupID, string jwtToken, out long expires)
        {
            //Get the claims
            var claims = TokenService.DecodeJwtToken(jwtToken);
            expires = claims.Expires.ToUnixTime();

            //Compare Claims Values with Route Values.
            string chapID = claims?.Claims?.FirstOrDefault(c => c.Key == "chapid").Value;
            // An absent claim yields a default pair whose Value is null, so each is turned into an
            // empty string; a missing natid becomes "" and never equals natID.ToString().
            if (chapID == null)
            {
                chapID = string.Empty;
            }
            string nationID = claims?.Claims?.FirstOrDefault(c => c.Key == "natid").Value;
            if (nationID == null)
            {
                nationID = string.Empty;
            }
            string userID = claims?.Claims?.FirstOrDefault(c => c.Key == "userid").Value;
            if (userID == null)
            {
                userID = string.Empty;
            }
            string userType = claims?.Claims?.FirstOrDefault(c => c.Key == "usertype").Value;
            if (userType == null)
            {
                userType = string.Empty;
            }

            //Match nationalID in token with mapped nationalID.
            if (natID.ToString() != nationID)
            {
                // IDs are compared as text, so natID 12 matches only the claim "12", not "012".
                return new ErrorModel() { ErrorCode = "403.01", ErrorMessage = "Invalid request, national mismatch." };
            }

            //Match groupID in token with mapped groupID.
            else if (groupID.ToString() != chapID)
            {
                return new ErrorModel() { ErrorCode = "403.02", ErrorMessage = "Invalid request, group mismatch." };
            }

            //Compare userID in token with request userID.
            else if ((model.UserID ?? "0") != userID)
            {
                // A request without UserID is compared as "0", the same value Router sends as
                // UserId when it requests a token for an anonymous visitor.
                return new ErrorModel() { ErrorCode = "403.03", ErrorMessage = "Invalid request, user mismatch." };
            }

            //Compare userType in token with request userType.
            else if ((model.UserType ?? "bh") != (string.IsNullOrWhiteSpace(userType) ? "bh" : userType))
            {
                // Both sides fall back to "bh", so a missing request UserType matches an empty or
                // whitespace usertype claim.
                return new ErrorModel() { ErrorCode = "403.04", ErrorMessage = "Invalid request, user type mismatch." };
            }

            //No error return null
            return null;
        }

        /// <summary>
        /// An unresolved ID arrives as 0 (Router maps unknown names to 0, Index turns null into 0),
        /// so anything of 0 or below is rejected, the national ID first.
        /// </summary>
        private ErrorModel ValidateClientMappings(int natID, int groupID)
        {
            //Evaluate natID mapping.
            if (natID <= 0)
            {
                return new ErrorModel() { ErrorCode = "400.01", ErrorMessage = "Invalid client mapping url values." };
            }

            //Evaluate groupID mapping.
            else if (groupID <= 0)
            {
                return new ErrorModel() { ErrorCode = "400.02", ErrorMessage = "Invalid client mapping url values." };
            }

            //No error return null
            return null;
        }

        /// <summary>
        /// Set-up the signup.
        /// </summary>
        /// <param name="model">Subscription init model</param>
        /// <returns>The signup view, or a redirect to the error page.</returns>
        [HttpGet]
        public async Task<IActionResult> Index(SubscriptionInitModel model)
        {
            int natID = model.NatID ?? 0, groupID = model.GroupID ?? 0;
            ErrorModel errorModel = null;
            // Stays 0 unless the claim check runs, and 0 is always in the past, so the expiry
            // check can pass only after the claims were read.
            long expires = 0;

            //Check for a JWT.
            if (string.IsNullOrWhiteSpace(model.Jwt))
            {
                errorModel = new ErrorModel() { ErrorCode = "401.03", ErrorMessage = "Invalid token,  your request is not valid." };
            }

            //Validate Authentication Token and Client Mappings.
            if (errorModel == null)
            {
                // A JWT is known to be present here, so ValidateUserRequest passes and both
                // branches run the same mapping and claim checks.
                if (!string.IsNullOrWhiteSpace(model.UserID) && !string.IsNullOrWhiteSpace(model.UserType))
                {
                    errorModel = ValidateUserRequest(model);
                    if (errorModel == null)
                    {
                        errorModel = ValidateClientMappings(natID, groupID);
                        if (errorModel == null)
                        {
                            errorModel = ValidateTokenClaimsWithRouteValues(model, natID, groupID, model.Jwt, out expires);
                        }
                    }
                }
                else
                {
                    errorModel = ValidateClientMappings(natID, groupID);
                    if (errorModel == null)
                    {
                        errorModel = ValidateTokenClaimsWithRouteValues(model, natID, groupID, model.Jwt, out expires);
                    }
                }
            }

            //Validate the UTC Expiration date.
            if (errorModel == null)
            {
                // A token is rejected from its expiry instant onward, the exact instant included.
                if (expires <= DateTime.UtcNow.ToUnixTime())
                {
                    errorModel = new ErrorModel() { ErrorCode = "401.02", ErrorMessage = "Authentication token has expired,  your request is no longer valid." };
                }
            }

            //Check for any error messages.
            if (errorModel != null)
            {
                //Log the error if there is one.
                if (errorModel.LogError == true)
                {
                    // Only errors flagged LogError are logged, with the request path and no
                    // exception. The redirect then passes the ErrorModel's properties as route
                    // values, which ErrorsController.Error binds back into its model.
                    await LogService.Log(new LogRequest() { Comment = errorModel.ErrorMessage, Exception = null, Method = this.GetType().GetMethod("Index"), Path = HttpContext.Request.Path, UserID = 0 });
                }

                //Send the request to a single error page which can handle all errors.
                return RedirectToAction("Error", "Errors", errorModel);
            }

            // Reached only with a JWT present, positive IDs, matching claims and an unexpired
            // token.
            return View();
        }

        /// <summary>
        /// Redirect to Set-up.
        /// </summary>
        /// <param name="model">Subscription init model</param>
        /// <returns>A redirect to the signup route.</returns>
        [HttpGet]
        public async Task<IActionResult> Router(SubscriptionInitModel model)
        {
            //Resolve Client Mappings and validate or create the Authentication Token.
            ErrorModel errorModel = null;
            // Stays null when a named user's request fails ValidateUserRequest, so the mappings
            // are fetched after the branches instead.
            Dictionary<string, int> mappings = null;
            var token = string.Empty;
            long expires = 0;

            if (!string.IsNullOrWhiteSpace(model.UserID) && !string.IsNullOrWhiteSpace(model.UserType))
            {
                errorModel = ValidateUserRequest(model);
                if (errorModel == null)
                {
                    // Mapping names are looked up lower-cased, so NatMap "East" is found only
                    // under "east"; a missing name sets the ID to 0, which ValidateClientMappings
                    // then rejects.
                    mappings = await ClientMappingService.GetUrlMappingValues(model.NatMap, model.GroupMap);
                    model.NatID = mappings.ContainsKey(model.NatMap.ToLower()) ? mappings.First(m => m.Key == model.NatMap.ToLower()).Value : 0;
                    model.GroupID = mappings.ContainsKey(model.GroupMap.ToLower()) ? mappings.First(m => m.Key == model.GroupMap.ToLower()).Value : 0;

                    errorModel = ValidateClientMappings(model.NatID ?? 0, model.GroupID ?? 0);
                    if (errorModel == null)
                    {
                        errorModel = ValidateTokenClaimsWithRouteValues(model, model.NatID ?? 0, model.GroupID ?? 0, model.Jwt, out expires);
                        // A JWT that fails the claim checks is dropped rather than reported,
                        // leaving the token empty.
                        token = errorModel == null ? model.Jwt : string.Empty;
                    }
                }
            }
            else
            {
                mappings = await ClientMappingService.GetUrlMappingValues(model.NatMap, model.GroupMap);
                model.NatID = mappings.ContainsKey(model.NatMap.ToLower()) ? mappings.First(m => m.Key == model.NatMap.ToLower()).Value : 0;
                model.GroupID = mappings.ContainsKey(model.GroupMap.ToLower()) ? mappings.First(m => m.Key == model.GroupMap.ToLower()).Value : 0;

                errorModel = ValidateClientMappings(model.NatID ?? 0, model.GroupID ?? 0);
                if (errorModel == null)
                {
                    // An anonymous visitor's JWT is checked like a user's; without one, a new
                    // signup token is requested for the resolved IDs with user ID "0" and no user
                    // type.
                    if (!string.IsNullOrWhiteSpace(model.Jwt))
                    {
                        errorModel = ValidateTokenClaimsWithRouteValues(model, model.NatID ?? 0, model.GroupID ?? 0, model.Jwt, out expires);
                        token = errorModel == null ? model.Jwt : string.Empty;
                    }
                    else
                    {
                        var response = await TokenService.GetSignupToken(new SignupTokenCreateRq()
                        {
                            NationalId = model.NatID ?? 0,
                            GroupId = model.GroupID ?? 0,
                            UserId = "0",
                            UserType = string.Empty,
                            AdminId = 0
                        });

                        // The issued token is used only if the response carries a non-blank value;
                        // otherwise token stays empty.
                        if (response.Data != null && response.Data.Token != null && !string.IsNullOrWhiteSpace(response.Data.Token.Value))
                        {
                            token = response.Data.Token.Value;
                            expires = response.Data.Token.Expires;
                        }
                    }
                }
            }
            // Overwrites the incoming JWT, so a rejected or missing token reaches the next route
            // as empty.
            model.Jwt = token;

            if (mappings == null)
            {
                mappings = await ClientMappingService.GetUrlMappingValues(model.NatMap, model.GroupMap);
                model.NatID = mappings.ContainsKey(model.NatMap.ToLower()) ? mappings.First(m => m.Key == model.NatMap.ToLower()).Value : 0;
                model.GroupID = mappings.ContainsKey(model.GroupMap.ToLower()) ? mappings.First(m => m.Key == model.GroupMap.ToLower()).Value : 0;
            }

            // Uses the national ID, which is 0 when the mapping lookup failed.
            model.FormTemplateID = await TemplateClientMapService.GetFormTemplateIDForNationalID(model.NatID ?? 0);

            // Requests without a UserID use the index-nat-and-group route and all others
            // index-nat-and-group-and-user; the model's properties, including the token and
            // FormTemplateID, become the route values.
            return string.IsNullOrWhiteSpace(model.UserID) ? RedirectToRoute("index-nat-and-group", model)
                : RedirectToRoute("index-nat-and-group-and-user", model);
        }
    }
}
