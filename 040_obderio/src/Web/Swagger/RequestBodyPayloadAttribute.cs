using System;

namespace obderio.Web.Swagger
{
    /// <summary>
    /// Marks an API action that reads its arguments from the raw request body itself (JSON) instead
    /// of from bound parameters, so an API description shows a body payload for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RequestBodyPayloadAttribute : Attribute
    {
    }
}
