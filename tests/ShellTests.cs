/*
 * xUnit tests that drive ShellFactory and Shell through TestShell, whose print operation records
 * each value in Printed so a test can check which shell ran it and with what. The static
 * constructor registers the JScript CodeDom entry before any test creates a shell. Open builds and
 * opens a shell from a given factory or a fresh one, and each test disposes its shells through
 * using. The tests cover the open and close lifecycle, imports and references, host globals, eval
 * results and errors, per-shell operations and event handlers.
 */
using Microsoft.JScript;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Xunit;

namespace Telvovan.JSShell.Tests
{
    public class TestShell : Shell
    {
        /// <summary>
        /// Entries are Convert.ToString of each printed value, so print(2) records "2" and
        /// assertions compare strings.
        /// </summary>
        public readonly List<string> Printed = new List<string>();

        [ShellOperation]
        public void print(object value)
        {
            Printed.Add(Convert.ToString(value));
        }
    }

    public class ShellTests
    {
        static ShellTests()
        {
            // A static constructor runs once, before the first instance, and xUnit creates an
            // instance for each test, so registration precedes every CreateShell below.
            CodeDomRegistration.Register();
        }

        private static TestShell Open(ShellFactory<TestShell> factory = null)
        {
            // With no factory given, the shell comes from a new factory with no imports or
            // references added.
            var shell = (factory ?? new ShellFactory<TestShell>()).CreateShell();
            shell.OpenShell();
            return shell;
        }

        [Fact]
        public void FactoriesCreateShellsThatEvaluate()
        {
            // Script numbers come back as double, so "1 + 2" yields 3.0 rather than an int 3.
            using (var shell = Open(ShellFactory<TestShell>.Default))
                Assert.Equal(3.0, shell.Eval("1 + 2"));
            using (var shell = Open())
                Assert.Equal("ab", shell.Eval("'a' + 'b'"));
        }

        [Fact]
        public void ImportsReachScriptsOfLaterShells()
        {
            var factory = new ShellFactory<TestShell>();
            factory.AddImport("System.Text");
            using (var shell = Open(factory))
                Assert.Equal("ab", shell.Eval("new StringBuilder('a').Append('b').ToString()"));
            // An import with a semicolon and further text is refused at AddImport itself, and the
            // valid "System.Text" import added earlier is still usable.
            Assert.Throws<ImportFormatException>(() => factory.AddImport("System.Text; evil"));
            factory.AddImport("No.Such.Namespace");
            // An unknown namespace is accepted by AddImport and is only reported when a shell is
            // created.
            Assert.Throws<CriticalException>(() => factory.CreateShell());
        }

        [Fact]
        public void ReferencesMakeTheirNamespacesImportable()
        {
            var factory = new ShellFactory<TestShell>();
            factory.AddImport("System.Xml");
            // Without its assembly the System.Xml import fails at CreateShell; the same factory
            // then succeeds once the reference is added, so a failed CreateShell leaves the
            // factory usable.
            Assert.Throws<CriticalException>(() => factory.CreateShell());
            factory.AddReference(typeof(XmlDocument).Assembly);
            using (var shell = Open(factory))
                Assert.IsType<XmlDocument>(shell.Eval("new XmlDocument()"));
            Assert.Throws<ArgumentNullException>(() => factory.AddReference(null));
        }

        [Fact]
        public void ShellRunsOnlyBetweenOpenAndClose()
        {
            // Disposing a shell that was never opened must not throw.
            new ShellFactory<TestShell>().CreateShell().Dispose();
            var shell = new ShellFactory<TestShell>().CreateShell();
            Assert.Throws<ShellNotRunningException>(() => shell.Eval("1"));
            shell.OpenShell();
            Assert.True(shell.Running);
            Assert.Throws<ShellAlreadyRunningException>(() => shell.OpenShell());
            shell.CloseShell();
            Assert.False(shell.Running);
            Assert.Throws<ShellNotRunningException>(() => shell.CreateEventHandler<EventArgs>("print(1)"));
            shell.Dispose();
            // Dispose after CloseShell leaves the shell not running rather than reopening it.
            Assert.Throws<ShellNotRunningException>(() => shell.Eval("1"));
        }

        [Fact]
        public void HostGlobalsAreUsableAndUnique()
        {
            using (var shell = Open())
            {
                var items = new List<string>();
                shell.AddGlobalObject("items", items);
                shell.Eval("items.Add('x')");
                Assert.Equal(new[] { "x" }, items);
                // Eval hands back the very list instance that was added, not a converted copy.
                Assert.Same(items, shell.Eval("items"));
                Assert.Throws<ArgumentNullException>(() => shell.AddGlobalObject("none", null));
                Assert.Throws<ArgumentException>(() => shell.AddGlobalObject("", items));
                Assert.Throws<DuplicatedGlobalObjectException>(() => shell.AddGlobalObject("items", items));
                // A global may not take the name of a ShellOperation method either.
                Assert.Throws<DuplicatedGlobalObjectException>(() => shell.AddGlobalObject("print", items));
            }
        }

        [Fact]
        public void EvalKeepsVariablesAndSurvivesErrors()
        {
            using (var shell = Open())
            {
                // A script ending in a var declaration evaluates to the declared value, here 2.0.
                Assert.Equal(2.0, shell.Eval("var a = 2"));
                Assert.Contains("nosuchname", Assert.ThrowsAny<Exception>(() => shell.Eval("nosuchname")).Message);
                Assert.ThrowsAny<Exception>(() => shell.Eval("a +* 1"));
                // The variable from the first Eval survives the two failed evaluations in between:
                // 2 * 21 gives 42.0.
                Assert.Equal(42.0, shell.Eval("a * 21"));
            }
        }

        [Fact]
        public void ShellOperationsActOnTheirOwnShell()
        {
            using (var first = Open())
            using (var second = Open())
            {
                first.Eval("print('one')");
                second.Eval("print(2)");
                // Each shell's print writes only to that shell's Printed list.
                Assert.Equal(new[] { "one" }, first.Printed);
                Assert.Equal(new[] { "2" }, second.Printed);
            }
        }

        [Fact]
        public void EventHandlersRunTheirBody()
        {
            using (var shell = Open())
            {
                // The handler is created before "suffix" exists, so globals resolve when the
                // handler runs; sender and e are the handler's parameters.
                var handler = shell.CreateEventHandler<EventArgs>("print(sender + suffix + (e != null))");
                shell.AddGlobalObject("suffix", "!");
                handler("button", EventArgs.Empty);
                Assert.Equal(new[] { "button!true" }, shell.Printed);
                // A body that would close the wrapping function and declare its own code is
                // rejected with BadHandlerException.
                Assert.Throws<BadHandlerException>(() => shell.CreateEventHandler<EventArgs>("}; var handler = 1; {"));
            }
        }
    }
}
