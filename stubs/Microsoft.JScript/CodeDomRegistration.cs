// Stand-in for Microsoft's JScript .NET engine (Microsoft.JScript.dll), which no registry serves:
// the host step that gives CodeDom its "JScript" entry.
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.JScript
{
    /// <summary>
    /// On the .NET Framework the machine's machine.config names JScriptCodeProvider for "JScript";
    /// Mono reads no such file, so a host calls Register once before it asks CodeDom for it.
    /// </summary>
    public static class CodeDomRegistration
    {
        public static void Register()
        {
            var info = (CompilerInfo)typeof(CompilerInfo).GetConstructor(
                    BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new[] { typeof(CompilerParameters), typeof(string) }, null)
                .Invoke(new object[] { new CompilerParameters(), typeof(JScriptCodeProvider).AssemblyQualifiedName });
            var languages = (Dictionary<string, CompilerInfo>)typeof(CodeDomProvider)
                .GetField("s_compilerLanguages", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var language in new[] { "JScript", "js", "javascript" })
                languages[language] = info;
        }
    }
}
