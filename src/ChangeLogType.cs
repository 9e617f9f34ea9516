/*
 * Change log entry kinds (added, changed and fixed), each labelled by a Description attribute.
 */
using System.ComponentModel;

public enum ChangeLogType
{
    [Description("新增")]
    Add,
    [Description("调整")]
    Change,
    [Description("修复")]
    Fix
}
