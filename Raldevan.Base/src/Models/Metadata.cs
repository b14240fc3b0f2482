/*
 * A string-keyed dictionary of arbitrary values, with constructors for an empty instance, a copy
 * of another dictionary, or a single entry.
 */
using System.Diagnostics.CodeAnalysis;

namespace Raldevan.Base.Models;

[SuppressMessage("Design", "CA1010:Generic interface should also be implemented", Justification = "Coupled with Newtonsoft")]
[SuppressMessage("Roslynator", "RCS1132:Remove redundant overriding member", Justification = "Coupled with Newtonsoft")]
public class Metadata : Dictionary<string, object>
{
  #region Constructors

  public Metadata() : base()
  {
  }

  public Metadata(IDictionary<string, object> dictionary) : base(dictionary)
  {
  }

  /// <summary>
  /// Starts empty and adds one entry through Add, so a null key throws.
  /// </summary>
  public Metadata(string key, object value)
  {
    this.Add(key, value);
  }

  #endregion
}
