/*
 * Exposes the current session's runtime object model and repository web services over HTTP under
 * api/v1. GET reads the globals and variables or evaluates a path, POST calls a method or a web
 * service, and PUT assigns a value to a path. The session is resolved once, when the controller is
 * built, and every other member reads the repository and runtime environment through it. Parser
 * and service calls run inside a scope that marks the session's active client as WebApi. Failures
 * inside an action are caught and returned as 400 responses carrying the exception message.
 */
using obderio.Models.WebApi;
using obderio.Utility;
using obderio.Web;
using obderio.Web.Extensions;
using obderio.Web.Swagger;
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace obderio.Controllers
{
    [RoutePrefix("api/v1")]
    public class NewlookApiController : ApiController
    {
        public const string NoWebServiceFound = "No web service with that name.";

        public IHttpSession Session { get; }

        /// <summary>
        /// Gets the session from the current HTTP context, creating it when missing or recreating
        /// it when destroyed. A license exception propagates unchanged. Any other failure,
        /// including the InvalidOperationException raised when no session is returned, becomes a
        /// 404 response with a fixed message.
        /// </summary>
        private static IHttpSession GetSessionFromContext()
        {
            try
            {
                if (!HttpContextManager.Current.TryGetSession(SessionOptions.RecreateWhenDestroyed | SessionOptions.CreateWhenMissing, out IHttpSession session))
                {
                    throw new InvalidOperationException();
                }

                return session;
            }
            catch (Exception ex) when (!(ex is LicenseException))
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    Content = new StringContent("Error during accessing session.")
                });
            }
        }

        public NewlookApiController() : this(GetSessionFromContext())
        {
        }

        public NewlookApiController(IHttpSession session)
        {
            Session = session;
        }

        protected SidRepository Repository
        {
            get { return Session.Resources.Repository; }
        }

        protected IApplicationRuntimeEnvironment RuntimeEnvironment
        {
            get { return Session.RuntimeEnvironment; }
        }

        // Returns the VariableManager associated with the current session's parser environment.
        public IVariableManager VariableManager
        {
            get
            {
                try
                {
                    // Any failure reading the variable manager is turned into a 404 response
                    // rather than surfacing the original exception.
                    return RuntimeEnvironment.VariableManager;
                }
                catch (Exception)
                {
                    throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                    {
                        Content = new StringContent("Error during accessing Variable.")
                    });
                }
            }
        }

        // GET api/v1
        [Route("")]
        [HttpGet]
        public IHttpActionResult Index(int depth = ObjectModelFactory.DefaultDepth)
        {
            // A SortedList returns its keys in alphabetical order. Add throws if a global and a
            // variable share a name, and the catch turns that into a 400.
            SortedList<string, object> model = new SortedList<string, object>();
            try
            {
                RuntimeEnvironment.Globals.ForEach(global =>
                {
                    ObjectMetaInfo typeInfo = ObjectMetaInfoRegistry.Get(global);
                    // Each global is evaluated from its registered metadata, starting at level 0
                    // and going down to the requested depth.
                    model.Add(ObjectMetaInfo.GetName(global), ObjectModelFactory.EvaluateObjectMetaInfo(typeInfo, global, 0, depth));
                    return true;
                });

                foreach (var v in VariableManager)
                {
                    model.Add(v.Name, ObjectModelFactory.Create(v));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok(model);
        }

        // GET api/v1/parentobject.childobject
        [Route("{*objectModelPaths}")]
        [HttpGet]
        public async Task<IHttpActionResult> Get(string objectModelPaths, int depth = ObjectModelFactory.DefaultDepth)
        {
            object model = null;
            try
            {
                Value value;
                using (new HttpSession.ScopeActiveRequestClientType(Session as HttpSession, RequestClient.WebApi))
                {
                    // The catch-all route passes everything after api/v1 as a dotted object path,
                    // which is evaluated against the session's runtime environment.
                    value = await ParserHelper.CalculateGet(RuntimeEnvironment, objectModelPaths);
                }

                model = ObjectModelFactory.Create(value, depth);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok(model);
        }

        // GET api/v1/webservices
        [Route("webservices")]
        [HttpGet]
        public async Task<IHttpActionResult> GetWebServices()
        {
            object model = null;
            try
            {
                IEnumerable<IWebService> webServices;
                using (new HttpSession.ScopeActiveRequestClientType(Session as HttpSession, RequestClient.WebApi))
                {
                    // Task.FromResult only wraps the repository's synchronous list so it can be
                    // awaited.
                    webServices = await Task.FromResult(Repository.WebServices.WebServices);
                }

                model = ObjectModelFactory.Create(webServices);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok(model);
        }

        // GET api/v1/webservices/websevicename
        [Route("webservices/{webServiceName}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetWebService(string webServiceName)
        {
            object model = null;
            try
            {
                IWebService webservice;
                using (new HttpSession.ScopeActiveRequestClientType(Session as HttpSession, RequestClient.WebApi))
                {
                    webservice = await FindWebService(webServiceName);
                    if (webservice == null)
                    {
                        // A missing service is thrown so that the shared catch turns it into a 400
                        // response carrying NoWebServiceFound.
                        throw new Exception(NoWebServiceFound);
                    }
                }

                model = ObjectModelFactory.Create(webservice);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok(model);
        }

        // POST api/v1/parentobject.metmod
        [RequestBodyPayload]
        [Route("{*objectModelPaths}")]
        [HttpPost]
        public async Task<IHttpActionResult> Post(string objectModelPaths)
        {
            object model = null;
            Value outputValue = new Value();

            try
            {
                // The callback runs only when the body is not a JSON array. In that case the JSON
                // object's members are matched by name to the parameters of the target method.
                var parameterValues = await ReadInput((json) =>
                {
                    return PopulateParameterFrom(json, objectModelPaths);
                });

                using (new HttpSession.ScopeActiveRequestClientType(Session as HttpSession, RequestClient.WebApi))
                {
                    // An array body becomes the method's positional arguments in the order they
                    // were sent.
                    outputValue = await ParserHelper.CalculateMethod(RuntimeEnvironment, objectModelPaths, parameterValues?.ToArray());
                }

                model = ObjectModelFactory.Create(outputValue, ObjectModelFactory.DefaultDepth);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            // A call that returns a null value answers with 204 No Content instead of an empty
            // 200.
            if (outputValue.IsNull)
            {
                return ResponseMessage(new HttpResponseMessage(HttpStatusCode.NoContent));
            }

            return Ok(model);
        }

        /// <summary>
        /// Chooses how the request body becomes an argument list. A body whose first character is
        /// "[" is deserialized as a positional list. Any other body, including an empty one or one
        /// with leading whitespace, is handed to the callback.
        /// </summary>
        private async Task<List<object>> ReadInput(Func<string, List<object>> popuplateParameterFunc) 
        {
            string json = await Request.Content.ReadAsStringAsync();
            List<object> parameterValues = null;
            if (json.StartsWith("[", StringComparison.Ordinal))
            {
                parameterValues = JsonConvert.DeserializeObject<List<object>>(json);
            }
            else
            {
                parameterValues = popuplateParameterFunc.Invoke(json);
            }
            return parameterValues;
        }

        private List<object> PopulateParameterFrom(string json, string objectModelPaths) 
        {
            (string objectPath, string methodName) = ParserHelper.SplitLastPath(objectModelPaths);
            List<object> parameterValues;
            Value value;

            using (new HttpSession.ScopeActiveRequestClientType(Session as HttpSession, RequestClient.WebApi)) 
            {
                // The result is awaited synchronously with .Result because this method runs inside
                // ReadInput's synchronous callback.
                value = ParserHelper.CalculateGet(RuntimeEnvironment, objectPath).Result;
            }

            // The method's parameter names come from the metadata registered for the evaluated
            // object's type. If there is no metadata or no such method, the exception below is
            // thrown and the action returns a 400.
            MethodMetaInfo methodMetaInfo = ObjectMetaInfoRegistry.Get(value.ToObject())?.FindMethodInfo(methodName);
            if (methodMetaInfo != null)
            {
                parameterValues = PopulateParameterFrom(json, methodMetaInfo.Parameters.Select(parameter => parameter.Name));
            }
            else
            {
                throw new Exception(methodName + " method is not found on " + objectPath);
            }
            return parameterValues;
        }

        // POST api/v1/webservices/{webserviceName}
        [RequestBodyPayload]
        [Route("webservices/{webserviceName}")]
        [HttpPost]
        public async Task<IHttpActionResult> PostWebService(string webserviceName)
        {
            object model = null;
            object outputValue;

            try
            {
                HttpSession httpSession = Session as HttpSession;

                IWebService matchedWebService = await FindWebService(webserviceName);
                if (matchedWebService == null)
                {
                    throw new Exception(NoWebServiceFound);
                }

                var parameterValues = await ReadInput((json) =>
                {
                    // For a named-object body, the service's non-output argument names supply the
                    // order in which the values are taken.
                    return PopulateParameterFrom(json, matchedWebService.NonOutputArguments().Select(argument => argument.Name));
                });
                // Validation runs before the call: the argument count must match the service's
                // non-output arguments.
                ValidateParameters(matchedWebService, parameterValues);
                using (new HttpSession.ScopeActiveRequestClientType(httpSession, RequestClient.WebApi))
                {
                    if (matchedWebService is TransactionWebService transactionWebService)
                    {
                        // Transaction calls take strings. Nulls and strings pass through
                        // unchanged, and any other value is serialized back to JSON, so the list
                        // ["a", 5, {"x":1}] is sent as "a", "5" and "{\"x\":1}".
                        outputValue = httpSession?.TransactionCall(transactionWebService.TransactionName, parameterValues != null ? parameterValues.Select(p => p == null || p is string ? (string)p : JsonConvert.SerializeObject(p)).ToArray() : null);
                    }
                    else
                    {
                        // If the session is not an HttpSession, both calls are skipped,
                        // outputValue stays null, and the action answers 204.
                        outputValue = httpSession?.ScriptCall(matchedWebService.Script, matchedWebService.Function, parameterValues?.ToArray(), true);
                    }
                }

                model = ObjectModelFactory.Create(matchedWebService, outputValue);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            if (outputValue == null)
            {
                return ResponseMessage(new HttpResponseMessage(HttpStatusCode.NoContent));
            }

            return Ok(model);
        }

        /// <summary>
        /// Builds a positional argument list from a JSON object by taking each name in the order
        /// given, matching JSON keys case-insensitively. For names a, b the body {"B":2,"a":1}
        /// yields [1, 2]. Keys that match no name are ignored, and a blank body yields an empty
        /// list.
        /// </summary>
        private List<object> PopulateParameterFrom(string json, IEnumerable<string> parameterNames)
        {
            List<object> parameterValues = new List<object>();
            if (string.IsNullOrWhiteSpace(json))
            {
                return parameterValues;
            }

            var jsonObject = JsonConvert.DeserializeObject<Web.Helpers.CaseInsensitiveDictionary<object>>(json);
            foreach (string name in parameterNames)
            {
                if (jsonObject.ContainsKey(name))
                {
                    if (jsonObject[name] != null)
                    {
                        // A value whose text starts with "[" is re-read as a plain List<object>,
                        // so array arguments reach the callee as lists rather than JSON tokens.
                        string nestedParameterValues = jsonObject[name].ToString();
                        
                        if (nestedParameterValues.StartsWith("[", StringComparison.Ordinal))
                        {
                            jsonObject[name] = JsonConvert.DeserializeObject<List<object>>(nestedParameterValues);
                        }
                    }
                    parameterValues.Add(jsonObject[name]);
                    continue;
                }

                // Any expected name that is absent from the body stops the whole call. A key that
                // is present with a null value is accepted and passed on as null.
                throw new InvalidOperationException($"Parameter {name} is missing.");
            }

            return parameterValues;
        }

        [RequestBodyPayload]
        [Route("{*objectModelPaths}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put(string objectModelPaths)
        {
            try
            {
                string json = await Request.Content.ReadAsStringAsync();
                // The fallback value is the raw body with surrounding quotes trimmed. It is kept
                // when the body is not valid JSON, so a body of hello sets the string "hello".
                Value value = new Value(json.Trim('\"', '\''));
                try
                {
                    // A JSON array becomes an array value; any other JSON, such as a number,
                    // object or quoted string, is converted from its deserialized form.
                    if (json.StartsWith("[", StringComparison.Ordinal))
                    {
                        value = Value.Converter.ToValue(JsonConvert.DeserializeObject<List<object>>(json).ToArray());
                    }
                    else
                    {
                        value = Value.Converter.ToValue(JsonConvert.DeserializeObject(json));
                    }
                }
                catch (JsonException)
                {
                    // Do nothing, expected output is string.
                }

                using (new HttpSession.ScopeActiveRequestClientType(Session as HttpSession, RequestClient.WebApi))
                {
                    await ParserHelper.CalculateSet(RuntimeEnvironment, objectModelPaths, value);
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok();
        }

        private async Task<IWebService> FindWebService(string webserviceName)
        {
            // Service names are matched case-insensitively, and the first match in repository
            // order wins.
            return await Task.FromResult(Repository.WebServices.WebServices.FirstOrDefault(wb => wb.Name.Equals(webserviceName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// A null list is accepted only when the service has no non-output arguments. Otherwise the
        /// list must contain exactly one entry per non-output argument.
        /// </summary>
        private void ValidateParameters(IWebService webservice, List<object> parameters)
        {
            if (webservice == null)
            {
                throw new ArgumentNullException(nameof(webservice));
            }

            if (parameters == null && webservice.NonOutputArguments().Any())
            {
                throw new Exception("Parameters are missing. Expected parameters in order: " + PrintArguments(webservice));
            }

            if (parameters != null && parameters.Count != webservice.NonOutputArguments().Count())
            {
                throw new Exception(string.Format("The number of parameters doesn't match. Expected number of parameters: {0}", webservice.NonOutputArguments().Count()));
            }
        }

        private string PrintArguments(IWebService webService)
        {
            // Lists the expected names in order for the error message, for example "a, b".
            return string.Join(", ",  webService.NonOutputArguments().Select(arg => arg.Name));
        }
    }
}
