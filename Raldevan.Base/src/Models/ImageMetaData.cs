/*
 * Holds a unique file name and a creation time, which Newtonsoft.Json reads and writes under
 * snake_case keys.
 */
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class ImageMetaData
{
  [JsonProperty("unique_file_name")] public string UniqueFilename { get; set; }

  [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }

  public ImageMetaData(string uniqueFilename, DateTime createdAt)
  {
    UniqueFilename = uniqueFilename;
    CreatedAt = createdAt;
  }
}
