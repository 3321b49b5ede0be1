/*
 * Source of a session request: an MVC controller or Web API.
 */
namespace obderio.Web
{
    public enum RequestClient
    {
        Mvc,
        WebApi,
    }
}
