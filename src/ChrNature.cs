/*
 * Character natures from Frank (0) to Honest (4), labelled by Description attributes; Count is 5.
 */
using System.ComponentModel;

public enum ChrNature {
    [Description("光明磊落")]
    Frank,
    [Description("阴险狡诈")]
    Sinister,
    [Description("狡黠多变")]
    Cunning,
    [Description("心狠手辣")]
    Cruel,
    [Description("忠厚正直")]
    Honest,
    Count
}
