/*
 * Creates shells by compiling, at run time, a JScript class __ShellImpl that extends TShell, then
 * instantiating it. Callers first queue assembly references and validated import names.
 * CreateShell then references those assemblies plus TShell's own assembly and mscorlib, emits the
 * import lines, compiles, and activates the class. Default is one shared instance, so anything
 * added through it applies to every later shell it creates.
 */
using Microsoft.JScript;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Telvovan.JSShell
{
    public class ShellFactory<TShell> : IShellFactory<TShell>
        where TShell : class, IShell, new()
    {
        private const string StrImport = "import {0};";
        /// <summary>
        /// {2} receives the import lines, {1} the namespace and {0} the type name. Doubled braces
        /// are literal. For Telvovan.JSShell.Shell this gives "import Telvovan.JSShell;" and "class
        /// __ShellImpl extends Telvovan.JSShell.Shell".
        /// </summary>
        private const string StrShell =
@"
{2}
import {1};
import System;

class __ShellImpl extends {1}.{0}
{{

}}
";

        /// <summary>
        /// Accepts dot-separated identifiers, each starting with a letter or underscore.
        /// "System.IO" passes, while "System..IO" and "1Lib" fail.
        /// </summary>
        private static readonly Regex RexImportValidator = new Regex(
@"^[a-zA-Z_]\w*(\.[a-zA-Z_]\w*)*$",
            RegexOptions.Compiled);

        private static readonly CompilerInfo JsCompilerInfo =
            CodeDomProvider.GetCompilerInfo("JScript");

        private static readonly JScriptCodeProvider JsCompiler
            = new JScriptCodeProvider();

        private static readonly Type ShellType = typeof(TShell);

        public static ShellFactory<TShell> Default = new ShellFactory<TShell>();
        private readonly List<Assembly> _lstReferences
            = new List<Assembly>();

        private readonly List<string> _lstImports
            = new List<string>();

        public void AddReference(Assembly reference)
        {
            if(reference == null)
                throw new ArgumentNullException("reference");
            _lstReferences.Add(reference);
        }

        public void AddImport(string import)
        {
            // A null import makes Regex.Match throw ArgumentNullException before validation.
            if(!RexImportValidator.Match(import).Success)
                throw new ImportFormatException(import);
            _lstImports.Add(import);
        }

        public TShell CreateShell()
        {
            var parameters = JsCompilerInfo.CreateDefaultCompilerParameters();
            parameters.ReferencedAssemblies.AddRange(
                _lstReferences.Select(x => x.Location).ToArray());
            parameters.ReferencedAssemblies.Add(ShellType.Assembly.Location);
            parameters.ReferencedAssemblies.Add("mscorlib");
            // Imports are joined with CRLF. An empty list leaves {2} blank.
            string imports = string.Join("\r\n",
                _lstImports.Select(import => string.Format(StrImport, import)).ToArray());
            string shellString = string.Format(StrShell, ShellType.Name, ShellType.Namespace, imports);
            CompilerResults results = JsCompiler
                .CompileAssemblyFromSource(parameters, shellString);
            // Any compiler error, though no warning, aborts creation; the error details stay in
            // results.Errors and are not passed on.
            if (results.Errors.HasErrors)
            {
                throw new CriticalException("Something has gone real wrong!!");
            }
            // The class is declared outside any package, so its bare name finds it. Activator
            // needs a public parameterless constructor, and the cast holds because the class
            // extends TShell.
            var type = results.CompiledAssembly.GetType("__ShellImpl");
            return (TShell) Activator.CreateInstance(type);
        }
    }
}
