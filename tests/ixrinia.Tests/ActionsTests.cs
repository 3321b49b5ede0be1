/*
 * Runs macros built from text action lines and checks the result code, the values left in the
 * runtime and the errors it raised. Each test instance gets its own temp folder as the
 * process-wide data base path, a test solution in it, and a fresh container whose licence provider
 * goes into LicenseSingleton. It also gets an Error handler that collects every runtime error. Run
 * builds a macro named Main and runs it in the startup session's runtime. Calculate then reads
 * values back through expressions. Dispose restores the global settings and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using ixrinia.Actions;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// The macro actions of ixrinia.Actions in the container as the client builds it: ApplicationModule,
    /// then ActionsModule, whose actions the ActionManager gets.
    /// </summary>
    [Collection("LicenseSingleton")]
    public class ActionsTests : IDisposable
    {
        /// <summary>
        /// A GUID in N format (32 hex digits, no hyphens) makes the folder unique per test
        /// instance, so Dispose deletes only this test's data.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "actions-" + Guid.NewGuid().ToString("N"));
        private readonly string m_BasePath = DataPathResolver.BasePath;
        private readonly ApplicationContextTests.TestSolution m_Solution;
        private readonly Autofac.IContainer m_Container;
        private readonly List<RuntimeError> m_Errors = new List<RuntimeError>();

        static ActionsTests()
        {
            ObjectMetaInfoRegistry.Current.RegisterApplicationObjectMetaInfo();
        }

        public ActionsTests()
        {
            Directory.CreateDirectory(m_Folder);
            // The base path is switched before the solution and container are created, so paths
            // resolved from it during their set-up point into the temp folder.
            DataPathResolver.BasePath = m_Folder;
            m_Solution = new ApplicationContextTests.TestSolution(m_Folder);
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ApplicationContextTests.TestApplicationModule(m_Solution));
            builder.RegisterModule<ActionsModule>();
            m_Container = builder.Build();
            // LicenseSingleton is process-wide. The LicenseSingleton collection keeps the tests
            // that share it from running in parallel, and Dispose replaces it with a new
            // LicenseProvider.
            LicenseSingleton.LicenseProvider = m_Container.Resolve<ILicenseProvider>();
            // Each error is recorded and answered with fail-silently. The tests then assert on
            // m_Errors: none for the record macro, exactly one eE_52_LICFUNCTION for DBConnect.
            Runtime.Error += (context, error) => { m_Errors.Add(error); return ErrorAction.ERROR_ACTION_FAIL_SILENTLY; };
        }

        public void Dispose()
        {
            m_Container.Dispose();
            m_Solution.Repository.Dispose();
            LicenseSingleton.LicenseProvider = new ixrinia.License.LicenseProvider();
            DataPathResolver.BasePath = m_BasePath;
            try
            {
                Directory.Delete(m_Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private IApplicationRuntimeEnvironment Runtime => m_Container.Resolve<ISessionProvider>().StartupSession.RuntimeEnvironment;

        /// <summary>
        /// Each line becomes one action through BuildAction, in order. In the lines the tests pass,
        /// the third quoted field names the action and the later fields are its arguments.
        /// </summary>
        private ExecuteResult Run(params string[] lines)
        {
            var actions = m_Container.Resolve<ActionManager>();
            var macro = new Macro(actions, "Main");
            foreach (var line in lines)
            {
                macro.Add(actions.BuildAction(line));
            }
            return Runtime.Run(macro, new RunOptions());
        }

        private Value Calculate(string expression)
        {
            Assert.True(Runtime.TryCalculateExpression(expression, out Value value, out int result), expression + ": " + result);
            return value;
        }

        [Fact]
        public void AMacroDefinesARecordTypeDimensionsARecordSetsItsElementAndWaits()
        {
            // Trace: x = 1+2 = 3. cust is dimensioned as the declared Customer type, and cust.Age
            // = x * 10 = 30. Name is never set, so it reads as an empty string. The type lookup
            // uses upper case on a type declared as Customer.
            var result = Run(
                "\"\",\"\",\"SetValue\",\"x\",\"1+2\"",
                "\"\",\"\",\"Type\",\"Customer\",\"Name As String; Age As Integer\"",
                "\"\",\"\",\"Dim\",\"cust\",\"Customer\"",
                "\"\",\"\",\"SetValue\",\"cust.Age\",\"x * 10\"",
                "\"\",\"\",\"Wait\",\"0\"");

            Assert.Empty(m_Errors);
            Assert.Equal(ExecuteResult.Success, result);
            Assert.Equal(3, (int)Calculate("x"));
            Assert.Equal(30, (int)Calculate("cust.Age"));
            Assert.Equal(string.Empty, (string)Calculate("cust.Name"));
            Assert.NotNull(Runtime.UserTypes.FindIgnoreCase("CUSTOMER"));
        }

        [Fact]
        public void WithoutALicenceDBConnectIsRefused()
        {
            // The container's licence provider is expected to grant no DB function, so the run
            // ends with Error and one licence-function error.
            var result = Run("\"\",\"\",\"DBConnect\",\"Db1\",\"DBServerADO\",\"DSN=ixrinia_test;UID=ixrinia;Password=ixrinia;\"");

            Assert.Equal(ExecuteResult.Error, result);
            Assert.Equal((int)RuntimeErrors.eE_52_LICFUNCTION, Assert.Single(m_Errors).ErrorCode);
        }
    }
}
