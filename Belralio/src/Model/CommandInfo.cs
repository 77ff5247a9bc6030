/*
 * Binds a bot command's code, description, grid position and argument names from JSON, plus a
 * wrapper holding the COMMANDS list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
  public class CommandInfo
  {
    [JsonProperty("CODE")]
    public string Code { get; set; }

    /// <summary>
    /// DESCRIPTION lands in Info.
    /// </summary>
    [JsonProperty("DESCRIPTION")]
    public string Info { get; set; }

    [JsonProperty("ROW")]
    public int Row { get; set; }

    [JsonProperty("COLUMN")]
    public int Column { get; set; }

    [JsonProperty("ARGUMENTS")]
    public IEnumerable<string> Arguments { get; set; }

  }


  public class CommandInfoRequestResult
  {
    [JsonProperty("COMMANDS")]
    public List<CommandInfo> Commands { get; set; }
  }
}
