/*
 * A mod's terrain-effect templates by ID, with the counter for the next new ID.
 */
using System.Collections.Generic;

public class TerrainEffectTemplateData
{
  public int NextTemplateID;
  public Dictionary<int, TerrainEffectTemplate> TemplateMap;
}
