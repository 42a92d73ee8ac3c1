// Replaces the client's library UC.Common (which no registry serves) with the members that the
// add-ins call. Analyst stands in for the analytics service: it only logs the events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UC.Common.Logging;

namespace UC.Common
{
  public enum Availability
  {
    Unknown,
    Available,
    Busy,
    InMeeting,
    Inactive
  }

  /// <summary>
  /// How the client was started; the client sets these.
  /// </summary>
  public static class UcEnvironment
  {
    public static bool NoUi { get; set; }

    public static bool TapiConfiguration { get; set; }
  }
}

namespace UC.Common.Logging
{
  public static class Logger
  {
    public static void Trace(string message = null, [CallerMemberName] string method = null)
    {
      Logger.Write("TRACE", method, message);
    }

    public static void Debug(string message, [CallerMemberName] string method = null)
    {
      Logger.Write("DEBUG", method, message);
    }

    public static void Exception(Exception ex, [CallerMemberName] string method = null)
    {
      Logger.Write("ERROR", method, ex.ToString());
    }

    private static void Write(string level, string method, string message)
    {
      Console.WriteLine("{0} {1}: {2}", level, method, message);
    }
  }
}

namespace UC.Common.Analytics
{
  /// <summary>
  /// Stand-in for the analytics service: an event is logged, not sent.
  /// </summary>
  public class Analyst
  {
    public static Analyst Current { get; } = new Analyst();

    public void TrackEvent(string name, IDictionary<string, string> properties = null)
    {
      string values = properties == null ? "" : string.Join(", ", properties.Select((KeyValuePair<string, string> p) => p.Key + "=" + p.Value));
      Logger.Debug("Event " + name + " " + values);
    }
  }
}

namespace UC.Common.Extensions
{
  public static class Extensions
  {
    public static bool IsNullOrEmpty(this string value)
    {
      return string.IsNullOrEmpty(value);
    }

    public static string FormatWith(this string format, params object[] args)
    {
      return string.Format(format, args);
    }

    public static string ToSafeString(this object value)
    {
      return value?.ToString() ?? "";
    }

    public static T DeserializeFromJson<T>(this string json)
    {
      return JsonConvert.DeserializeObject<T>(json);
    }

    public static IDictionary<TKey, TValue> AddInline<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
      dictionary.Add(key, value);
      return dictionary;
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
      return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
    }
  }
}

namespace UC.Common.Utils
{
  public static class DictionaryUtils
  {
    public static Dictionary<string, string> CreateStringDictionary()
    {
      return new Dictionary<string, string>();
    }

    public static Dictionary<string, string> CreateStringDictionaryAndAdd(string key, string value)
    {
      return new Dictionary<string, string>() { { key, value } };
    }
  }
}

namespace UC.Common.Platform
{
  /// <summary>
  /// Runs work on the client's UI thread. Before Initialize (no UI), work runs on the calling
  /// thread.
  /// </summary>
  public static class UiContext
  {
    private static SynchronizationContext _context;

    /// <summary>
    /// Called once by the client on its UI thread, after its window is created.
    /// </summary>
    public static void Initialize()
    {
      UiContext._context = SynchronizationContext.Current;
    }

    /// <summary>
    /// Runs the action on the UI thread and waits for it.
    /// </summary>
    public static void Execute(Action action)
    {
      if (UiContext._context == null)
        action();
      else
        UiContext._context.Send((object state) => action(), null);
    }

    /// <summary>
    /// Posts the function to the UI thread and returns at once a task with its result or exception.
    /// </summary>
    public static Task<T> ExecuteUiNonblockingAsync<T>(Func<Task<T>> func)
    {
      if (UiContext._context == null)
        return UiContext.RunAsync(func);
      TaskCompletionSource<Task<T>> source = new TaskCompletionSource<Task<T>>();
      UiContext._context.Post((object state) => source.SetResult(UiContext.RunAsync(func)), null);
      return source.Task.Unwrap();
    }

    private static async Task<T> RunAsync<T>(Func<Task<T>> func)
    {
      return await func();
    }
  }
}

namespace UC.Common.Addin
{
  /// <summary>
  /// An add-in as the client loads it: Load with its JSON settings, Unload before a new Load and at
  /// exit.
  /// </summary>
  public abstract class AddinBase
  {
    protected AddinBase(string id, string description)
    {
      this.Id = id;
      this.Description = description;
    }

    public string Id { get; }

    public string Description { get; }

    public abstract Task Load(string cfg);

    public abstract Task Unload();

    public abstract IAddinConfigControl CreateConfigControl();
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class AddinDescriptionAttribute : Attribute
  {
    public AddinDescriptionAttribute(string id)
    {
      this.Id = id;
    }

    public string Id { get; }

    public string Description { get; set; }

    public string Author { get; set; }
  }

  /// <summary>
  /// An add-in's settings control, shown by the client in its settings.
  /// </summary>
  public interface IAddinConfigControl
  {
    /// <summary>
    /// The JSON settings as the control's inputs hold them, in the form its add-in's Load takes.
    /// </summary>
    string Configuration { get; }
  }
}
