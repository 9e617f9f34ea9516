/*
 * One damage type: an injury ID and ascending ratio thresholds mapped to description IDs.
 */
using System.Collections.Generic;

public class MoveDamageTypeInfo
{
  public string InjuryID;
  public List<WritableKeyValuePair<float, int>> DescList;
}
