/*
 * A scripting shell that is opened, given named globals, used to evaluate text and build event
 * handlers, then closed.
 */
using System;

namespace Telvovan.JSShell
{
  public interface IShell : IDisposable
  {
    bool Running { get; }
    void AddGlobalObject(string name, object value);
    object Eval(string textline);
    EventHandler<TEventArgs> CreateEventHandler<TEventArgs>(string functionBody)
      where TEventArgs : EventArgs;
    void OpenShell();
    void CloseShell();
  }
}
