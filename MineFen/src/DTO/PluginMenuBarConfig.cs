/*
 * Holds a menu entry's name and description, which Newtonsoft.Json writes under fixed dotted keys
 * instead of the property names.
 */
using Newtonsoft.Json;

namespace MineFen.DTO;

public class PluginMenuBarConfig
{
    public PluginMenuBarConfig(string name, string description)
    {
        Name = name;
        Description = description;
    }

    /// <summary>
    /// Changing this key string changes the emitted JSON; the property name itself never appears.
    /// </summary>
    [JsonProperty(PropertyName = "ixdavan.nav.label")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "ixdavan.nav.description")]
    public string Description { get; set; }
}
