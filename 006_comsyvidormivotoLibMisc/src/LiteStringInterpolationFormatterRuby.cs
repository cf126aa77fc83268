/*
 * Fills placeholders in a format string from a parameter object by reflection: #{key} from a
 * public property or field, or {key} from a public property only. Missing members and null values
 * become empty strings, and a null format gives an empty string.
 */
using System;
using System.Text.RegularExpressions;

namespace com.syvidor.mivoto.LibMisc
{
	public static class LiteStringInterpolationFormatterRuby
	{
		/// <summary>
		/// $"...{val}..."と同じような形式を#{val}で行う。
		/// またミックスイン内の値はnullを""に変換する。
		/// resource.resxから文字列を引っ張ってきて
		/// 変数を入れ込んだ状態での文字列を生成できたりする。
		/// </summary>
		public static string RubyFormatter(this string format, object parameters)
		{
			// A null parameters object becomes a bare object, so every placeholder resolves to an
			// empty string.
			parameters = parameters != null ? parameters : new object();
			return Regex.Replace(format != null ? format : "", @"#{(?<key>[^\}]+)}", (matches) =>
			{
				string key = matches.Groups["key"].Value;
				var paramType = parameters.GetType();
				var members = paramType.GetMember(key);
				foreach (var member in members)
				{
					var pInfo = member as System.Reflection.PropertyInfo;
					if (pInfo != null)
					{
						return pInfo.GetValue(parameters)?.ToString() ?? "";
					}
					var fInfo = member as System.Reflection.FieldInfo;
					if (fInfo != null)
					{
						return fInfo.GetValue(parameters)?.ToString() ?? "";
					}
					// Only the first member with the key's name is checked; if it is a method or
					// another kind of member, the placeholder becomes empty.
					break;
				}
				return "";
			});
		}

		public static string TemplateFormatter(this string format, object parameters)
		{
			parameters = parameters != null ? parameters : new object();
			var inputType = parameters.GetType();
			return Regex.Replace(format != null ? format : "", @"{(?<key>[^\}]+)}", (matches) =>
			{
				string key = matches.Groups["key"].Value;
				var pInfo = inputType.GetProperty(key);
				if (pInfo != null)
				{
					return pInfo.GetValue(parameters)?.ToString() ?? "";
				}
				return "";
			});
		}
	}
}
