/*
 * Drives the macro and expression runtime end to end. CreateEnvironment wires a RuntimeManager,
 * with context factories for scripts and macros, into a RuntimeEnvironment that exposes ShopObject
 * as its global object. ShopObject is registered once in the static constructor. Expression tests
 * evaluate text through Parser against that environment. Macro tests build macros from quoted CSV
 * action lines, run them, and inspect the VariableManager and the errors raised on the Error
 * event. Debugger tests run the macro on a pool thread while the test thread waits on a
 * BlockingQueue fed by BreakOccured, and they call Stop in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ScriptRuntimeContext = ixrinia.WindowsScriptHost.ScriptRuntimeContext;
using Xunit;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// A global object as the application hands them to the runtime.
        /// </summary>
        [ObjectName("Shop")]
        public class ShopObject
        {
            /// <summary>
            /// The starting values are what the expression tests read back: "Shop.Stock * 2" gives
            /// 14 and "Shop.Owner &amp; \"!\"" gives "Ann!".
            /// </summary>
            [PropertyCode(1)]
            public string Owner { get; set; } = "Ann";

            [PropertyCode(2)]
            public int Stock { get; set; } = 7;

            /// <summary>
            /// Returns the stock left after subtracting count, so each call changes the object's
            /// state.
            /// </summary>
            [NewlookMethod]
            public int Order(int count) => Stock -= count;

            /// <summary>
            /// Takes a LookColor, so a numeric argument from an expression must be converted to it;
            /// "Shop.Red(255)" expects a red component of 255.
            /// </summary>
            [NewlookMethod]
            public int Red(LookColor color) => color.R;
        }

        /// <summary>
        /// The runnables of a solution, as the repository's RunnableManager gives them.
        /// </summary>
        public class RunnableList : IRunnableManager
        {
            private readonly List<IRunnable> m_Runnables;

            /// <summary>
            /// The array is copied into a list when the object is constructed.
            /// </summary>
            public RunnableList(params IRunnable[] runnables) => m_Runnables = runnables.ToList();

            public IEnumerable<IRunnable> Runnables => m_Runnables;

            /// <summary>
            /// Names are compared ignoring case, the first match wins if two share a name, and an
            /// unknown name gives null.
            /// </summary>
            public IRunnable Find(string name) => m_Runnables.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Breakpoints set in the macro editor.
        /// </summary>
        private class BreakPointList : IBreakPointSource
        {
            private readonly List<BreakPoint> m_BreakPoints = new List<BreakPoint>();

            public BreakPointList(params BreakPoint[] breakPoints) => m_BreakPoints.AddRange(breakPoints);

            /// <summary>
            /// Filters on the runnable name only; isScript is not consulted, and ToList returns a
            /// snapshot that later adds or clears do not change.
            /// </summary>
            public IEnumerable<BreakPoint> ForRunnable(string runnableName, bool isScript) => m_BreakPoints.Where(b => b.RunnableName == runnableName).ToList();

            public void AddTemporary(BreakPoint breakPoint) => m_BreakPoints.Add(breakPoint);

            /// <summary>
            /// Removes only breakpoints flagged Temporary; others, including those given to the
            /// constructor, stay unless they are flagged too.
            /// </summary>
            public void ClearTemporary() => m_BreakPoints.RemoveAll(b => b.Temporary);
        }

        /// <summary>
        /// The UI thread is the test's thread; a macro being debugged runs on another one.
        /// </summary>
        private class TestThreadDispatcher : NullDispatcher
        {
            /// <summary>
            /// Captures the thread that constructs the dispatcher, here the test thread, so
            /// CheckAccess answers false on the task thread that runs the macro.
            /// </summary>
            private readonly Thread m_Thread = Thread.CurrentThread;

            public override bool CheckAccess() => Thread.CurrentThread == m_Thread;
        }

        static RuntimeTests()
        {
            // A static constructor runs once, before the class is first used, so ShopObject's
            // metadata is registered before any test builds an environment.
            ObjectMetaInfoRegistry.Current.Add(typeof(ShopObject));
        }

        /// <summary>
        /// The runtime joined as 019's ApplicationModule joins it.
        /// </summary>
        internal static RuntimeEnvironment CreateEnvironment(IRunnableManager runnables, object global, IBreakPointSource breakPoints = null, IDispatcher dispatcher = null)
        {
            // Without a dispatcher the null one is used; the debugger tests pass
            // TestThreadDispatcher instead.
            dispatcher = dispatcher ?? NullDispatcher.Instance;
            // Runnables are mapped to contexts by type: IScript gets a script context and Macro
            // gets a MacroRuntime.
            var factory = new RuntimeContextFactory(new Dictionary<Type, RuntimeContextCreateDelegate>
            {
                { typeof(IScript), (e, r) => new ScriptRuntimeContext(e, new InvokeHelperFactory(), (Script)r) },
                { typeof(Macro), (e, r) => new MacroRuntime(e, NullLogger.Instance, (Macro)r) }
            });
            var runtimeManager = new RuntimeManager(factory, breakPoints ?? EmptyBreakPointSource.Instance, dispatcher, NullLoggerFactory.Instance);
            // The delegate returns the same object on every call, so expressions read and change
            // that one instance.
            return new RuntimeEnvironment(runnables, runtimeManager, new Builtins(), new GlobalObjectCollection(() => global), NullLoggerFactory.Instance, dispatcher);
        }

        /// <summary>
        /// Each line is one action in quoted CSV form: label, condition, action name, then its
        /// arguments. Lines are added in order, so a line's zero-based index is its line number in
        /// errors and breakpoints.
        /// </summary>
        private static Macro BuildMacro(ActionManager actionManager, string name, params string[] lines)
        {
            var macro = new Macro(actionManager, name);
            foreach (var line in lines)
            {
                macro.Add(actionManager.BuildAction(line));
            }
            return macro;
        }

        private static Value Calculate(IParserEnvironment environment, string expression)
        {
            var result = Parser.CalculateExpression(environment, expression);
            // Passing the expression as the message names the failing case when parsing or
            // evaluation fails.
            Assert.True(result.Success, expression);
            return result.Result.Value;
        }

        [Fact]
        public void ExpressionsFollowPrecedenceAndReadConstantsAndGlobalObjects()
        {
            var environment = CreateEnvironment(EmptyRunnableManager.Instance, new ShopObject());

            Assert.Equal(14L, (long)Calculate(environment, "2 + 3 * 4"));
            Assert.Equal(20L, (long)Calculate(environment, "(2 + 3) * 4"));
            // Division yields 2.0, so the result is the double 5.0 even though every literal is
            // whole.
            Assert.Equal(5.0, (double)Calculate(environment, "1 + 2 * 3 - 4 / 2"));
            // 64 means ^ groups from the left: (2 ^ 3) ^ 2 is 8 ^ 2.
            Assert.Equal(64.0, (double)Calculate(environment, "2 ^ 3 ^ 2"));
            // 7 \ 2 is 3, 3 Mod 2 is 1, and 1 + 2 is 3, so \ and Mod are applied before +.
            Assert.Equal(3L, (long)Calculate(environment, "7 \\ 2 Mod 2 + 2"));
            Assert.Equal("abcd", (string)Calculate(environment, "\"ab\" & \"cd\""));
            // True is -1 and false is 0; * matches any run of characters, # one digit, and [A-C]
            // one letter in the range.
            Assert.Equal(-1L, (long)Calculate(environment, "\"Smith\" Like \"S*h\" And \"B7\" Like \"[A-C]#\""));
            // "D7" falls outside [A-C], and ? matches exactly one character, so "Smith" is too
            // long for "S?h"; both sides are false, giving 0.
            Assert.Equal(0L, (long)Calculate(environment, "\"D7\" Like \"[A-C]#\" Or \"Smith\" Like \"S?h\""));
            Assert.Equal(-1L, (long)Calculate(environment, "1 + 2 = 3 And Not 0"));
            // MsgYesNo is a built-in constant that evaluates to 4.
            Assert.Equal(4L, (long)Calculate(environment, "MsgYesNo"));
            Assert.Equal(14L, (long)Calculate(environment, "Shop.Stock * 2"));
            Assert.Equal("Ann!", (string)Calculate(environment, "Shop.Owner & \"!\""));

            // CalculateText evaluates only text that starts with "="; "==" yields a literal
            // leading "=", other text comes back unchanged, and "=1 2" fails as an expression.
            Assert.Equal(3L, (long)Parser.CalculateText(environment, "=1+2").Result);
            Assert.Equal("=x", (string)Parser.CalculateText(environment, "==x").Result);
            Assert.Equal("1+2", (string)Parser.CalculateText(environment, "1+2").Result);
            Assert.True(Parser.CalculateText(environment, "=1 2").Failed);
        }

        [Fact]
        public void AMethodArgumentIsConvertedToTheParameterType()
        {
            Assert.Equal(255L, (long)Calculate(CreateEnvironment(EmptyRunnableManager.Instance, new ShopObject()), "Shop.Red(255)"));
        }

        [Fact]
        public void ATrailingStarInLikeMatchesTheEmptyRest()
        {
            Assert.Equal(-1L, (long)Calculate(CreateEnvironment(EmptyRunnableManager.Instance, new ShopObject()), "\"Smith\" Like \"Smith*\""));
        }

        [Fact]
        public void ASyntaxErrorIsReportedWithItsPosition()
        {
            var environment = CreateEnvironment(EmptyRunnableManager.Instance, new ShopObject());

            var result = Parser.CalculateExpression(environment, "1 + * 2");
            Assert.True(result.Failed);
            Assert.Equal(ParserErrors.PE_3005_ExpectedObjectOrVariable, result.Exception.ErrorCode);
            // The position is zero-based: in "1 + * 2" index 4 is the "*", one character long.
            Assert.Equal(4, result.Exception.ErrorPosition);
            Assert.Equal(1, result.Exception.ErrorLength);
            // CalculateExpression on the environment throws instead of returning a failed result,
            // here for the unclosed bracket.
            Assert.Throws<ParserException>(() => environment.CalculateExpression("(1 + 2"));

            // The editor's check normalises the spacing and points at the error in that text.
            var text = "1+*2";
            environment.CheckExpression(ref text, out var error, out var position, out var length);
            // "1+*2" is respaced to "1 + * 2" before the check, so position 4 refers to the
            // respaced text, not to index 2 of the input.
            Assert.Equal("1 + * 2", text);
            Assert.False(string.IsNullOrEmpty(error));
            Assert.Equal(4, position);
            Assert.Equal(1, length);

            text = "(Shop.Stock+1)*2";
            environment.CheckExpression(ref text, out error, out position, out length);
            Assert.Equal("(Shop.Stock + 1) * 2", text);
            Assert.True(string.IsNullOrEmpty(error));
            text = "1 2";
            environment.CheckExpression(ref text, out error, out position, out length);
            // "1 2" keeps its spacing, and the error lands on the second operand at index 2.
            Assert.Equal(2, position);
        }

        [Fact]
        public void AMacroSetsValuesSkipsALineRunsAnotherMacroFromALabelAndStops()
        {
            var actions = new ActionManager();
            var main = BuildMacro(actions, "Main",
                "\"\",\"\",\"SetValue\",\"x\",\"1+2\"",
                "\"\",\"x = 4\",\"SetValue\",\"skipped\",\"1\"",
                "\"\",\"\",\"RunMacro\",\"Counter.Add\",\"3\",\"\"",
                "\"\",\"\",\"SetValue\",\"total\",\"x * 10\"",
                "\"\",\"\",\"StopMacro\"",
                "\"\",\"\",\"SetValue\",\"after\",\"1\"");
            var counter = BuildMacro(actions, "Counter",
                "\"\",\"\",\"SetValue\",\"start\",\"1\"",
                "\"Add\",\"\",\"SetValue\",\"x\",\"x + 1\"");
            var environment = CreateEnvironment(new RunnableList(main, counter), new ShopObject());
            var errors = new List<RuntimeError>();
            // The handler records each error and returns fail-silently, so errors are collected
            // instead of interrupting the run.
            environment.Error += (context, error) => { errors.Add(error); return ErrorAction.ERROR_ACTION_FAIL_SILENTLY; };

            var result = environment.Run(main, new RunOptions());

            Assert.Equal(ExecuteResult.Success, result);
            Assert.Empty(errors);
            Assert.Equal(6L, (long)environment.VariableManager["x"].Value);
            // Variable lookup ignores case: "total" was set and "TOTAL" is read.
            Assert.Equal(60L, (long)environment.VariableManager["TOTAL"].Value);
            Assert.Null(environment.VariableManager["skipped"]);
            Assert.Null(environment.VariableManager["start"]);
            Assert.Null(environment.VariableManager["after"]);
        }

        [Fact]
        public void AnUnknownMacroInRunMacroIsReportedAsARuntimeError()
        {
            var actions = new ActionManager();
            // RunMacro names a macro absent from the RunnableList; Run returns Error and the
            // single error points at Main's first line, numbered 0.
            var main = BuildMacro(actions, "Main", "\"\",\"\",\"RunMacro\",\"Missing\",\"0\",\"\"");
            var environment = CreateEnvironment(new RunnableList(main), new ShopObject());
            var errors = new List<RuntimeError>();
            environment.Error += (context, error) => { errors.Add(error); return ErrorAction.ERROR_ACTION_FAIL_SILENTLY; };

            Assert.Equal(ExecuteResult.Error, environment.Run(main, new RunOptions()));

            var reported = Assert.Single(errors);
            Assert.Equal((int)RuntimeErrors.MacroNotFound, reported.ErrorCode);
            Assert.Equal("Main", reported.RunnableName);
            Assert.Equal(0, reported.LineNumber);
        }

        [Fact]
        public void TheDebuggerPausesAtABreakpointStepsAndContinues()
        {
            var actions = new ActionManager();
            var main = BuildMacro(actions, "Main",
                "\"\",\"\",\"SetValue\",\"a\",\"1\"",
                "\"\",\"\",\"SetValue\",\"b\",\"2\"",
                "\"\",\"\",\"SetValue\",\"c\",\"3\"",
                "\"\",\"\",\"SetValue\",\"d\",\"4\"");
            var environment = CreateEnvironment(new RunnableList(main), new ShopObject(), new BreakPointList(new BreakPoint("Main", 1)), new TestThreadDispatcher());
            var debugger = environment.RuntimeManager;
            debugger.IsDebuggingEnabled = true;
            var states = new List<DebugState>();
            var breaks = new BlockingQueue<BreakPointInfo>();
            // The handler may run on the macro thread, so states is locked on each add and again
            // when read at the end.
            debugger.StateChanged += (s, e) => { lock (states) states.Add(e.DebugState); };
            debugger.BreakOccured += (s, e) => breaks.Add(e.BreakPointInfo);

            // Run blocks while the macro is paused, so it runs on a pool thread and the test
            // drives the debugger from here.
            var run = Task.Run(() => environment.Run(main, new RunOptions()));
            try
            {
                var first = breaks.Take();
                Assert.Equal("Main", first.ScriptName);
                Assert.Equal(1u, first.CurrentLine);
                Assert.NotNull(environment.VariableManager["a"]);
                Assert.Null(environment.VariableManager["b"]);

                debugger.StepOver();
                Assert.Equal(2u, breaks.Take().CurrentLine);
                Assert.Equal(2L, (long)environment.VariableManager["b"].Value);
                Assert.Null(environment.VariableManager["c"]);

                debugger.Continue();
                // The ten-second limit keeps a hung macro from blocking the test run.
                Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                debugger.Stop();
            }

            Assert.Equal(ExecuteResult.Success, run.Result);
            Assert.Equal(4L, (long)environment.VariableManager["d"].Value);
            lock (states)
            {
                // The recorded order must be exactly Paused, Running, Completed.
                Assert.Equal(new[] { DebugState.Paused, DebugState.Running, DebugState.Completed }, states.ToArray());
            }
        }

        [Fact]
        public void TheDebuggerBreaksARunningMacro()
        {
            var actions = new ActionManager();
            // 5001 lines: one setting n to 0 and 5000 incrementing it, so the run is still going
            // when Break is called.
            var lines = new[] { "\"\",\"\",\"SetValue\",\"n\",\"0\"" }
                .Concat(Enumerable.Repeat("\"\",\"\",\"SetValue\",\"n\",\"n + 1\"", 5000)).ToArray();
            var main = BuildMacro(actions, "Main", lines);
            var environment = CreateEnvironment(new RunnableList(main), new ShopObject(), new BreakPointList(new BreakPoint("Main", 1)), new TestThreadDispatcher());
            var debugger = environment.RuntimeManager;
            debugger.IsDebuggingEnabled = true;
            var breaks = new BlockingQueue<BreakPointInfo>();
            debugger.BreakOccured += (s, e) => breaks.Add(e.BreakPointInfo);

            var run = Task.Run(() => environment.Run(main, new RunOptions()));
            try
            {
                breaks.Take();
                debugger.Continue();
                // Break called right after Continue must leave the debugger Paused on a line below
                // 5000 while the run task is still unfinished.
                debugger.Break();

                Assert.Equal(DebugState.Paused, debugger.CurrentDebugState);
                Assert.True(breaks.Take().CurrentLine < 5000u);
                Assert.False(run.IsCompleted);
            }
            finally
            {
                debugger.Stop();
                // Stop is called first so the run task can finish; the result of this wait is not
                // checked.
                run.Wait(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Items handed from the macro's thread to the test's, with a timeout so a test never hangs.
        /// </summary>
        private class BlockingQueue<T>
        {
            /// <summary>
            /// BlockingCollection lets the event handler on the macro thread add items while Take
            /// waits on the test thread.
            /// </summary>
            private readonly System.Collections.Concurrent.BlockingCollection<T> m_Items = new System.Collections.Concurrent.BlockingCollection<T>();

            public void Add(T item) => m_Items.Add(item);

            public T Take()
            {
                // TryTake with a timeout fails the test with "timed out" after ten seconds instead
                // of blocking forever.
                Assert.True(m_Items.TryTake(out var item, TimeSpan.FromSeconds(10)), "timed out");
                return item;
            }
        }
    }

    /// <summary>
    /// The licence is process-wide; tests that change it run one at a time.
    /// </summary>
    [Collection("LicenseSingleton")]
    public class RuntimeLicenceTests
    {
        [Fact]
        public void AnActionNeedingALicenceFeatureFailsOnAnExpiredLicence()
        {
            var actions = new ActionManager();
            // Registering the action lets BuildAction parse the "DBTest" line below.
            actions.RegisterAction(new DatabaseActionInfo());
            var macro = new Macro(actions, "Main");
            macro.Add(actions.BuildAction("\"\",\"\",\"DBTest\""));
            var environment = RuntimeTests.CreateEnvironment(new RuntimeTests.RunnableList(macro), new RuntimeTests.ShopObject());
            var errors = new List<RuntimeError>();
            environment.Error += (context, error) => { errors.Add(error); return ErrorAction.ERROR_ACTION_FAIL_SILENTLY; };

            // The provider is process-wide, so it is saved here and restored in finally whatever
            // the test's outcome.
            var previous = LicenseSingleton.LicenseProvider;
            LicenseSingleton.LicenseProvider = new LicenseProvider();
            try
            {
                LicenseSingleton.License = new SingleServerLocalLicense(ProductType.Soarchitect);
                // The test checks that the new licence is expired before relying on it.
                Assert.True(LicenseSingleton.License.IsExpired);

                // Run reports the licence failure as one runtime error, with code eE_LICENSE and
                // the default LicenseException message as its description.
                Assert.Equal(ExecuteResult.Error, environment.Run(macro, new RunOptions()));

                var error = Assert.Single(errors);
                Assert.Equal((int)RuntimeErrors.eE_LICENSE, error.ErrorCode);
                Assert.Equal(new LicenseException().Message, error.Description);

                // Without a licence the feature is refused rather than expired.
                LicenseSingleton.LicenseProvider = new LicenseProvider();
                // Executing the action directly, with a null runtime, throws an ActionException
                // with the licence-function code instead of raising the Error event.
                var refused = Assert.Throws<ActionException>(() => macro.Actions[0].Execute(null, macro));
                Assert.Equal((int)RuntimeErrors.eE_52_LICFUNCTION, refused.ErrorCode);
            }
            finally
            {
                LicenseSingleton.LicenseProvider = previous;
            }
        }

        /// <summary>
        /// An action of ixrinia.Actions' kind that needs the database feature of the licence.
        /// </summary>
        private class DatabaseActionInfo : ActionInfo
        {
            public DatabaseActionInfo() : base("DBTest", 0) { }

            /// <summary>
            /// The action's only work is the licence check, given a predicate that reads the
            /// database support flag of the licence.
            /// </summary>
            public override void Execute(MacroRuntime runtime, Macro macro, Action action) =>
                ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);
        }
    }
}
