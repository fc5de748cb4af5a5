/*
 * Pairs two named-pipe endpoints in one process. One serves a ServedWindow through an
 * IPCGenericInvoker on a background thread running a WPF dispatcher, and the other sends calls to
 * it. The test checks method calls, setting and reading a field, and the error raised for an
 * unknown member.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using SolriTia.IPCCommon;
using Xunit;

namespace Services.Tests
{
    public class ServedWindow
    {
        public string Title = "Catalogue";

        public string Greet(string name, bool formal)
        {
            return (formal ? "Good day " : "Hello ") + name;
        }
    }

    public class IPCTests
    {
        [Fact]
        public void CallThroughTwoPipesReachesTheServedObjectAndAnswers()
        {
            // A fresh id keeps these pipe names apart from those of any other run.
            string id = Guid.NewGuid().ToString("N");
            // As IPCManager and SolriTia.IPCProcess pair them: each serves on the pipe the other sends to.
            var caller = new IPCClientServerNamedPipe("Client" + id, "Server" + id);
            var served = new IPCClientServerNamedPipe("Server" + id, "Client" + id);
            Dispatcher servedDispatcher = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                var invoker = new IPCGenericInvoker();
                invoker.Instances.Add(new ServedWindow());
                served.RunServer(invoker);
                // The dispatcher is captured before ready is set, so the finally block always has
                // one to shut down; Dispatcher.Run keeps this thread pumping until then.
                servedDispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            try
            {
                IPCResponse answer = caller.Send(new IPCCall("ServedWindow", "Greet", new IPCValues().Push("Ann").Push(true)), true);
                Assert.Equal("Good day Ann", answer.Value.AsString());
                // A null name still gives the prefix, because string concatenation treats null as
                // empty.
                Assert.Equal("Hello ", caller.Send(new IPCCall("ServedWindow", "Greet", new IPCValues().Push(null).Push(false)), true).Value.AsString());
                // A value sent to the Title field sets it, with false where no answer is read; the
                // next call reads it back with true.
                caller.Send(new IPCCall("ServedWindow", "Title", new IPCValue("Library")), false);
                Assert.Equal("Library", caller.Send(new IPCCall("ServedWindow", "Title"), true).Value.AsString());
                // An unknown member makes Send throw a plain Exception whose message starts with
                // the invoker's failure text.
                var error = Assert.Throws<Exception>(() => caller.Send(new IPCCall("ServedWindow", "Missing"), true));
                Assert.StartsWith("Could not invoke call", error.Message);
            }
            finally
            {
                servedDispatcher.InvokeShutdown();
            }
        }
    }
}
