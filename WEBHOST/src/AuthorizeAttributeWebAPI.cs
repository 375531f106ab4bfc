/*
 * Empty subclass of Web API's AuthorizeAttribute; it inherits all authorization behaviour
 * unchanged.
 */
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Net.Http;
using System.Security.Principal;
using SBase;

public class AuthorizeAttributeWebAPI : AuthorizeAttribute
{
}
