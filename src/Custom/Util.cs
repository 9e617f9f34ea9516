using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Custom
{
    /// <summary>
    /// Shared helpers: pooled string builders, weighted random picks, comparisons by CompareType,
    /// rich-text colouring, sprite lookup, mod-scoped info IDs and transform search.
    /// </summary>
    public static class Util
    {
        #region StringBuilder
        private static readonly Stack<StringBuilder> mStringBuilderPool = new Stack<StringBuilder>();

        /// <summary>
        /// Hands out an empty builder; give it back with RecycleStringBuiler once its text is read.
        /// </summary>
        public static StringBuilder GetStringBuilder()
        {
            lock (mStringBuilderPool)
            {
                if (mStringBuilderPool.Count > 0)
                {
                    return mStringBuilderPool.Pop();
                }
            }
            return new StringBuilder();
        }

        public static void RecycleStringBuiler(StringBuilder sb)
        {
            if (sb == null)
            {
                return;
            }
            sb.Clear();
            lock (mStringBuilderPool)
            {
                mStringBuilderPool.Push(sb);
            }
        }
        #endregion

        #region Compare
        /// <summary>
        /// Compares left with right by a CompareType value: Compare(5, 3, (int)CompareType.Greater)
        /// is 5 &gt; 3. An unknown type gives false.
        /// </summary>
        public static bool Compare(int left, int right, int compareType)
        {
            switch ((CompareType)compareType)
            {
                case CompareType.Less: return left < right;
                case CompareType.LessOrEqual: return left <= right;
                case CompareType.Greater: return left > right;
                case CompareType.GreaterOrEqual: return left >= right;
                case CompareType.Equal: return left == right;
                case CompareType.NotEqual: return left != right;
            }
            return false;
        }

        public static bool Compare(float left, float right, int compareType)
        {
            switch ((CompareType)compareType)
            {
                case CompareType.Less: return left < right;
                case CompareType.LessOrEqual: return left <= right;
                case CompareType.Greater: return left > right;
                case CompareType.GreaterOrEqual: return left >= right;
                case CompareType.Equal: return left == right;
                case CompareType.NotEqual: return left != right;
            }
            return false;
        }

        /// <summary>
        /// Orders strings with their digit runs read as numbers, so "9" comes before "10" and
        /// "a2" before "a10"; strings equal that way fall back to ordinal order.
        /// </summary>
        public static readonly IComparer<string> numericComparer = Comparer<string>.Create(CompareNumeric);

        private static int CompareNumeric(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (si < x.Length && x[si] == '0') si++;
                    while (sj < y.Length && y[sj] == '0') sj++;
                    int ei = si, ej = sj;
                    while (ei < x.Length && char.IsDigit(x[ei])) ei++;
                    while (ej < y.Length && char.IsDigit(y[ej])) ej++;
                    // More significant digits means a larger number; equal lengths compare digit by digit.
                    int lenDiff = (ei - si) - (ej - sj);
                    if (lenDiff != 0) return lenDiff;
                    int cmp = string.CompareOrdinal(x, si, y, sj, ei - si);
                    if (cmp != 0) return cmp;
                    i = ei;
                    j = ej;
                }
                else
                {
                    if (x[i] != y[j]) return x[i].CompareTo(y[j]);
                    i++;
                    j++;
                }
            }
            if (i < x.Length) return 1;
            if (j < y.Length) return -1;
            return string.CompareOrdinal(x, y);
        }

        /// <summary>
        /// Rebuilds the dictionary with its keys in ascending numeric-aware order, so enumeration
        /// (and what is saved from it) follows the keys.
        /// </summary>
        public static void SortDictionaryByKeyASC<TValue>(Dictionary<string, TValue> dict)
        {
            if (dict == null)
            {
                return;
            }
            List<KeyValuePair<string, TValue>> list = ListPool<KeyValuePair<string, TValue>>.Get();
            list.AddRange(dict);
            list.Sort((a, b) => numericComparer.Compare(a.Key, b.Key));
            dict.Clear();
            foreach (KeyValuePair<string, TValue> pair in list)
            {
                dict.Add(pair.Key, pair.Value);
            }
            ListPool<KeyValuePair<string, TValue>>.Recycle(list);
        }
        #endregion

        #region Random
        /// <summary>
        /// Picks a key with chance weight/total. Without a total, the sum of the weights is used.
        /// A roll past the last weight (rounding, or a total above the sum) gives the last key.
        /// An empty map gives default.
        /// </summary>
        public static T GetRandomByWeight<T>(this Dictionary<T, int> weightMap, int total = -1)
        {
            if (weightMap == null || weightMap.Count == 0)
            {
                return default(T);
            }
            if (total < 0)
            {
                total = 0;
                foreach (KeyValuePair<T, int> pair in weightMap)
                {
                    total += pair.Value;
                }
            }
            int roll = UnityEngine.Random.Range(0, total);
            int sum = 0;
            T last = default(T);
            foreach (KeyValuePair<T, int> pair in weightMap)
            {
                sum += pair.Value;
                last = pair.Key;
                if (roll < sum)
                {
                    return pair.Key;
                }
            }
            return last;
        }

        public static T GetRandomByWeight<T>(this Dictionary<T, float> weightMap, float total = -1f)
        {
            if (weightMap == null || weightMap.Count == 0)
            {
                return default(T);
            }
            if (total < 0f)
            {
                total = 0f;
                foreach (KeyValuePair<T, float> pair in weightMap)
                {
                    total += pair.Value;
                }
            }
            float roll = UnityEngine.Random.Range(0f, total);
            float sum = 0f;
            T last = default(T);
            foreach (KeyValuePair<T, float> pair in weightMap)
            {
                sum += pair.Value;
                last = pair.Key;
                if (roll < sum)
                {
                    return pair.Key;
                }
            }
            return last;
        }

        /// <summary>
        /// Picks an index with chance weights[i]/total; a roll past the last weight gives the last
        /// index, an empty list -1.
        /// </summary>
        public static int GetRandomIdxByWeight(List<float> weights, float total)
        {
            if (weights == null || weights.Count == 0)
            {
                return -1;
            }
            float roll = UnityEngine.Random.Range(0f, total);
            float sum = 0f;
            for (int i = 0; i < weights.Count; i++)
            {
                sum += weights[i];
                if (roll < sum)
                {
                    return i;
                }
            }
            return weights.Count - 1;
        }

        /// <summary>
        /// A random int from min (inclusive) to max (exclusive).
        /// </summary>
        public static int GetRandomValue(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Fills result with count random numbers, each between min and max, that add up to amount
        /// (or to as much of it as the bounds allow).
        /// </summary>
        public static void GetRandomNumbers(int amount, int min, int max, int count, List<int> result)
        {
            result.Clear();
            for (int i = 0; i < count; i++)
            {
                result.Add(min);
            }
            int remain = amount - min * count;
            List<int> openList = ListPool<int>.Get();
            for (int i = 0; i < count; i++)
            {
                if (result[i] < max)
                {
                    openList.Add(i);
                }
            }
            while (remain > 0 && openList.Count > 0)
            {
                int pick = UnityEngine.Random.Range(0, openList.Count);
                int idx = openList[pick];
                result[idx]++;
                remain--;
                if (result[idx] >= max)
                {
                    openList.RemoveAt(pick);
                }
            }
            ListPool<int>.Recycle(openList);
        }

        /// <summary>
        /// Luck takes effect with chance lucky * rate, e.g. 30 luck at 0.01 is 30%.
        /// </summary>
        public static bool IsLuckEffected(int lucky, float rate = 0.01f)
        {
            return UnityEngine.Random.value < lucky * rate;
        }

        /// <summary>
        /// Rounds to the nearest int, halves away from zero (2.5 gives 3).
        /// </summary>
        public static int Round(float value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region Text
        public static string SetTextColor(string color, string text)
        {
            return "<color=" + color + ">" + text + "</color>";
        }

        /// <summary>
        /// A trigger's failure text goes through the common [tag=arg] formatting before it is shown.
        /// </summary>
        public static string FormatTriggerFailedText(string text)
        {
            return TextFormater.FormatText(TextFormater.InputTextType.Normal, text);
        }

        /// <summary>
        /// Splits "mapID/regionID"; a missing part is null.
        /// </summary>
        public static (string, string) ParseMapRegionText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return (null, null);
            }
            string[] parts = text.Split('/');
            return (parts[0], parts.Length > 1 ? parts[1] : null);
        }

        /// <summary>
        /// Splits "skillID/moveID"; a missing or unreadable move ID gives -1.
        /// </summary>
        public static (string, int) ParseMartialMoveText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return (string.Empty, -1);
            }
            string[] parts = text.Split('/');
            if (parts.Length < 2 || !int.TryParse(parts[1], out int moveID))
            {
                return (parts[0], -1);
            }
            return (parts[0], moveID);
        }

        /// <summary>
        /// Puts an info ID typed in the editor in the form stored for the mod: the base game
        /// (mod 0) keeps it as typed; a mod's IDs carry "modID_" and, for kinds that share one ID
        /// space (items "1", environment objects "2"), the kind tag and "_" after it. An ID that
        /// already carries the prefix is kept.
        /// </summary>
        public static string CheckInfoID(this string id, ulong modID, string kindTag = "")
        {
            if (string.IsNullOrEmpty(id) || modID == 0)
            {
                return id;
            }
            string prefix = string.IsNullOrEmpty(kindTag) ? modID.ToString() + "_" : modID.ToString() + "_" + kindTag + "_";
            if (id.StartsWith(prefix, StringComparison.Ordinal))
            {
                return id;
            }
            return prefix + id;
        }

        public static string GetMd5Str(string content)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(content));
                StringBuilder sb = GetStringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                string result = sb.ToString();
                RecycleStringBuiler(sb);
                return result;
            }
        }

        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public static long GetTimeStampValue()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static string GetTimeStamp()
        {
            return GetTimeStampValue().ToString();
        }
        #endregion

        #region Assets
        /// <summary>
        /// The sprite registered under this name (built-in or loaded from a mod), or null.
        /// </summary>
        public static Sprite GetSprite(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            AnimSprite animSprite = EditableAssetsManager.GetSprite(name);
            return animSprite != null ? animSprite.Sprite : null;
        }

        public static Sprite GetEmptySprite()
        {
            return GetSprite(CharacterImageManager.GetEmptyPng());
        }
        #endregion

        #region GameObject / Transform
        public static GameObject Find(string name)
        {
            return GameObject.Find(name);
        }

        /// <summary>
        /// Depth-first search below parent for a transform with this name.
        /// </summary>
        public static Transform FindChild(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                Transform found = FindChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Breadth-first search below parent, so the shallowest match wins. The name may also be a
        /// path ("a/b") below any transform on the way.
        /// </summary>
        public static Transform FindChildByBFS(Transform parent, string name)
        {
            Queue<Transform> queue = QueuePool<Transform>.Get();
            queue.Enqueue(parent);
            Transform result = null;
            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                result = current.Find(name);
                if (result != null)
                {
                    break;
                }
                for (int i = 0; i < current.childCount; i++)
                {
                    queue.Enqueue(current.GetChild(i));
                }
            }
            QueuePool<Transform>.Recycle(queue);
            return result;
        }

        public static void SetLayer(GameObject go, int layer, bool includeChildren)
        {
            go.layer = layer;
            if (includeChildren)
            {
                for (int i = 0; i < go.transform.childCount; i++)
                {
                    SetLayer(go.transform.GetChild(i).gameObject, layer, true);
                }
            }
        }
        #endregion
    }
}
