using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A server stand-in on a free loopback port and a data folder, shared by one or more runs of the game.
/// Each run loads the game, the engine stand-in and this assembly afresh in a load context of its own,
/// so every static starts clean, as in a new process; the data folder (PlayerPrefs, downloads) stays.
/// </summary>
public sealed class World : IDisposable
{
    static readonly string[] Own = { "Tests", "Game", "Engine", "Example" };

    public readonly GameServer Server;
    public readonly string DataPath = Directory.CreateTempSubdirectory("program-test").FullName;

    public World()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = GameServer.Start(port);
    }

    /// <summary>Runs a body that captures nothing, giving it the server's API base URL.</summary>
    public void Run(Action<string> body)
    {
        Environment.SetEnvironmentVariable("PROGRAM_DATA_PATH", DataPath);
        var context = new Context();
        var method = context.LoadFromAssemblyPath(typeof(World).Assembly.Location).ManifestModule.ResolveMethod(body.Method.MetadataToken);
        try
        {
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true), new object[] { Server.BaseUrl });
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Throw(e.InnerException);
        }
    }

    /// <summary>One run in a world of its own.</summary>
    public static void Play(Action<string> body)
    {
        using var world = new World();
        world.Run(body);
    }

    /// <summary>Fails when the game logged an exception (the engine logs them, as Unity does).</summary>
    public static void AssertNoExceptions()
        => Assert.DoesNotContain(UnityEngine.EngineLoop.Log, line => line.Contains("Exception"));

    public void Dispose()
    {
        Server.Dispose();
        Environment.SetEnvironmentVariable("FB_TEST_USER", null);
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    sealed class Context : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
            => Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }
}
