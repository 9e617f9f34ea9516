/*
 * Records which acupoints one character has unlocked in a channel and writes them as a JSON
 * object: key 0 holds the id, and key 1 holds the unlocked acupoint ids, omitted when empty.
 */
using System.Collections.Generic;
using LitJson;

public class ChrChannelData
{
	public int ID;
	public HashSet<int> AcupointMap;

	public void Export(JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("0");
		writer.Write(ID);
		if (AcupointMap.Count > 0)
		{
			writer.WritePropertyName("1");
			writer.WriteArrayStart();
			foreach (var value in AcupointMap)
			{
				writer.Write(value);
			}
			writer.WriteArrayEnd();
		}
		writer.WriteObjectEnd();
	}
}
