using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The decoration catalogue, read once from Resources/Config/decorations.json: item lists keyed by
/// typeName, and type bars (lists of typeNames) keyed by the bar's m_decType.
/// </summary>
public class DecorationConfig
{
    static DecorationConfig m_instance = null;

    public Dictionary<string, DecorationUtil> Decorations = new Dictionary<string, DecorationUtil>();

    public Dictionary<string, List<DecorationTypeUtil>> DecorationTypes = new Dictionary<string, List<DecorationTypeUtil>>();

    public static DecorationConfig Instance
    {
        get
        {
            if (m_instance == null)
            {
                string text = Resources.Load<TextAsset>("Config/decorations").text;
                m_instance = JsonSerializer.Deserialize<DecorationConfig>(text, new JsonSerializerOptions { IncludeFields = true });
                // The data file keys each list by its typeName instead of repeating it.
                foreach (var pair in m_instance.Decorations)
                {
                    pair.Value.typeName = pair.Key;
                }
            }
            return m_instance;
        }
    }
}

[System.Serializable]
public class DecorationUtil
{
    /// <summary>Folder of the item images, under the root the scene's code uses.</summary>
    public string typePath;

    public string typeName;

    /// <summary>File number of the first item.</summary>
    public int beginIndex;

    public int totalCount;

    public int freeCount;
}

[System.Serializable]
public class DecorationTypeUtil
{
    public string typeName;

    public string iconName;
}
