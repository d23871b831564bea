/*
 * Deserializes JSON into T with Json.NET; failures yield default(T) instead of an exception.
 */
using UnityEngine;

/// <summary>
/// Json ex: e.g. TryParseJson.parse<TestEntity>(jsondata);
/// </summary>
public class TryParseJson {
    public static T parse<T>(string text) where T : new() {
        try {
            if (string.IsNullOrEmpty(text)) {
                // Null or empty text returns default(T) without a warning.
                return default(T);
            }
            T dto = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(text);
            return dto;
        } catch (System.Exception e) {
            // Exceptions are logged with the target type and then swallowed.
            UnityEngine.Debug.LogWarningFormat("JSONを指定された型に変換できません。: ({0}) {1}", typeof(T), e);
            return default(T);
        }
    }
}
