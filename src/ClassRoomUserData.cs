/*
 * Holds a map from int keys to ClassRoomData writing and reading state.
 */
using System.Collections.Generic;

public class ClassRoomUserData
{
	public Dictionary<int, ClassRoomData> ClassRoomDataMap;
}
