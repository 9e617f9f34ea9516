using Custom;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameDateTime
{
	public int Years;
	public int Months;
	public int Days;
	public int Hours;
	public int Quarters;

	/// <summary>
	/// Converts game seconds into a date of 30-day months and 4-month years; whole elapsed days
	/// plus one give each 1-based field. TimeModel sets its date through this.
	/// </summary>
	public void UpdateTime(double seconds)
	{
		// There are 10,000,000 ticks in one second.
		TimeSpan t = new TimeSpan((Convert.ToInt64(seconds * 10 * 1000000)));
		// Odd hours give quarters 0–3 and even hours give quarters 4–7, so each pair of hours has
		// eight quarters.
		Quarters = t.Hours % 2 == 1 ? t.Minutes / 15 : t.Minutes / 15 + 4;
		Hours = t.Hours;
		// An exact day boundary such as 30.0 days is day 1 of month 2.
		Days = (int)(t.TotalDays % 30) + 1;
		// 45 days give (int)(1.5 % 4) + 1 = 2, which is month 2.
		Months = (int)(t.TotalDays / 30 % 4) + 1;
		// 120 days make one year, so day 120 begins year 2.
		Years = (int)(t.TotalDays / 120) + 1;
	}
}

public class SeasonInfo
{
	public int NameID;
	public int DescID;
	public List<int> ContainWeathers;
}

public class WeatherInfo
{
	public int NameID;
	public string TextureName;
	public Color TextureColor;
	public Dictionary<int, List<int>> DescIDs;
}

public class TimeUserData
{
	/// <summary>
	/// 经过游戏时间的总秒数，1秒代表10分钟。
	/// </summary>
	public double mGameNow;
	public int TotalQuarters;
	/// <summary>
	/// 游戏小时经历过游戏过了多少分钟
	/// </summary>
	public int TotalMinutes;
	public int Season;
	public int Weather;
	/// <summary>
	/// 游戏小时
	/// </summary>
	public GameDateTime GameDateTime;
}

public class TimeGameData : BaseGameData
{
	/// <summary>
	/// 每分钟对应的真实秒数
	/// </summary>
	public int TimeScale;
	public List<SeasonInfo> SeasonInfos;
	public List<WeatherInfo> WeatherInfos;
}
