/*
 * Entity conditions as distinct powers of two from 1 to 16, so states can be ORed together, e.g.
 * Hide | Dead is 6.
 */
using System.ComponentModel;

public enum EntityState
{
    [Description("正常")] Normal = 1 << 0,
    [Description("隐藏")] Hide = 1 << 1,
    [Description("死亡")] Dead = 1 << 2,
    [Description("昏迷")] Comatose = 1 << 3,
    [Description("劫持")] TiedUp = 1 << 4
}
