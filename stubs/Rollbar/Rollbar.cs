// Stand-in for the Rollbar package (the served 5.2.2 lacks RollbarConfig, RollbarQueueController
// and Config.Person): only the members Dalvotra calls. Nothing is sent anywhere: every report is
// written to stderr as one line "[rollbar LEVEL] message". With no server there is no
// communication, so the InternalEvent events are never raised.
using System;
using System.Linq;
using Rollbar.DTOs;

namespace Rollbar.DTOs
{
    public class Person
    {
        public Person(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Email { get; set; }
        public string UserName { get; set; }
    }
}

namespace Rollbar
{
    public enum ErrorLevel
    {
        Critical,
        Error,
        Info
    }

    public class RollbarConfig
    {
        public RollbarConfig(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
        public string Environment { get; set; }
        public string[] ScrubFields { get; set; }
        public Person Person { get; set; }
    }

    public abstract class RollbarEventArgs : EventArgs
    {
        public abstract string TraceAsString();
    }

    public abstract class RollbarApiErrorEventArgs : RollbarEventArgs
    {
    }

    public abstract class CommunicationEventArgs : RollbarEventArgs
    {
    }

    public abstract class CommunicationErrorEventArgs : RollbarEventArgs
    {
    }

    public interface ILogger
    {
        ILogger Log(ErrorLevel level, object obj);
        ILogger Critical(object obj);
        ILogger Error(object obj);
        ILogger Info(object obj);
    }

    public interface IRollbar : ILogger
    {
        RollbarConfig Config { get; }
        IRollbar Configure(RollbarConfig settings);
        ILogger AsBlockingLogger(TimeSpan timeout);
        event EventHandler<RollbarEventArgs> InternalEvent;
    }

    public static class RollbarLocator
    {
        public static IRollbar RollbarInstance { get; } = new ConsoleRollbar();
    }

    public sealed class RollbarQueueController
    {
        private RollbarQueueController()
        {
        }

        public static RollbarQueueController Instance { get; } = new RollbarQueueController();

        public event EventHandler<RollbarEventArgs> InternalEvent;
    }

    internal sealed class ConsoleRollbar : IRollbar
    {
        private volatile RollbarConfig config = new RollbarConfig(null);

        public RollbarConfig Config => config;

        public event EventHandler<RollbarEventArgs> InternalEvent;

        public IRollbar Configure(RollbarConfig settings)
        {
            config = settings ?? throw new ArgumentNullException(nameof(settings));
            return this;
        }

        // Every report is written at once, so the blocking logger is this one.
        public ILogger AsBlockingLogger(TimeSpan timeout) => this;

        public ILogger Log(ErrorLevel level, object obj)
        {
            Console.Error.WriteLine("[rollbar " + level.ToString().ToLowerInvariant() + "] " + OneLine(obj));
            return this;
        }

        public ILogger Critical(object obj) => Log(ErrorLevel.Critical, obj);

        public ILogger Error(object obj) => Log(ErrorLevel.Error, obj);

        public ILogger Info(object obj) => Log(ErrorLevel.Info, obj);

        // An exception is written with its inner exceptions and stack trace (ToString); the
        // lines are joined with " | " so the report stays one line.
        private static string OneLine(object obj)
        {
            string text = obj == null ? "(null)" : obj.ToString();
            return string.Join(" | ", text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0));
        }
    }
}
