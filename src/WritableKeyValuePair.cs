/// <summary>
/// 可写的键值对类型
/// </summary>
public struct WritableKeyValuePair<TKey, TValue> {
	
	public WritableKeyValuePair(TKey key, TValue value){
		Key = key;
		Value = value;
	}
	
	/// <summary>
	/// Both properties can be set, but since this is a struct, each copy changes independently.
	/// </summary>
	public TKey Key { get; set; }
	
	public TValue Value { get; set; }
}
