/*
 * Shared name, description and types that regions look up by TemplateID.
 */
using System.Collections.Generic;

public class RegionTemplate
{
    public string ID;
    public string Name;
    public string Desc;
    public List<RegionTemplateType> Type;
}
