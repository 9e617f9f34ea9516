/*
 * String variant of the generic selection list, adding no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelStringItemSelection : PanelItemSelectionBase<string>
{

}
