/*
 * Holds only an integer identifier for forest data.
 */
using UnityEngine;

public class ForestData
{
  public int ID;
}
