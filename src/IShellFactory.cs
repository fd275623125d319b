/*
 * Collects assembly references and import names, then produces configured TShell instances.
 */
using System.Reflection;

namespace Telvovan.JSShell
{
    public interface IShellFactory<TShell>
        where TShell : class, IShell, new()
    {
        void AddReference(Assembly assembly);
        void AddImport(string import);
        TShell CreateShell();
    }
}
