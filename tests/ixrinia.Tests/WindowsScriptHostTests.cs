/*
 * Runs JScript through the runtime manager with a shared Shop global object and checks results,
 * side effects and error reports. Run builds an environment from the given scripts and collects
 * every reported error in a list, so each test checks that list after Execute. VBScript is checked
 * only for its error report.
 */
using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using Xunit;

namespace ixrinia.Tests
{
    public class WindowsScriptHostTests
    {
        private static readonly string Helpers = "function twice(n) {\n  return n * 2;\n}\n";

        /// <summary>
        /// twice comes from the Helpers script, so restock works only when both scripts are loaded
        /// into the environment together.
        /// </summary>
        private static readonly string Restock =
            "function restock(extra, note) {\n" +
            "  Shop.Stock = Shop.Stock + twice(extra);\n" +
            "  return Shop.Owner + note + Shop.Order(2);\n" +
            "}\n";

        private static (RuntimeEnvironment environment, List<RuntimeError> errors) Run(params Script[] scripts)
        {
            var environment = RuntimeTests.CreateEnvironment(new RuntimeTests.RunnableList(scripts), new RuntimeTests.ShopObject());
            var errors = new List<RuntimeError>();
            // Each error is recorded, and the handler answers ERROR_ACTION_FAIL_SILENTLY.
            environment.Error += (context, error) => { errors.Add(error); return ErrorAction.ERROR_ACTION_FAIL_SILENTLY; };
            return (environment, errors);
        }

        [Fact]
        public void AJScriptFunctionGetsItsArgumentsUsesTheGlobalObjectsAndReturnsItsResult()
        {
            var helpers = new Script("Helpers", Helpers, "JScript");
            var restock = new Script("Restock", Restock, "JScript");
            var (environment, errors) = Run(helpers, restock);
            var shop = (RuntimeTests.ShopObject)environment.Globals["Shop"];

            // The first argument is a Value wrapper and the second a plain string; twice(5) adds
            // 10 to Shop.Stock, which the assertions expect to end at 15.
            var result = environment.RuntimeManager.Execute(environment, restock, "restock", new object[] { new Value(5), "/" }, out var value, null, ExecuteOptions.None);

            Assert.Empty(errors);
            Assert.Equal(ExecuteResult.Success, result);
            Assert.Equal("Ann/15", value);
            Assert.Equal(15, shop.Stock);
        }

        [Fact]
        public void AScriptErrorBecomesARuntimeErrorWithItsLine()
        {
            var broken = new Script("Broken", "function fail() {\n  var a = 1;\n  missing(a);\n}\n", "JScript");
            var unparsable = new Script("Unparsable", "var a = 1;\nvar = 2;\n", "JScript");
            var (environment, errors) = Run(broken);

            var result = environment.RuntimeManager.Execute(environment, broken, "fail", new object[0], out _, null, ExecuteOptions.None);

            // A failed call returns NextObject rather than Success.
            Assert.Equal(ExecuteResult.NextObject, result);
            var error = Assert.Single(errors);
            Assert.Equal("Broken", error.RunnableName);
            Assert.Equal("JScript", error.Source);
            Assert.Equal(3, error.LineNumber);
            Assert.Contains("missing", error.Description);

            (environment, errors) = Run(unparsable);
            environment.RuntimeManager.Execute(environment, unparsable, null, new object[0], out _, null, ExecuteOptions.None);
            Assert.Equal(2, Assert.Single(errors).LineNumber);
        }

        [Fact]
        public void AVBScriptScriptReportsThatTheLanguageIsNotAvailable()
        {
            var script = new Script("Legacy", "Sub Main\n  MsgBox \"Hello\"\nEnd Sub\n", "VBScript");
            var (environment, errors) = Run(script);

            var result = environment.RuntimeManager.Execute(environment, script, "Main", new object[0], out _, null, ExecuteOptions.None);

            // An unavailable language is reported as a runtime error through the same Error event,
            // with the same NextObject result.
            Assert.Equal(ExecuteResult.NextObject, result);
            var error = Assert.Single(errors);
            Assert.Equal("Legacy", error.RunnableName);
            Assert.Contains("VBScript", error.Description);
            Assert.Contains("not available", error.Description);
        }
    }
}
