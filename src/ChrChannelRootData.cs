/*
 * Holds one character's meridian state and converts it to and from the save format. Convert reads
 * one of two layouts, chosen by GlobalManager.CurrentArchiveVersion. Older archives use named
 * properties with the unlocked acupoints stored as object keys; newer ones use the compact layout
 * that Export writes. Export and the newer branch must agree on keys and positions: fields holds
 * ChrID then Zhenqi, c is a list of channel objects, and a maps each acupoint id to IsOn as 1 or 0
 * followed by Progress. GetChannelData and GetAcupointData return null for ids with no entry.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ChrChannelRootData
{
	public int ChrID;
	public float Zhenqi;
	public Dictionary<int, ChrChannelData> ChannelDataMap;
	public Dictionary<int, AcupointData> AcupointDataMap;

	public static ChrChannelRootData Convert(IJsonWrapper input)
	{
		var data = new ChrChannelRootData()
		{
			AcupointDataMap = new Dictionary<int, AcupointData>(),
			ChannelDataMap = new Dictionary<int, ChrChannelData>()
		};
		// Archives below version 3039 use the older named-property layout.
		if (GlobalManager.CurrentArchiveVersion < 3039)
		{
			if (input.TryGetData(nameof(data.ChrID), out var value))
				data.ChrID = value.GetInt();
			if (input.TryGetData(nameof(data.Zhenqi), out value))
				data.Zhenqi = (float)value.GetDouble();
			if (input.TryGetData(nameof(data.ChannelDataMap), out value))
			{
				foreach (DictionaryEntry element in value)
				{
					var wrapper2 = element.Value as IJsonWrapper;
					var chanelData = new ChrChannelData()
					{
						AcupointMap = new HashSet<int>()
					};
					if (wrapper2.TryGetData(nameof(chanelData.ID), out var value2))
						chanelData.ID = value2.GetInt();
					if (wrapper2.TryGetData(nameof(chanelData.AcupointMap), out value2))
					{
						foreach (DictionaryEntry element2 in value2)
						{
							// In the old layout only the keys matter: each key is an acupoint id
							// written as a string, and the values are ignored.
							chanelData.AcupointMap.Add(int.Parse(element2.Key as string));
						}
					}
					// A missing ID leaves 0, and a repeated channel ID makes Dictionary.Add throw.
					data.ChannelDataMap.Add(chanelData.ID, chanelData);
				}
			}
			if (input.TryGetData(nameof(data.AcupointDataMap), out value))
			{
				foreach (DictionaryEntry element in value)
				{
					var wrapper2 = element.Value as IJsonWrapper;
					var acupointData = new AcupointData();
					if (wrapper2.TryGetData(nameof(acupointData.IsOn), out var value2))
						acupointData.IsOn = value2.GetBoolean();
					if (wrapper2.TryGetData(nameof(acupointData.Progress), out value2))
						acupointData.Progress = value2.GetInt();
					data.AcupointDataMap.Add(int.Parse(element.Key as string), acupointData);
				}
			}
		}
		else
		{
			if (input.TryGetData("fields", out var fieldVaue))
			{
				var fieldList = fieldVaue as IList;
				// Positions match Export: index 0 is ChrID and index 1 is Zhenqi.
				data.ChrID = (fieldList[0] as IJsonWrapper).GetInt();
				data.Zhenqi = (float)(fieldList[1] as IJsonWrapper).GetDouble();
			}

			if (input.TryGetData("c", out var cValue))
			{
				foreach (IJsonWrapper child in cValue as IList)
				{
					var chanelData = new ChrChannelData()
					{
						AcupointMap = new HashSet<int>()
					};
					if (child.TryGetData("0", out var value2))
						chanelData.ID = value2.GetInt();
					if (child.TryGetData("1", out value2))
					{
						foreach (var ca in value2 as IList)
						{
							chanelData.AcupointMap.Add((ca as IJsonWrapper).GetInt());
						}
					}
					data.ChannelDataMap.Add(chanelData.ID, chanelData);
				}
			}

			if (input.TryGetData("a", out var aValue))
			{
				foreach (DictionaryEntry element in aValue)
				{
					var childValues = element.Value as IList;
					var acupointData = new AcupointData();
					// Any stored value other than 1 reads as locked.
					acupointData.IsOn = (childValues[0] as IJsonWrapper).GetInt() == 1;
					acupointData.Progress = (childValues[1] as IJsonWrapper).GetInt();
					// Keys are written with int.ToString in Export and parsed back here; a
					// non-numeric key makes int.Parse throw.
					data.AcupointDataMap.Add(int.Parse(element.Key as string), acupointData);
				}
			}
		}
		return data;
	}

	public static void Export(ChrChannelRootData rootData, JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("fields");
		writer.WriteArrayStart();
		writer.Write(rootData.ChrID);
		writer.Write(rootData.Zhenqi);
		writer.WriteArrayEnd();
		// Null or empty maps are skipped entirely, and Convert then leaves the matching map empty.
		if (rootData.ChannelDataMap != null && rootData.ChannelDataMap.Count > 0)
		{
			writer.WritePropertyName("c");
			writer.WriteArrayStart();
			foreach (var chanelPair in rootData.ChannelDataMap)
			{
				var chanelData = chanelPair.Value;
				chanelData.Export(writer);
			}
			writer.WriteArrayEnd();
		}
		if (rootData.AcupointDataMap != null && rootData.AcupointDataMap.Count > 0)
		{
			writer.WritePropertyName("a");
			writer.WriteObjectStart();
			foreach (var acupointPair in rootData.AcupointDataMap)
			{
				var acupointData = acupointPair.Value;
				writer.WritePropertyName(acupointPair.Key.ToString());
				writer.WriteArrayStart();
				writer.Write(acupointData.IsOn ? 1 : 0);
				writer.Write(acupointData.Progress);
				writer.WriteArrayEnd();
			}
			writer.WriteObjectEnd();
		}
		writer.WriteObjectEnd();
	}

	public ChrChannelData GetChannelData(int channelID)
	{
		ChannelDataMap.TryGetValue(channelID, out var channelData);

		return channelData;
	}
	public AcupointData GetAcupointData(int acupointID)
	{
		AcupointDataMap.TryGetValue(acupointID, out var data);
		return data;
	}
	public bool IsChannelOn(int channelID)
	{
		var channelInfo = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelInfo(channelID);
		bool flag = true;
		// True only when every acupoint listed for the channel has data and is unlocked; a channel
		// with no acupoints counts as on.
		for (int i = 0; i < channelInfo.AcupointList.Count; i++)
		{
			var acupointID = channelInfo.AcupointList[i];
			var data = GetAcupointData(acupointID);
			if (data == null || !data.IsOn)
			{
				flag = false;
				break;
			}
		}
		return flag;
	}
}
