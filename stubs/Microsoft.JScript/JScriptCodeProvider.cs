// Stand-in for Microsoft's JScript .NET engine (Microsoft.JScript.dll), which no registry serves:
// a compiler for "import N;" lines and one "class C extends N.T { }", emitted in memory.
using Microsoft.JScript.Vsa;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        private static readonly Regex RexImport = new Regex(@"^\s*import\s*([^;]*);", RegexOptions.Multiline);
        private static readonly Regex RexClass = new Regex(@"class\s+(\w+)\s+extends\s+([\w.]+)");

        /// <summary>
        /// This stub throws from CreateGenerator and CreateCompiler; Microsoft's provider returns a
        /// working JScript generator and compiler.
        /// </summary>
        [Obsolete]
        public override ICodeGenerator CreateGenerator()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public override ICodeCompiler CreateCompiler()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This stub compiles only import lines and the first "class C extends N.T" declaration,
        /// ignoring all other script text, whereas Microsoft's compiler compiles full JScript
        /// source.
        /// </summary>
        public override CompilerResults CompileAssemblyFromSource(CompilerParameters options,
            params string[] sources)
        {
            var results = new CompilerResults(options.TempFiles);
            string source = string.Join("\n", sources);
            var references = options.ReferencedAssemblies.Cast<string>().ToArray();
            var assemblies = LoadReferences(references);
            var imports = RexImport.Matches(source).Cast<Match>()
                .Select(x => x.Groups[1].Value.Trim()).ToArray();
            foreach (var import in imports.Where(x =>
                !assemblies.Any(assembly => assembly.GetExportedTypes().Any(type => type.Namespace == x))))
                results.Errors.Add(new CompilerError("", 0, 0, "", "Namespace '" + import + "' not found"));
            var declaration = RexClass.Match(source);
            var baseType = assemblies.Select(x => x.GetType(declaration.Groups[2].Value))
                .FirstOrDefault(x => x != null);
            if (baseType == null)
                results.Errors.Add(new CompilerError("", 0, 0, "", "Base class '" + declaration.Groups[2].Value + "' not found"));
            if (results.Errors.Count == 0)
                results.CompiledAssembly = Emit(declaration.Groups[1].Value, baseType,
                    string.Join("\n", references), string.Join("\n", imports));
            return results;
        }

        internal static Assembly[] LoadReferences(IEnumerable<string> references)
        {
            // "mscorlib" and the like come by name, the rest by path.
            return references.Select(x => File.Exists(x) ? Assembly.LoadFrom(x) : Assembly.Load(x)).ToArray();
        }

        /// <summary>
        /// A public class deriving from baseType, with a public parameterless constructor and a
        /// non-public GetEngine() that creates an engine knowing these references and imports.
        /// </summary>
        private static Assembly Emit(string className, Type baseType, string references, string imports)
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName("JScriptAssembly"), AssemblyBuilderAccess.Run);
            var type = assembly.DefineDynamicModule("JScriptModule")
                .DefineType(className, TypeAttributes.Public, baseType);
            type.DefineDefaultConstructor(MethodAttributes.Public);
            var il = type.DefineMethod("GetEngine", MethodAttributes.Family, typeof(VsaEngine), Type.EmptyTypes)
                .GetILGenerator();
            il.Emit(OpCodes.Ldstr, references);
            il.Emit(OpCodes.Ldstr, imports);
            il.Emit(OpCodes.Call, typeof(VsaEngine).GetMethod("CreateEngine"));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            return assembly;
        }
    }
}
