/*
 * Carries process details for an activity: window title, process name, command line and process
 * id. They serialize under snake_case JSON keys, and ToLoggedObject turns them into a compact
 * dictionary for logging.
 */
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class L1MetaData : IL1MetaData
{
  #region Properties

  [JsonProperty("application_title")]
  public string? ApplicationTitle { get; set; }

  [JsonProperty("process_name")]
  public string? ProcessName { get; set; }

  [JsonProperty("commandline")]
  public string? Commandline { get; set; }

  # region CTI-specific Header Values

  [JsonProperty("process_id")]
  public uint? ProcessId { get; set; }

  #endregion

  #endregion

  /// <summary>
  /// Builds a dictionary keyed by property name and skips null values and blank strings. For
  /// example, a Commandline of "  " with a null ProcessId leaves only ApplicationTitle and
  /// ProcessName in the result.
  /// </summary>
  public virtual object ToLoggedObject()
  {
    Dictionary<string, object> logObject = [];
    (string Key, object? Value)[] properties =
    [
      (nameof(ApplicationTitle), ApplicationTitle),
      (nameof(ProcessName), ProcessName),
      (nameof(Commandline), Commandline),
      (nameof(ProcessId), ProcessId)
    ];

    foreach ((string key, object? value) in properties)
    {
      if (value is null)
      {
        continue;
      }

      if (value is string strValue && string.IsNullOrWhiteSpace(strValue))
      {
        continue;
      }

      logObject.Add(key, value);
    }

    return logObject;
  }
}
